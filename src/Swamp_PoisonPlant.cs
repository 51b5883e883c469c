/*
 * Runs a networked poison plant that bursts when hit or when any collider enters its trigger, then
 * poisons objects inside a sphere for four seconds before the owner destroys it. Awake caches
 * parts and hooks the poison sphere's TriggerHandler. OnEnable subscribes to round events and
 * randomizes the look, while OnDisable unsubscribes and resets view, colliders and poison state. A
 * burst sends a network event, makes the owner notify Swamp_Manager so a replacement is queued,
 * swaps the solid box colliders for the poison sphere and plays the effects. Round cleanup and the
 * time limit hide the plant and have the owner destroy it after repoolTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    public class Swamp_PoisonPlant : Bolt.EntityEventListener<ISwamp_PoisonPlantState>, IHittable
    {
        #region Destroy vars.
        /// <summary>
        /// Seconds between hiding the plant and the owner's network destroy.
        /// </summary>
        private const float repoolTime = 2f;
        #endregion

        #region View vars.
        private GameObject poisonPlantMeshObject;
        private SkinnedMeshRenderer poisonPlantSMR;
        /// <summary>
        /// Uniform scale drawn on each enable, between 1 and 1.25.
        /// </summary>
        private Vector2 randomScaleRange = new Vector2(1f, 1.25f);

        private MeshRenderer poisonRadiusMR;
        [SerializeField]
        AnimationCurve poisonRadiusCurve;
        /// <summary>
        /// The curve is sampled by elapsed seconds, so only its first 0.25 time units drive the
        /// radius material's progress.
        /// </summary>
        const float poisonRadiusAnimationTime = 0.25f;
        #endregion

        #region Burst vars.
        BoxCollider[] boxColliders;
        #endregion

        #region Poison vars.
        /// <summary>
        /// Seconds the poison sphere stays active after a burst.
        /// </summary>
        private const float poisonDuration = 4f;

        /// <summary>
        /// Guards against a second burst; set at the start of BurstRoutine and cleared only by
        /// Decommission when the object is disabled.
        /// </summary>
        private bool burstLocal = false;
        private SphereCollider poisonTrigger;
        private TriggerHandler poisonTriggerHandler;
        /// <summary>
        /// Objects currently poisoned by this plant; membership ensures PoisonEnter and PoisonExit
        /// are each called once per stay.
        /// </summary>
        private List<IPoisonable> poisonedObjects = new List<IPoisonable>();
        #endregion

        #region Core functions.
        private void Awake()
        {
            ViewAwake();
            IHittableAwake();
            IPoisonableAwake();
        }

        private void OnEnable()
        {
            EventsOnEnable();
            ViewOnEnable();
        }

        private void OnDisable()
        {
            EventsOnDisable();
            Decommission();
        }

        /// <summary>
        /// Hides at once on every peer, while only the owner schedules the network destroy.
        /// </summary>
        private void DecommissionOnRoundCleanup()
        {
            ViewHide();
            if (entity.isOwner)
                Repool();
        }

        private void Repool()
        {
            StartCoroutine(RepoolRoutine());
        }
        /// <summary>
        /// BoltNetwork.Destroy after the delay removes the plant on all peers.
        /// </summary>
        IEnumerator RepoolRoutine()
        {
            yield return new WaitForSeconds(repoolTime);
            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Undoes everything a burst changed, so a reused object starts visible, solid and not
        /// poisoning.
        /// </summary>
        private void Decommission()
        {
            ViewDecommission();
            IHittableDecommission();
            PoisonDecommission();
            IPoisonableDecommission();
        }
        #endregion

        #region Events.
        private void EventsOnEnable()
        {
            EventManager.RoundCleanupEvent += new EventManager.RoundCleanupDelegate(OnRoundCleanup);
            EventManager.TimelimitStartedEvent += new EventManager.TimelimitDelegate(OnTimelimitStarted);
        }

        private void EventsOnDisable()
        {
            EventManager.RoundCleanupEvent -= OnRoundCleanup;
            EventManager.TimelimitStartedEvent -= OnTimelimitStarted;
        }

        private void OnRoundCleanup()
        {
            DecommissionOnRoundCleanup();
        }

        private void OnTimelimitStarted()
        {
            ViewHide();
            if (entity.isOwner)
                Repool();
        }
        #endregion

        #region FiVeFX.
        private void ViewAwake()
        {
            poisonPlantMeshObject = transform.Find("mesh_poisonPlant").gameObject;
            poisonPlantSMR = transform.Find("mesh_poisonPlant/PoisonPlant").GetComponent<SkinnedMeshRenderer>();
            poisonRadiusMR = transform.Find("PoisonRadius").GetComponent<MeshRenderer>();
        }

        private void ViewOnEnable()
        {
            float _randomScale = Random.Range(randomScaleRange.x, randomScaleRange.y);
            poisonPlantMeshObject.transform.localScale = new Vector3(_randomScale, _randomScale, _randomScale);

            float _randomRotation = Random.Range(0f, 360f);
            poisonPlantMeshObject.transform.rotation = Quaternion.Euler(0f, _randomRotation, 0f);
        }

        private void BurstView()
        {
            poisonPlantSMR.enabled = false;

            ObjectPooler.GetFromPool("prefabs/particles/Particle_PoisonPlantErupt", 
                transform.position + new Vector3(0f, 0.6f, 0f), Quaternion.identity);
            ObjectPooler.GetFromPool("prefabs/particles/Particle_PoisonPlantAOE",
                transform.position + new Vector3(0f, 0.6f, -1f), Quaternion.identity);

            StartCoroutine(PoisonRadiusAnimationRoutine());

            AudioManager.instance.PlaySFX("sfx/PoisonPlant_Pop", gameObject);
            AudioManager.instance.PlaySFX("sfx/Bomb_Poison", gameObject);
        }

        private IEnumerator PoisonRadiusAnimationRoutine()
        {
            poisonRadiusMR.enabled = true;
            float _time = 0f;

            while (_time < poisonRadiusAnimationTime)
            {
                poisonRadiusMR.material.SetFloat("_Progress", poisonRadiusCurve.Evaluate(_time));

                _time = _time + Time.deltaTime;
                yield return null;
            }
            poisonRadiusMR.material.SetFloat("_Progress", poisonRadiusCurve.Evaluate(poisonRadiusAnimationTime));
        }

        private void ViewHide()
        {
            poisonPlantSMR.enabled = false;
            poisonRadiusMR.enabled = false;
        }

        private void ViewDecommission()
        {
            poisonPlantSMR.enabled = true;
            poisonRadiusMR.enabled = false;
            poisonRadiusMR.material.SetFloat("_Progress", 0f);
        }
        #endregion

        #region IHittable.
        private void IHittableAwake()
        {
            boxColliders = gameObject.GetComponents<BoxCollider>();
        }

        /// <summary>
        /// Sends the burst event and bursts locally; HitGlobal does nothing for plants.
        /// </summary>
        public void HitLocal(int _causerId)
        {
            if (!burstLocal)
            {
                Swamp_PoisonPlantBurstEvent _burstEvent = Swamp_PoisonPlantBurstEvent.Create();
                _burstEvent.targetEntity = entity;
                _burstEvent.Send();

                if (!burstLocal)
                    BurstLocal();
            }
        }

        public void HitGlobal()
        {
            
        }

        private void IHittableDecommission()
        {
            foreach (BoxCollider _collider in boxColliders)
            {
                _collider.enabled = true;
            }
        }
        #endregion

        #region Poison.
        /// <summary>
        /// Any collider entering a trigger on this object sets off a burst, just like a hit.
        /// </summary>
        private void OnTriggerEnter(Collider col)
        {
            if (!burstLocal)
            {
                Swamp_PoisonPlantBurstEvent _burstEvent = Swamp_PoisonPlantBurstEvent.Create();
                _burstEvent.targetEntity = entity;
                _burstEvent.Send();

                BurstLocal();
            }
        }

        /// <summary>
        /// Only the owner reports the loss, so the manager queues exactly one replacement.
        /// </summary>
        public void BurstLocal()
        {
            if (entity.isOwner)
                Swamp_Manager.instance.PoisonPlantDestroyed();
            StartCoroutine(BurstRoutine());
        }

        /// <summary>
        /// StartCoroutine runs this up to the first yield, so burstLocal is set and the colliders
        /// are swapped before BurstLocal returns. The poison ends after 4 s, and the owner destroys
        /// the plant 2 s later, 6 s after the burst in total.
        /// </summary>
        private IEnumerator BurstRoutine()
        {
            burstLocal = true;
            poisonTrigger.enabled = true;
            foreach (BoxCollider _collider in boxColliders)
            {
                _collider.enabled = false;
            }

            BurstView();

            yield return new WaitForSeconds(poisonDuration);

            ViewHide();
            IPoisonableDecommission();

            if (entity.isOwner)
                Repool();
        }

        /// <summary>
        /// Releases every poisoned object and starts a new empty list.
        /// </summary>
        private void EndPoison()
        {
            foreach (IPoisonable poisonable in poisonedObjects)
            {
                poisonable.PoisonExit();
            }
            poisonedObjects = new List<IPoisonable>();
        }

        private void PoisonDecommission()
        {
            burstLocal = false;
        }
        #endregion

        #region IPoisonable.
        private void IPoisonableAwake()
        {
            poisonTrigger = transform.Find("PoisonTrigger").gameObject.GetComponent<SphereCollider>();
            poisonTriggerHandler = transform.Find("PoisonTrigger").gameObject.GetComponent<TriggerHandler>();
            // Poison enter and exit arrive through the child sphere's handler, separate from this
            // object's own OnTriggerEnter.
            poisonTriggerHandler.TriggerEnter += new TriggerHandler.TriggerDelegate(OnPoisonTriggerEnter);
            poisonTriggerHandler.TriggerExit += new TriggerHandler.TriggerDelegate(OnPoisonTriggerExit);
        }

        /// <summary>
        /// Enters before a burst are ignored, and an object already in the list is not poisoned
        /// twice; PoisonEnter receives -1.
        /// </summary>
        public void OnPoisonTriggerEnter(Collider col)
        {
            if (burstLocal)
            {
                IPoisonable _poisonable = col.GetComponent<IPoisonable>();
                if (_poisonable != null && !poisonedObjects.Contains(_poisonable))
                {
                    poisonedObjects.Add(_poisonable);
                    _poisonable.PoisonEnter(-1);
                }
            }
        }

        public void OnPoisonTriggerExit(Collider col)
        {
            if (burstLocal)
            {
                IPoisonable _poisonable = col.GetComponent<IPoisonable>();
                if (_poisonable != null && poisonedObjects.Contains(_poisonable))
                {
                    poisonedObjects.Remove(_poisonable);
                    _poisonable.PoisonExit();
                }
            }
        }

        /// <summary>
        /// Disables the sphere and then releases all objects, on timeout and on disable alike.
        /// </summary>
        private void IPoisonableDecommission()
        {
            poisonTrigger.enabled = false;
            EndPoison();
        }
        #endregion
    }
}
