/*
 * Runs a networked poison bomb on a Bolt entity. The owner simulates its fall each physics step,
 * and a collision, a contact spawn, a deathline hit or a three-second timeout fires
 * ExplodeTrigger. OnExplodeTrigger, subscribed on every peer, plays the explosion view and enables
 * a sphere trigger that reports IPoisonable objects entering and leaving. After explosionTime the
 * poison fades, the bomb slides to z=100, and the owner destroys the entity after repoolTime.
 * Wormhole travel is driven by the owner along an iTween path, with enter and exit triggers
 * switching visuals. OnDisable resets every subsystem so a pooled object starts clean on its next
 * attach.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UdpKit;
using UnityEngine;

namespace balmy
{
public class Bomb_Poison : EntityEventListener<IBombState>, IWormholeable
{
    #region Bomb
    /// <summary>
    /// Attach token read in Attached; its contact flag, initial velocity and playerMatchId drive
    /// spawn movement, immediate explosion and poison attribution.
    /// </summary>
    BombToken token;

#pragma warning disable IDE0051
    const float repoolTime = 2f;
#pragma warning restore IDE0051

    Transform renderTransform; // visual transform holder (wrapped around by the CC transform)
    #endregion Bomb


    #region Movement
    PhysicsController physicsController;
    BoxCollider boxCollider;

#pragma warning disable IDE0051
    const float gravity = -40f; // downward gravity (negative since transform.Translate(Vector.down))
#pragma warning restore IDE0051

    /// <summary>
    /// Units per second: each physics step adds gravity times fixedDeltaTime to y and moves by
    /// velocity times fixedDeltaTime, so at a 0.02 s step y falls by 0.8 per step.
    /// </summary>
    Vector3 velocity; // movement acceleration

    /// <summary>
    /// Bounds for the random z offset of the four inner wormhole path points, which bend the path
    /// off the z=0 plane toward negative z.
    /// </summary>
    Vector2 wormholeZRandomRange = new Vector2(-1f,-5f);
    #endregion Movement


    #region View
    GameObject bombMeshObject;
    GameObject bombRadiusObject;
    GameObject poisonRadiusObject;

    MeshRenderer bombRenderer;
    MeshRenderer bombRadiusRenderer;

    Material poisonRadiusMaterial;

    ParticleSystem particlePoisonTrail;

    [SerializeField] Color radiusColor;

    /// <summary>
    /// Cached id of the shader's _Progress property, used by the radius animation and by the resets
    /// in ViewDecommission and PoisonEnd.
    /// </summary>
    int hash_Progress;
    #endregion View


    #region Explsion
    SphereCollider explosionCollider;

    // local resolver on whether or not this bomb has exploded or not already. Cached to resolve triggering multiple events from server state. 
    bool explodedLocal;

#pragma warning disable IDE0051
    const float radiusSize = 4f; // explosion range
    const float explosionTime = 4f; // how long the vfx persist
    const float autoDestructTime = 3f; // how long until bomb autodestructs after falling
#pragma warning restore IDE0051

    /// <summary>
    /// Filled in ExplosionAwake and passed with ExplosionEvent on each explosion.
    /// </summary>
    CamShakeData camShakeData;

    [SerializeField] Color explosionColor;
    [SerializeField] AnimationCurve radiusScaleCurve;

    /// <summary>
    /// Each coroutine handle is paired with a bool so that cancel paths call StopCoroutine only on
    /// a routine that is still running.
    /// </summary>
    Coroutine explosionRoutine;
    bool isInExplosionRoutine = false;

    Coroutine radiusAnimationRoutine;
    bool isInRadiusAnimationRoutine;

    Coroutine autoDestructRoutine;
    bool isInAutoDestructRoutine = false;
    #endregion Explsion


    #region Wormhole

    /// <summary>
    /// IPoisonable objects inside the explosion trigger; enter adds one entry per event, and exit
    /// removes one matching entry if present.
    /// </summary>
    List<IPoisonable> overlappingObjects = new List<IPoisonable>();

    [SerializeField] Color bombColorWormhole;
    [SerializeField] Color radiusColorWormhole;

    TrailRenderer wormholeTrail;

#pragma warning disable IDE0051
    const float wormholeXYRandomRange = 2f; // +- bomb velocity srotation of wormhole entrance and exit travel path
    const float wormholeTravelTime = 0.7f; // seconds to travel from entry to exit
#pragma warning restore IDE0051

    Coroutine wormholeRoutine;
    bool isInWormholeRoutine = false;
    #endregion Wormhole


    #region IDeathlineable
    Deathlineable deathlineable;
    #endregion IDeathlineable


    /// <summary>
    /// Caches components and child objects once; the Attached helpers and the later callbacks all
    /// read these cached references.
    /// </summary>
    void Awake()
    {
        BombAwake();
        ViewAwake();
        MovementAwake();
        ExplosionAwake();
        WormholeAwake();
        IDeathlineableAwake();
    }

    /// <summary>
    /// Paired with the unsubscribe in OnDisable, so a pooled object re-enabled many times holds
    /// only one round-end subscription.
    /// </summary>
    void OnEnable() 
    {
        DecommissionOnEnable();
    }

    /// <summary>
    /// The token must be cast before the helpers run, because MovementAttached and
    /// ExplosionAttached both read it.
    /// </summary>
    public override void Attached()
    {
        token = (BombToken)entity.attachToken;

        BombAttached();
        MovementAttached();
        ExplosionAttached();
        WormholeAttached();
        DecommissionAttached();
    }

    /// <summary>
    /// The physics simulation runs only on the owner; other peers get position through the
    /// transforms set in BombAttached.
    /// </summary>
    void FixedUpdate()
    {
        MovementFixedUpdate();
    }

    void DecommissionOnEnable()
    {
        EventManager.RoundEndEvent += OnRoundEnd;
    }

    /// <summary>
    /// Only the owner starts the timeout, so a bomb that never hits anything still explodes after
    /// autoDestructTime (3 s).
    /// </summary>
    void DecommissionAttached()
    {
        if (entity.isOwner)
        {
            StartAutoDestructRoutine(true);
        }
    }

    /// <summary>
    /// Unsubscribes first, then resets all subsystems so the pooled object is ready for its next
    /// attach.
    /// </summary>
    void OnDisable()
    {
        EventManager.RoundEndEvent -= OnRoundEnd;
        Decommission();
    }

    /// <summary>
    /// At round end the owner fades the poison and schedules the entity's destroy, whatever state
    /// the bomb is in.
    /// </summary>
    void OnRoundEnd()
    {
        if (entity.isOwner) 
        {
            PoisonEnd();
            Repool();
        }
    }

    /// <summary>
    /// Passing false only cancels a running timer; passing true also restarts it from zero.
    /// </summary>
    void StartAutoDestructRoutine(bool _start) 
    {
        if (isInAutoDestructRoutine)
        {
            StopCoroutine(autoDestructRoutine);
            isInAutoDestructRoutine = false;
        }

        if (_start)
        {
            autoDestructRoutine = StartCoroutine(AutoDestructRoutine());
        }
    }

    /// <summary>
    /// After autoDestructTime the explosion is requested only if this peer has not already run
    /// OnExplodeTrigger.
    /// </summary>
    IEnumerator AutoDestructRoutine()
    {
        isInAutoDestructRoutine = true;

        yield return new WaitForSeconds(autoDestructTime);

        if (!explodedLocal)
        {
            state.ExplodeTrigger();
        }

        isInAutoDestructRoutine = false;
    }

    void Repool() 
    {
        StartCoroutine(RepoolRoutine());
    }

    /// <summary>
    /// Waits repoolTime (2 s) so the fade and visuals can finish before BoltNetwork.Destroy removes
    /// the entity.
    /// </summary>
    IEnumerator RepoolRoutine() 
    {
        yield return new WaitForSeconds(repoolTime);

        BoltNetwork.Destroy(gameObject);
    }

    /// <summary>
    /// Called from OnDisable; cancels the timeout and undoes everything that explosion and wormhole
    /// travel changed.
    /// </summary>
    void Decommission()
    {
        StartAutoDestructRoutine(false);
        ViewDecommission();
        MovementDecommission();
        ExplosionDecommission();
        PoisonDecommission();
        WormholeDecommission();
    }


    #region Bomb
    void BombAwake()
    {
        renderTransform = transform.Find("RenderTransform");
    }

    void BombAttached()
    {
        // sets all the bolt transforms (enables interpolation) and stores in this classes bolt variables state.transform, and our renderTransform transform
        state.SetTransforms(state.transform, transform, renderTransform);
    }
    #endregion Bomb


    #region Movement
    void MovementAwake()
    {
        physicsController = GetComponent<PhysicsController>();
        boxCollider = GetComponent<BoxCollider>();
    }

    /// <summary>
    /// With a contact token, velocity stays at the zero set by MovementDecommission and the bomb
    /// explodes in ExplosionAttached instead of flying.
    /// </summary>
    void MovementAttached() 
    {
        if (entity.isOwner && !token.contact)
        {
            velocity = token.velocity;
        }
    }

    void MovementFixedUpdate() 
    {
        if (entity.isOwner)
        {
            MovementSimulation();
        }
    }

    /// <summary>
    /// Collision flags come from the previous Simulation call. Any side hit zeroes velocity and
    /// requests an explosion. These checks are skipped during wormhole travel, when iTween moves
    /// the transform and the box collider is off. Impact may run on several steps before the
    /// trigger arrives, and its explodedLocal check stops repeats once OnExplodeTrigger has run.
    /// </summary>
    void MovementSimulation()
    {
        #region Collision Simulation
        if (physicsController.collisions.left || physicsController.collisions.right)
        {
            if (!isInWormholeRoutine) 
            {
                velocity = Vector3.zero;
                Impact();
            }
        }

        if (physicsController.collisions.below || physicsController.collisions.above) 
        {
            if (!isInWormholeRoutine)
            {
                velocity = Vector3.zero;
                Impact();
            }
        }
        #endregion Collision Simulation

        // graviaty
        velocity.y += gravity * Time.fixedDeltaTime;

        // CC simulation
        physicsController.Simulation(velocity * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Guarded by explodedLocal so a collision after the explosion does not fire the trigger again.
    /// </summary>
    void Impact()
    {
        if (!explodedLocal) 
        {
            state.ExplodeTrigger();
        }
    }

    /// <summary>
    /// Parks the bomb at z=-100, clears stale collision flags, and re-enables movement and the box
    /// collider that explosion or wormhole travel turned off.
    /// </summary>
    void MovementDecommission()
    {
        velocity = Vector3.zero;
        transform.position = new Vector3(0f, 0f, -100f);

        physicsController.collisions.Reset();
        physicsController.movementEnabled = true;
        boxCollider.enabled = true;


    }
    #endregion Movement


    #region View
    /// <summary>
    /// These child paths must exist under RenderTransform. Reading .material gives this bomb its
    /// own material instance, so later SetFloat and SetColor calls affect only this bomb.
    /// </summary>
    void ViewAwake() 
    {
        bombMeshObject = transform.Find("RenderTransform/BombMesh").gameObject;
        bombRadiusObject = transform.Find("RenderTransform/BombRadius").gameObject;
        poisonRadiusObject = transform.Find("RenderTransform/PoisonRadius").gameObject;

        bombRenderer = bombMeshObject.GetComponent<MeshRenderer>();
        bombRadiusRenderer = bombRadiusObject.GetComponent<MeshRenderer>();

        poisonRadiusMaterial = poisonRadiusObject.GetComponentInChildren<MeshRenderer>().material;

        particlePoisonTrail = transform.Find("RenderTransform/Particle_BombPoisonTrail").GetComponent<ParticleSystem>();

        hash_Progress = Shader.PropertyToID("_Progress");
    }

    /// <summary>
    /// Hides the aiming radius at once, then spawns pooled explosion and shockwave visuals sized by
    /// radiusSize, with the shockwave and AOE particles offset by -1 on z.
    /// </summary>
    void ExplodeView() 
    {
        bombRadiusObject.SetActive(false);

        StartCoroutine(ViewHideRoutine());
        radiusAnimationRoutine = StartCoroutine(RadiusAnimationRoutine());

        AudioManager.instance.PlaySFX("sfx/Bomb_Poison", gameObject);

        GameObject _explodeEffect = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);
        _explodeEffect.GetComponent<Bomb_ExplodeVisual>().Init(radiusSize, explosionColor);

        GameObject _shockwaveEffect = ObjectPooler.GetFromPool("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3(0f,0f,-1f), Quaternion.identity);
        _shockwaveEffect.GetComponent<Shockwave>().Init(radiusSize, 0.08f, 0.5f, true, Color.white);

        GameObject _poisonAOE = ObjectPooler.GetFromPool("prefabs/particles/Particle_BombPoisonAOE", transform.position + new Vector3(0f, 0f, -1f), Quaternion.identity);

        EventManager.ExplosionEvent.Invoke(camShakeData);
    }

    /// <summary>
    /// Samples the curve at elapsed seconds from 0 to just under 0.25, so only that part of the
    /// curve drives _Progress; the last value set is the last sample before 0.25, not the curve at
    /// 0.25.
    /// </summary>
    IEnumerator RadiusAnimationRoutine()
    { 
        isInRadiusAnimationRoutine = true;

        float _timer = 0f;
        float _lerpTime = 0.25f;

        while (_timer < _lerpTime) 
        {
            poisonRadiusMaterial.SetFloat(hash_Progress, radiusScaleCurve.Evaluate(_timer));

            _timer += Time.deltaTime;

            yield return null;
        }

        isInRadiusAnimationRoutine = false;
    }

    /// <summary>
    /// Hides the mesh, radius and trail after explosionTime (4 s), the same delay ExplosionRoutine
    /// waits before PoisonEnd.
    /// </summary>
    IEnumerator ViewHideRoutine() 
    { 
        yield return new WaitForSeconds(explosionTime);

        ViewHide();
    }

    /// <summary>
    /// Stop(false) stops this particle system without stopping its children.
    /// </summary>
    void ViewHide()
    {
        bombMeshObject.SetActive(false);
        bombRadiusObject.SetActive(false);
        poisonRadiusObject.SetActive(false);
        particlePoisonTrail.Stop(false);
    }

    /// <summary>
    /// Restores every visual hidden by ExplodeView, ViewHide and PoisonEnd, and stops a partly
    /// finished radius animation so it cannot overwrite the reset _Progress.
    /// </summary>
    void ViewDecommission()
    {
        if (isInRadiusAnimationRoutine)
        {
            StopCoroutine(radiusAnimationRoutine);
            isInRadiusAnimationRoutine = false;
        }

        bombMeshObject.SetActive(true);
        bombRadiusObject.SetActive(true);
        poisonRadiusObject.SetActive(true);
        poisonRadiusMaterial.SetFloat(hash_Progress, 0f);
        particlePoisonTrail.Play();
    }
    #endregion View


    #region Explosion
    /// <summary>
    /// The sphere collider is the poison area enabled by ExplosionRoutine; the shake values are
    /// fixed for every poison bomb.
    /// </summary>
    void ExplosionAwake()
    {
        explosionCollider = GetComponent<SphereCollider>();

        camShakeData.strength = 0.1f;
        camShakeData.decreaseFactor = 0f;
        camShakeData.points = 3;
        camShakeData.duration = 0.25f;
    }

    /// <summary>
    /// The subscription runs on every peer. A contact token makes the owner explode the bomb as
    /// soon as it is attached.
    /// </summary>
    void ExplosionAttached()
    {
        // subscribe to Bolt state OnExplodeTrigger event
        state.OnExplodeTrigger += OnExplodeTrigger;

        if (entity.isOwner)
        {
            if (token.contact) 
            {
                state.ExplodeTrigger();
            }
        }
    }

    /// <summary>
    /// Runs on each peer that receives the trigger. Setting explodedLocal opens the poison trigger
    /// callbacks. Disabling the box collider stops further collisions. Only the owner stops
    /// movement, since only the owner simulates it.
    /// </summary>
    void OnExplodeTrigger()
    {
        explodedLocal = true;

        boxCollider.enabled = false;

        ExplodeView();
        explosionRoutine = StartCoroutine(ExplosionRoutine());

        // stop the bomb from moving
        if (entity.isOwner) 
        {
            physicsController.movementEnabled = false;
        }
    }

    /// <summary>
    /// The poison area stays active for explosionTime, then PoisonEnd starts the fade;
    /// PoisonDecommission disables the collider again on reuse.
    /// </summary>
    IEnumerator ExplosionRoutine()
    {
        isInExplosionRoutine = true;

        explosionCollider.enabled = true;

        yield return new WaitForSeconds(explosionTime);

        PoisonEnd();

        isInExplosionRoutine = false;
    }

    /// <summary>
    /// Clears the exploded flag so the next attach can explode again, and cancels a pending
    /// PoisonEnd.
    /// </summary>
    void ExplosionDecommission()
    {
        explodedLocal = false;

        if (isInExplosionRoutine)
        {
            StopCoroutine(explosionRoutine);

            isInExplosionRoutine = false;
        }
    }
    #endregion Explosion


    #region Poison//
    /// <summary>
    /// Ignored until the bomb has exploded. Runs on every peer, not only the owner, and tags each
    /// entering IPoisonable with the thrower's playerMatchId.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (explodedLocal)
        {
            IPoisonable _poisonable = col.GetComponent<IPoisonable>();

            if (_poisonable != null)
            {
                // add to overlapping objects list for tracking
                overlappingObjects.Add(_poisonable);

                // tell obj entered poison
                _poisonable.PoisonEnter(token.playerMatchId);
            }
        }
    }

    /// <summary>
    /// PoisonExit is called even when the object was not found in overlappingObjects.
    /// </summary>
    void OnTriggerExit(Collider col)
    {
        if (explodedLocal)
        {
            IPoisonable _poisonable = col.GetComponent<IPoisonable>();

            if (_poisonable != null)
            {
                // remove from overlapping objects tracking
                if (overlappingObjects.Contains(_poisonable))
                {
                    overlappingObjects.Remove(_poisonable);
                }

                // tell obj exit poison
                _poisonable.PoisonExit();
            }
        }
    }

    /// <summary>
    /// Clears the radius visual at once, then starts the slide off-screen; it is reached from
    /// ExplosionRoutine and from OnRoundEnd.
    /// </summary>
    void PoisonEnd()
    {
        poisonRadiusObject.SetActive(false);
        poisonRadiusMaterial.SetFloat(hash_Progress, 0f);

        StartCoroutine(PoisonEndRoutine());
    }

    /// <summary>
    /// Lerps from the current position with a growing factor, so the motion speeds up. For example,
    /// at 0.5 s half the remaining distance is covered in that frame. After 1 s the bomb is snapped
    /// to (0,0,100), and the owner then schedules the destroy.
    /// </summary>
    IEnumerator PoisonEndRoutine()
    {
        float _lerpTime = 1f;
        float _time = 0f;
        float _normalizedTime = 0f;

        while (_time < _lerpTime) 
        {
            _normalizedTime = _time / _lerpTime;

            // lerp to out of view offscreen
            transform.position = Vector3.Lerp(transform.position, new Vector3(0f, 0f, 100f), _normalizedTime);

            _time += Time.deltaTime;

            yield return null;
        }

        transform.position = new Vector3(0f, 0f, 100f);

        if (entity.isOwner)
        {
            Repool();
        }
    }

    /// <summary>
    /// Disables the poison trigger so a reused bomb does not poison before it explodes.
    /// </summary>
    void PoisonDecommission()
    {
        explosionCollider.enabled = false;

        // the rest in ExplosionDecommission, since those variables are part of this subroutine but need to be reset on repool/spawn
    }
    #endregion Poison

    #region Wormhole//
    void WormholeAwake() 
    {
        wormholeTrail = transform.Find("RenderTransform/WormholeTrail").GetComponent<TrailRenderer>();
    }

    /// <summary>
    /// Both handlers run on every peer that receives the triggers and only change collider and
    /// visual state.
    /// </summary>
    void WormholeAttached()
    {
        state.OnWormholeEnterTrigger += OnWormholeEnterTrigger;
        state.OnWormholeExitTrigger += OnWormholeExitTrigger;
    }

    /// <summary>
    /// Entry point for the wormhole. Only the owner starts travel, and a second entry during travel
    /// is ignored.
    /// </summary>
    public void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit)
    {
        if (entity.isOwner)
        {
            if (!isInWormholeRoutine)
            {
                wormholeRoutine = StartCoroutine(WormholeRoutine(_wormholeEnter, _wormholeExit));
            }
        }
    }

    /// <summary>
    /// Builds 7 points. Point 0 is the current position, 1 the entry at z=0, and 6 the exit at z=0.
    /// Points 2 to 5 lie at 20, 40, 60 and 80 percent of the entry-to-exit distance, measured from
    /// the current position and then jittered. For example, with entry (0,0), exit (10,0) and the
    /// bomb at (0.5,0), point 2 starts at (2.5,0) before up to ±2 of x and y jitter. Velocity is
    /// saved and restored so the bomb keeps its momentum after exit.
    /// </summary>
    IEnumerator WormholeRoutine(Vector3 _wormholeEnter, Vector3 _wormholeExit)
    {
        isInWormholeRoutine = true;

        state.WormholeEnterTrigger();

        Vector3 _velocity = velocity;
        Vector3[] _path = new Vector3[7];
        float _distance = Vector3.Distance(_wormholeEnter, _wormholeExit);
        Vector3 _dir = Vector3.Normalize(_wormholeExit - _wormholeEnter);

        _path[0] = transform.position;
        _path[1] = new Vector3(_wormholeEnter.x, _wormholeEnter.y, 0f);
        _path[2] = transform.position + _dir * (_distance * 0.2f);
        _path[3] = transform.position + _dir * (_distance * 0.4f);
        _path[4] = transform.position + _dir * (_distance * 0.6f);
        _path[5] = transform.position + _dir * (_distance * 0.8f);
        _path[6] = new Vector3(_wormholeExit.x, _wormholeExit.y, 0f);

        for (int i = 2; i <= 5; i++)
        {
            float _randomX = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
            float _randomY = UnityEngine.Random.Range(-wormholeXYRandomRange, wormholeXYRandomRange);
            float _randomZ = UnityEngine.Random.Range(wormholeZRandomRange.x, wormholeZRandomRange.y);

            _path[i] = _path[i] + new Vector3(_randomX, _randomY, _randomZ);
        }

        physicsController.movementEnabled = false;

        // start itween along with corresponding vfx and sfx, then wait
        iTween.MoveTo(gameObject, iTween.Hash("name","wormhole","path", _path, "movetopath",true, "orienttopath", false, "time",wormholeTravelTime, "easetype","easeOutQuad"));

        yield return new WaitForSeconds(wormholeTravelTime - 0.05f); // account for quad nuance

        state.WormholeExitTrigger();

        transform.position = new Vector3(transform.position.x, transform.position.y, 0f); // clean-up of itween + quad nuance
        transform.rotation = Quaternion.Euler(0f, 0f, 0f); // clean up of itween orienttopath

        physicsController.movementEnabled = true;
        velocity = _velocity;
        isInWormholeRoutine = false;
    }

    /// <summary>
    /// Disables the box collider so walls along the path cannot stop the travel, and switches the
    /// bomb to its wormhole colors and trail.
    /// </summary>
    void OnWormholeEnterTrigger()
    {
        boxCollider.enabled = false;

        AudioManager.instance.PlaySFX("sfx/Wormhole_Use", gameObject);

        bombRenderer.material.SetColor("_Color", bombColorWormhole);
        bombRadiusRenderer.material.SetColor("_Color", radiusColorWormhole);
        wormholeTrail.enabled = true;

        particlePoisonTrail.Stop(); // this trail is fine where it is
    }

    /// <summary>
    /// Reverses every change made by OnWormholeEnterTrigger.
    /// </summary>
    void OnWormholeExitTrigger()
    {
        boxCollider.enabled = true;

        bombRenderer.material.SetColor("_Color", Color.white);
        bombRadiusRenderer.material.SetColor("_Color", radiusColor);
        wormholeTrail.enabled = false;

        particlePoisonTrail.Play();
    }

    /// <summary>
    /// If the bomb is disabled mid-travel, the exit trigger never fires, so the colors, trail and
    /// particles are restored here.
    /// </summary>
    void WormholeDecommission()
    {
        if (isInWormholeRoutine) 
        {
            StopCoroutine(wormholeRoutine);

            isInWormholeRoutine = false;

            bombRenderer.material.SetColor("_Color", Color.white);
            bombRadiusRenderer.material.SetColor("_Color", radiusColor);
            wormholeTrail.enabled = false;

            particlePoisonTrail.Play();
        }
    }
    #endregion Wormhole


    #region IDeathlineable
    /// <summary>
    /// Assigns rather than adds the handler, so it replaces any handler already set on this
    /// Deathlineable.
    /// </summary>
    void IDeathlineableAwake()
    {
        deathlineable = GetComponent<Deathlineable>();
        deathlineable.HitDeathlineEvent = OnHitDeathline;
    }

    /// <summary>
    /// Only the owner requests the explosion; unlike Impact there is no explodedLocal check.
    /// </summary>
    void OnHitDeathline()
    {
        if (entity.isOwner) 
        {
            state.ExplodeTrigger();
        }
    }
    #endregion IDeathlineable
}
}
