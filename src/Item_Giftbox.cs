/*
 * A giftbox pickup that is networked through Bolt and pooled with the same lifecycle as Item.
 * Awake caches the mesh and components, OnEnable arms a 0.3-second hit delay and round
 * subscriptions, and OnDisable restores the visible, pickable state. When a player enters its
 * trigger, the first one hides it, and if that player is controlled or owned on this peer, a sound
 * plays and the giftbox UI is updated. A global pickup event is then sent. Hits, the deathline,
 * round cleanup and ItemPickedUp lead to BoltNetwork.Destroy on the owning peer.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
    public class Item_Giftbox : Bolt.EntityEventListener<IItemState>, IItem, IHittable
    {
        /// <summary>
        /// Seconds between hiding and destroying when Repool is called with a delay.
        /// </summary>
        private const float repoolTime = 2.0f;
        private Transform renderTransform;

        //View
        private GameObject meshObject;

        [HideInInspector] public SphereCollider sphereCollider;

        //Movement
        [HideInInspector] public Rigidbody rb;

        // Destructable
        Coroutine destructibleRoutine;
        private bool isDestructible, isInDestructibleRoutine;
        private float timeUntilDestructible = 0.30f;

        // Pickup
        TriggerHandler pickupTriggerHandler;
        /// <summary>
        /// The first qualifying trigger entry clears this, so only one pickup is handled.
        /// </summary>
        bool canPickup = true;

        // IDeathlineable
        Deathlineable deathlineable;

        // --  START BEHAVIOUR  -- //
        protected void Awake()
        {
            ItemAwake();
            ViewAwake();
            MovementAwake();
            PickupAwake();
            IDeathlineableAwake();
        }

        void OnEnable()
        {
            DestructibleOnEnable();
            EventManager.RoundEndEvent += Cleanup;
            // Round start and end both remove the giftbox; the matching unsubscribes are in
            // OnDisable.
            EventManager.RoundStartEvent += Cleanup;
        }

        void Start()
        {
            PickupStart();
        }

        public override void Attached()
        {
            ItemAttached();
            MovementAttached();
        }

        void OnDisable()
        {
            EventManager.RoundEndEvent -= Cleanup;
            EventManager.RoundStartEvent -= Cleanup;
            Decommission();
        }

        /// <summary>
        /// Only the owner destroys the giftbox, without a delay, at round start or end.
        /// </summary>
        void Cleanup()
        {
            if (entity.isOwner)
            {
                Repool(false);
            }
        }

        void Repool(bool _delay)
        {
            StartCoroutine(RepoolRoutine(_delay));
        }

        IEnumerator RepoolRoutine(bool _delay)
        {
            // Pickup is disabled before the mesh is hidden, so no pickup can happen during the
            // delay.
            PickupHide();
            ViewHide();

            if (_delay)
            {
                yield return new WaitForSeconds(repoolTime);
            }

            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Restores the defaults so a pooled instance comes back hittable after the delay, pickable
        /// and visible.
        /// </summary>
        void Decommission()
        {
            DestructibleDecommission();
            PickupDecommission();
            ViewDecommission();
        }

        // --  START  -- //
        void ItemAwake()
        {
            renderTransform = transform.Find("RenderTransform");
        }

        void ItemAttached()
        {
            // Binds the Bolt state transform to this object, with renderTransform as the displayed
            // child.
            state.SetTransforms(state.transform, transform, renderTransform);
        }

        // -- VIEW -- //
        void ViewAwake()
        {
            meshObject = transform.Find("RenderTransform/mesh_giftBox").gameObject;
        }

        void ViewHide()
        {
            meshObject.SetActive(false);
        }

        void ViewDecommission()
        {
            meshObject.SetActive(true);
        }

        // -- MOVEMENT -- //
        void MovementAwake()
        {
            sphereCollider = GetComponent<SphereCollider>();
            rb = GetComponent<Rigidbody>();
        }

        void MovementAttached()
        {
            // The owner simulates physics; other peers keep the body kinematic and follow the
            // network state.
            if (entity.isOwner)
            {
                rb.isKinematic = false;
            }
            else
            {
                rb.isKinematic = true;
            }
        }

        public void HitLocal(int _causerId)
        {
            // Hits are ignored until the 0.3-second delay after enabling has passed.
            if (isDestructible)
            {
                Repool(true);
            }
        }

        public void HitGlobal()
        {

        }

        // -- DESTRUCTIBLE -- //
        void DestructibleOnEnable()
        {
            destructibleRoutine = StartCoroutine(DestructibleRoutine());
        }

        IEnumerator DestructibleRoutine()
        {
            isInDestructibleRoutine = true;

            //Pickup gets instantiated before every round, this prevents accidentally hitting it and deleting it
            yield return new WaitForSeconds(timeUntilDestructible);
            isDestructible = true;
            isInDestructibleRoutine = false;
        }

        void DestructibleDecommission()
        {
            // -- UNITY 5.6+ WORKAROUND BECAUSE OTHERWISE BoltNetwork.Destroy and StopCoroutine/etc errors out -- //
            if (isInDestructibleRoutine)
            {
                StopCoroutine(destructibleRoutine);
                isInDestructibleRoutine = false;
            }

            isDestructible = false;
        }

        // -- PICKUP -- //
        void PickupAwake()
        {
            pickupTriggerHandler = transform.Find("PickupTrigger").GetComponent<TriggerHandler>();
        }

        /// <summary>
        /// Pickups are only detected after Start has subscribed this handler.
        /// </summary>
        void PickupStart()
        {
            pickupTriggerHandler.TriggerEnter += OnPickupTriggerEnter;
        }

        void OnPickupTriggerEnter(Collider col)
        {
            IPlayer _player = col.GetComponent<IPlayer>();

            if (_player != null && canPickup)
            {
                canPickup = false;
                ViewHide();

                // Only the peer that controls or owns the collecting player plays the sound and
                // updates the giftbox UI; other peers just hide the box.
                if (_player.GetEntity().isControllerOrOwner)
                {
                    AudioManager.instance.PlaySFX("sfx/Item_Generic", gameObject);
                    UI_Giftbox.GiftboxPickup();
                }


                // The event is sent whichever player picked it up, so other peers learn of the
                // pickup.
                ItemPickupGlobalEvent itemPickupGlobalEvent = ItemPickupGlobalEvent.Create();
                itemPickupGlobalEvent.entity = entity;
                itemPickupGlobalEvent.Send();
            }
        }

        void PickupHide()
        {
            canPickup = false;
        }

        void PickupDecommission()
        {
            canPickup = true;
        }

        // -- IDEATHLINEABLE -- //
        void IDeathlineableAwake()
        {
            deathlineable = GetComponent<Deathlineable>();
            // Assigned, not added, so this replaces any earlier handler on the Deathlineable.
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        void OnHitDeathline()
        {
            ViewHide();
            PickupHide();

            if (entity.isOwner)
            {
                Repool(true);
            }

        }

        /// <summary>
        /// Unlike Item, this does not hide the giftbox first; RepoolRoutine hides it when the owner
        /// starts it, and non-owners do nothing here.
        /// </summary>
        public void ItemPickedUp()
        {
            if (entity.isOwner)
            {
                Repool(true);
            }
        }
    }
}
