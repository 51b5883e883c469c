/*
 * Drives a networked player avatar that is a bomb. Each physics tick the owner reads input, runs a
 * small state machine (IdleRun, Airborne, WallSlide, WallJump) that hands work to GamePlayer_Motor
 * and GamePlayerBomb_WallJump, and then lets the motor simulate movement. Bolt state triggers
 * carry state changes and the explosion to every peer, and each peer plays the sounds, dust,
 * squish and blast visuals. Only the owner applies blast damage, waits, reports the explosion and
 * destroys the entity. A screen-space HUD with a player tag follows the bomb in LateUpdate, using
 * references cached in Awake before Attached runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace balmy {

    public class GamePlayerBomb : Bolt.EntityEventListener<IGamePlayerState>, IPlayer {

        /// <summary>
        /// Sibling components fetched in GamePlayerBombAwake; they are public so
        /// GamePlayerBomb_WallJump can reach the input, motor and physics state through this class.
        /// </summary>
        [System.NonSerialized]
        public GamePlayer_Input input;
        [System.NonSerialized]
        public GamePlayer_Motor motor;
        [System.NonSerialized]
        public PhysicsController physicsController;
        [System.NonSerialized]
        public GamePlayerBomb_WallJump wallJump;
        [System.NonSerialized]
        public GamePlayerBomb_Health health;

        //Awake
        private BoxCollider boxCollider;
        /// <summary>
        /// The anchor is what the squish routine scales; the mesh and radius objects are hidden by
        /// the respawn routine, and the radius object is grown by the spawn animation.
        /// </summary>
        private Transform anchor;
        private GameObject bombMeshObject;
        private GameObject bombRadiusObject;

        //Tokens
        public GamePlayerToken token;

        //State
        private PlayerState playerState = PlayerState.Airborne;
        /// <summary>
        /// Serves as the OverlapSphere radius, as the distance range for damage falloff, as the
        /// size passed to the explosion visuals, and as half the final scale of the radius object.
        /// </summary>
        private float blastRadius = 1f;
        /// <summary>
        /// True means facing right; it flips the landing dust rotation and is passed to the motor.
        /// </summary>
        private bool lastDirection = true;

        //Explode
        private bool hasExploded;
        /// <summary>
        /// Every IHealth caught in the blast takes between 1 and 50 damage, however far away it is.
        /// </summary>
        private const int damageMin = 1;
        private const int damageMax = 50;
        /// <summary>
        /// Multiplied by a normalized direction, so the force sent with a hit has a magnitude of
        /// 100 or 0.
        /// </summary>
        public const float ragdollBlastForce = 100f;
        /// <summary>
        /// Filled once in GamePlayerBombAwake and reused for both the spawn shake and the explosion
        /// shake.
        /// </summary>
        private CamShakeData camShakeData;
        private GameObject bombMesh;
        private GameObject bombRadius;
        /// <summary>
        /// Records each IHealth already damaged, so a target with several colliders inside the
        /// sphere is hit only once per explosion.
        /// </summary>
        private List<IHealth> damagedList = new List<IHealth>();

        //Squish
        [SerializeField]
        private AnimationCurve squishCurveY;
        [SerializeField]
        private AnimationCurve squishCurveXZ;
        /// <summary>
        /// Seconds over which both curves are sampled; the last frame snaps to their value at
        /// exactly this time.
        /// </summary>
        private const float squishCurveTime = 0.35f;
        private Coroutine squishRoutine;
        /// <summary>
        /// Lets PlaySquishRoutine know whether squishRoutine still refers to a running coroutine
        /// that must be stopped.
        /// </summary>
        private bool isInSquishRoutine;

        //Spawn
        private const float spawnAnimationTime = 0.175f;

        //HUD
        private Canvas canvasHUD;
        private GameObject hudAnchor;
        private GameObject hud;
        private Camera cam;
        /// <summary>
        /// A ratio of 0 gives the zoomed-out offsets below and 1 the zoomed-in ones.
        /// </summary>
        private float cameraZoomRatio;
        private const float hudZoomoutOffset = 2f;
        private const float hudZoomInOffset = 5f;

        //Tag
        private GameObject tagAnchor;
        private GameObject panelTag;
        private Image panelTagImage;
        private Text tTag;
        /// <summary>
        /// How long a tag stays up in timed mode before ShowTagRoutine hides it.
        /// </summary>
        private const float tagVisibleTime = 4f;
        private const float tagZoomedOutOffset = -85f;
        private const float tagZoomedInOffset = -110f;
        private Coroutine showTagRoutine;
        private bool isInShowTagRoutine;

        //IDeathlineable
        private Deathlineable deathlineable;

        //Awake
        void Awake () {
            // EventsAwake subscribes to round end; GamePlayerBombAwake caches components and child
            // objects and also runs the HUD and deathline setup. All of this must be in place
            // before Attached uses the HUD.
            EventsAwake();
            GamePlayerBombAwake ();
            ViewAwake ();
        }

        //Attached
        public override void Attached () {
            //Tokens
            token = entity.attachToken as GamePlayerToken;
            // The entity must be created with a GamePlayerToken; any other token leaves token
            // null, and these lines throw.
            state.playerMatchId = token.playerMatchId;
            state.teamId = token.teamId;

            //State Transforms
            state.SetTransforms (state.transform, transform);

            //State Callbacks
            state.OnIdleRunEnterTrigger += OnIdleRunEnterTrigger;
            // These triggers fire on every peer. Each callback checks isOwner before touching the
            // local state machine, and the effects run everywhere.
            state.OnAirborneEnterTrigger += OnAirborneEnterTrigger;
            state.OnWallSlideEnterTrigger += OnWallSlideEnterTrigger;
            state.OnExplodeTrigger += OnExplodeTrigger;

            //HUD
            HUDAttached ();
            // Runs after the token is read, because the HUD needs the team id and player tag.
            SpawnEffects ();

            //Camera
            if (EventManager.CameraUpdateTargetsEvent != null) {
                EventManager.CameraUpdateTargetsEvent (0f);
            }
        }

        //FixedUpdate
        void FixedUpdate () {
            // Only the owner simulates; other peers follow the transform synced through
            // state.SetTransforms.
            if (entity.isOwner) {
                //Last Direction
                lastDirection = Mathf.Sign (motor.velocity.x) == 1f;

                //Explode Input
                if (input.ctrlFireButtonDown || input.ctrlFireMouseButtonDown) {
                    // Once OnExplodeTrigger has set hasExploded, further fire presses no longer
                    // raise the trigger.
                    if (!hasExploded) {
                        state.ExplodeTrigger ();
                    }
                }
                //State
                StateBehaviour();

                //Motor
                motor.inputRaw = input.ctrlInputRaw;
                motor.inputMovement = input.resultInputMovement;
                motor.inputJumpButtonDown = input.ctrlJumpButtonDown;
                motor.inputJumpButtonUp = input.ctrlJumpButtonUp;
                motor.lastDirection = lastDirection;
                motor.MovementSimulation ();
            }
        }

        //LateUpdate
        void LateUpdate () {
            HUDLateUpdate ();
        }

        //OnDestroy
        void OnDestroy () {
            // Unsubscribes from static EventManager events so they do not keep calling into a
            // destroyed object.
            Decommission ();
        }

        //Decomission
        void Decommission () {
            EventsDecommission();
            StopAllCoroutines ();
        }

        //Events Awake
        void EventsAwake () {
            EventManager.RoundEndEvent += OnRoundEnd;
        }

        //Round End
        void OnRoundEnd () {
            if (entity.isOwner) {
                // Only the owning peer destroys the networked entity.
                BoltNetwork.Destroy (gameObject);
            }
        }

        //Events Decommission
        void EventsDecommission () {
            EventManager.RoundEndEvent -= OnRoundEnd;
            // Pairs with the subscription made in HUDAwake.
            EventManager.TagVisibilitySettingChangedEvent -= OnTagVisibilitySettingsChangedEvent;
        }

        //GamePlayerBomb Awake
        void GamePlayerBombAwake () {
            //Components
            input = GetComponent<GamePlayer_Input> ();
            motor = GetComponent<GamePlayer_Motor> ();
            physicsController = GetComponent<PhysicsController> ();
            wallJump = GetComponent<GamePlayerBomb_WallJump> ();
            health = GetComponent<GamePlayerBomb_Health> ();
            boxCollider = GetComponent<BoxCollider> ();
            anchor = transform.Find ("RenderTransform/Anchor");
            // ViewAwake looks up the same two children again into bombMesh and bombRadius.
            bombMeshObject = transform.Find ("RenderTransform/Anchor/mesh_bomb01").gameObject;
            bombRadiusObject = transform.Find ("RenderTransform/Anchor/BombRadius").gameObject;

            //Motor
            motor.moveSpeedResult = 4.5f;
            motor.moveSpeedDefault = 4.5f;
            motor.jumpHeightMax = 4f;
            motor.jumpHeightMin = 0.375f;
            motor.jumpApexTime = 1f;

            //Camera
            camShakeData.strength = 0.1f;
            camShakeData.decreaseFactor = 0f;
            camShakeData.points = 3;
            camShakeData.duration = 0.25f;

            // IDeathlineableAwake requires a Deathlineable component on the same object.
            HUDAwake ();
            IDeathlineableAwake ();
        }

        //View Awake
        void ViewAwake () {
            //Explode
            bombMesh = transform.Find ("RenderTransform/Anchor/mesh_bomb01").gameObject;
            bombRadius = transform.Find ("RenderTransform/Anchor/BombRadius").gameObject;
        }

        //View Hide
        void ViewHide () {
            // Runs on every peer when the bomb explodes, so remote copies vanish too.
            bombMesh.SetActive (false);
            bombRadius.SetActive (false);
        }

        //State Switcher Simulation
        public void StateSwitcher (PlayerState _requestedState) {
            // The old state's exit runs first, then the field is updated, then the new state's
            // enter runs. For example, going from IdleRun to WallSlide calls StopJumpBuffer and
            // then StartWallSlide.
            StateExit (playerState);
            playerState = _requestedState;
            StateEnter (_requestedState);
        }

        //State exit
        void StateExit (PlayerState _state) {
            // Leaving IdleRun or Airborne stops the jump buffer, and leaving WallSlide stops the
            // slide.
            switch (playerState) {
                case PlayerState.IdleRun:
                    motor.StopJumpBuffer ();
                    break;
                case PlayerState.Airborne:
                    motor.StopJumpBuffer ();
                    break;
                case PlayerState.WallSlide:
                    motor.StopWallSlide ();
                    break;
                case PlayerState.WallJump:
                    wallJump.StateExit ();
                    break;
            }
        }

        //State Enter
        void StateEnter (PlayerState _state) {
            // Only WallSlide and WallJump need setup on entry.
            switch (_state) {
                case PlayerState.IdleRun:
                    break;
                case PlayerState.Airborne:
                    break;
                case PlayerState.WallSlide:
                    motor.StartWallSlide ();
                    break;
                case PlayerState.WallJump:
                    wallJump.StateEnter ();
                    break;
            }
        }

        //State Behaviour
        void StateBehaviour () {
            // Called once per owner tick. wallJump.Detection can call StateSwitcher partway
            // through a case, and the remaining calls in that case still run in the same tick.
            switch (playerState) {
                case PlayerState.IdleRun:
                    input.resultInputMovement = input.ctrlInputRaw;
                    motor.DetectJumpNormal ();
                    wallJump.Detection ();
                    motor.DetectWallSlide ();
                    motor.DetectAirborne ();
                    break;
                case PlayerState.Airborne:
                    input.resultInputMovement = input.ctrlInputRaw;
                    motor.DetectJumpMin ();
                    motor.DetectIdleRun ();
                    wallJump.Detection ();
                    motor.DetectWallSlide ();
                    break;
                case PlayerState.WallSlide:
                    input.resultInputMovement = input.ctrlInputRaw;
                    motor.DetectIdleRun ();
                    motor.DetectAirborne ();
                    wallJump.Detection ();
                    break;
                case PlayerState.WallJump:
                    // WallJump writes resultInputMovement itself and runs its own transition
                    // checks, so raw input is not copied here.
                    wallJump.Simulation ();
                    break;
            }
        }

        //OnIdleRunEnterTrigger
        void OnIdleRunEnterTrigger () {
            // Only the owner switches state; the landing dust, sound and squish below play on
            // every peer, and the dust turns 180 degrees when facing right.
            if (entity.isOwner) {
                StateSwitcher (PlayerState.IdleRun);
            }

            //Dust
            ObjectPooler.GetFromPool ("prefabs/2dfx/2dfx_LandDust", transform.position + new Vector3 (0f, 0.1f, 0f), Quaternion.Euler (0f, lastDirection ? 180f : 0f, 0f));

            //Sounds
            AudioManager.instance.PlaySFX ("sfx/Player_Land", gameObject);

            //Squish
            PlaySquishRoutine ();
        }

        //OnAirborneEnterTrigger
        void OnAirborneEnterTrigger () {
            if (entity.isOwner) {
                StateSwitcher (PlayerState.Airborne);
            }
        }

        //OnWallSlideEnterTrigger
        void OnWallSlideEnterTrigger () {
            // Plays the slide sound only; the owner's WallSlide transition happens through
            // detection.
            AudioManager.instance.PlaySFX ("sfx/Player_WallSlide", gameObject);
        }

        //On Explode Trigger
        void OnExplodeTrigger () {
            if (hasExploded) return; // its own blast hits its own IHealth and triggers it again
            // Set before any effects, so a repeated trigger returns at the guard above.
            hasExploded = true;
            // The visuals play on every peer, while damage and respawn below run on the owner
            // only, so hits are not applied once per peer.
            ExplosionView ();

            //HUD
            hudAnchor.SetActive (false);

            //Explode
            ViewHide ();

            if (entity.isOwner) {
                ExplosionDetection ();
                StartCoroutine (RespawnTargetRoutine ());
            }
        }

        //Explosion View
        void ExplosionView () {
            //Sound
            AudioManager.instance.PlaySFX ("sfx/BombExplosion", gameObject);

            //Ring
            GameObject ringObject = ObjectPooler.GetFromPool ("prefabs/bomb/Bomb_ExplodeVisual", transform.position, Quaternion.identity);
            // The ring is sized to blastRadius and tinted orange.
            ringObject.GetComponent<Bomb_ExplodeVisual> ().Init (blastRadius, new Color (1f, 0.6f, 0f, 1f));

            //Shockwave
            GameObject shockwaveObject = ObjectPooler.GetFromPool ("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3 (0f, 0f, 0.05f), Quaternion.identity);
            shockwaveObject.GetComponent<Shockwave> ().Init (blastRadius, 0.08f, 0.5f, true, Color.white);

            //Particles Shapes
            GameObject shapesObject = ObjectPooler.GetFromPool ("prefabs/particles/Particle_Shapes", transform.position, Quaternion.identity);
            shapesObject.GetComponent<Particle_Shapes> ().Init (blastRadius);

            //Camera Shake
            if (EventManager.ExplosionEvent != null) {
                // The null check covers the case where nothing is subscribed to the camera shake.
                EventManager.ExplosionEvent (camShakeData);
            }
        }

        //Respawn Target Routine
        IEnumerator RespawnTargetRoutine () {
            //Disable components
            physicsController.movementEnabled = false;
            // With the collider off and movement stopped, the bomb stays inert while it waits out
            // the delay.
            boxCollider.enabled = false;
            bombMeshObject.SetActive (false);
            bombRadiusObject.SetActive (false);

            //Delay
            yield return new WaitForSeconds (2f);

            //Send event
            GamePlayerBombExplodedEvent _event = GamePlayerBombExplodedEvent.Create ();
            // The report carries the match id from the token and a zero position.
            _event.playerMatchId = token.playerMatchId;
            _event.position = Vector3.zero;
            _event.Send ();

            //Destroy
            BoltNetwork.Destroy (gameObject);
        }

        //Explosion Detection
        void ExplosionDetection () {
            // The sphere also catches this bomb's own collider; the collider is only disabled by
            // RespawnTargetRoutine, which starts after this method.
            Collider[] hitArray = Physics.OverlapSphere (transform.position, blastRadius);
            //Loop through hit array
            for (int j = 0; j < hitArray.Length; j++) {

                //Destroy objects hittable via IHittable
                IHittable iHittable = hitArray[j].GetComponent<IHittable> ();
                // HitLocal is called once per collider found, with no check for duplicates.
                if (iHittable != null) {
                    iHittable.HitLocal (state.playerMatchId);
                }

                //Get IHealth from hit
                IHealth iHealth = hitArray[j].GetComponent<IHealth> ();
                // The damagedList check keeps a target with several colliders from taking damage
                // more than once.
                if (iHealth != null && !damagedList.Contains (iHealth)) {
                    damagedList.Add (iHealth);

                    //Damage calculation
                    Vector3 closestPoint = hitArray[j].ClosestPointOnBounds (transform.position);
                    float distance = Vector3.Distance (transform.position, closestPoint);
                    // Anything within 0.3 of the centre counts as distance 0, which gives full
                    // damage.
                    if (distance < 0.3f) {
                        distance = 0f;
                    }
                    // The remapped distance is clamped to 0..1 and inverted, so closer targets
                    // score higher. A distanceNormalized of 0.5 gives Lerp(1, 50, 0.5) = 25.5,
                    // which the int cast truncates to 25; 1 gives 50 and 0 gives 1.
                    float distanceNormalized = 1f - Mathf.Clamp (ExtensionMethods.Remap (distance, 0f, blastRadius, 0f, 1f), 0f, 1f);
                    int damage = (int) Mathf.Lerp (damageMin, damageMax, distanceNormalized);

                    // If the closest point equals the centre, Vector3.Normalize returns the zero
                    // vector and no force is sent.
                    Vector3 blastDirection = Vector3.Normalize (closestPoint - transform.position);

                    //Give damage
                    iHealth.AdjustHealthLocal (-damage, token.playerMatchId, token.teamId, blastDirection * ragdollBlastForce);
                }
            }
        }

        //Specialty Wait Squish
        void PlaySquishRoutine () {
            //Stop Squish Routine if running
            if (isInSquishRoutine) {
                // Stopping the running routine first keeps two routines from fighting over the
                // anchor scale on back-to-back landings.
                StopCoroutine (squishRoutine);
                isInSquishRoutine = false;
            }
            squishRoutine = StartCoroutine (SquishRoutine ());
        }

        //Squish Routine
        IEnumerator SquishRoutine () {
            isInSquishRoutine = true;
            float _time = 0f;
            float _curveValueY = 0f;
            float _curveValueXZ = 0f;
            // The curves are sampled once per frame using deltaTime, so the number of samples
            // depends on frame rate.
            while (_time < squishCurveTime) {
                _curveValueY = squishCurveY.Evaluate (_time);
                _curveValueXZ = squishCurveXZ.Evaluate (_time);
                anchor.localScale = new Vector3 (_curveValueXZ, _curveValueY, _curveValueXZ);
                _time += Time.deltaTime;
                yield return null;
            }

            //Set back to normal
            _curveValueY = squishCurveY.Evaluate (squishCurveTime);
            _curveValueXZ = squishCurveXZ.Evaluate (squishCurveTime);
            anchor.localScale = new Vector3 (_curveValueXZ, _curveValueY, _curveValueXZ);
            isInSquishRoutine = false;
        }

        //Spawn Effects
        void SpawnEffects () {
            //Sound
            AudioManager.instance.PlaySFX ("sfx/Comeback_BombSpawn", gameObject);

            //Spawn Routine
            StartCoroutine (SpawnAnimationRoutine ());

            //Blast
            GameObject blastObject = ObjectPooler.GetFromPool ("prefabs/bomb/Bomb_Shockwave", transform.position + new Vector3 (0f, 0f, 0.05f), Quaternion.identity);
            // The spawn shockwave uses a fixed size of 4, whatever blastRadius is.
            blastObject.GetComponent<Shockwave> ().Init (4f, 0.2f, 0.5f, true, Color.white);

            //Camera Shake
            if (EventManager.ExplosionEvent != null) {
                EventManager.ExplosionEvent (camShakeData);
            }
        }

        //SpawnAnimationRoutine
        IEnumerator SpawnAnimationRoutine () {
            float _time = 0f;
            float _timeNormalized = 0f;

            //Animate the radius growing
            while (_time < spawnAnimationTime) {
                // Halfway through, at 0.0875 seconds, the scale is one blastRadius on each axis.
                _timeNormalized = _time / spawnAnimationTime;
                //End by blastRadius * 2f
                Vector3 _scaleEnd = Vector3.one * blastRadius * 2;
                bombRadiusObject.transform.localScale = Vector3.Lerp (Vector3.zero, _scaleEnd, _timeNormalized);
                _time += Time.deltaTime;
                yield return null;
            }
            // Snaps to the exact end scale after the last frame.
            bombRadiusObject.transform.localScale = Vector3.one * blastRadius * 2;
        }

        //HUD Awake is triggered on Awake
        void HUDAwake () {
            //Cache
            canvasHUD = transform.Find ("RenderTransform/Canvas_HUD").GetComponent<Canvas> ();

            //Transforms
            hudAnchor = transform.Find ("RenderTransform/Canvas_HUD/Anchor").gameObject;
            hud = transform.Find ("RenderTransform/Canvas_HUD/Anchor/HUD").gameObject;

            //Camera
            cam = GameObject.FindGameObjectWithTag ("EnvironmentCamera").GetComponentInChildren<Camera> ();

            //Tag
            tagAnchor = transform.Find ("RenderTransform/Canvas_HUD/Anchor/TagAnchor").gameObject;
            panelTag = transform.Find ("RenderTransform/Canvas_HUD/Anchor/TagAnchor/Panel_Tag").gameObject;
            panelTagImage = panelTag.GetComponent<Image> ();
            tTag = transform.Find ("RenderTransform/Canvas_HUD/Anchor/TagAnchor/Panel_Tag/Text_Tag").GetComponent<Text> ();

            //Event cache
            EventManager.TagVisibilitySettingChangedEvent += OnTagVisibilitySettingsChangedEvent;
        }

        //HUD Attached is triggered on the Attached callback
        void HUDAttached () {
            // The team id indexes BomsyData.teamData; the tag panel takes the team colour at 75%
            // alpha.
            Color teamColor = BomsyData.teamData[token.teamId].teamColor;
            tTag.text = token.playerTag;
            panelTagImage.color = new Color (teamColor.r, teamColor.g, teamColor.b, 0.75f);
            // Passing true stops any running show routine and starts a new one.
            StartShowTagRoutine (true);
        }

        //HUD Late Update is triggered on the LateUpdate
        void HUDLateUpdate () {
            //Zoom Ratio
            cameraZoomRatio = Camera_Movement.instance.zoomRatioActual;

            //HUD world to screen
            hudAnchor.transform.position = cam.WorldToScreenPoint (transform.position + new Vector3 (0f, 1.2f, 0f));

            //HUD Offset
            Vector3 hudOffset = new Vector3 (0f, Mathf.Lerp (hudZoomoutOffset, hudZoomInOffset, cameraZoomRatio), 0f);
            hud.transform.localPosition = hudOffset;

            //Tag Offset
            Vector3 tagOffset = new Vector3 (0f, Mathf.Lerp (tagZoomedOutOffset, tagZoomedInOffset, cameraZoomRatio), 0f);
            tagAnchor.transform.localPosition = tagOffset;
        }

        //On Tag Visibility Settings Changed Event
        void OnTagVisibilitySettingsChangedEvent () {
            //Turn to show state
            StartShowTagRoutine (false);

            //Teams
            bool hasTeams = DetectTeams ();

            //Set visible
            if ((hasTeams && SettingsManager.tagVisibilityTeamsSetting == 1) || 
                (!hasTeams && SettingsManager.tagVisibilityFFASetting == 1)) {
                panelTag.SetActive (true);

            }
            //Set hidden
            else {
                panelTag.SetActive (false);
            }
        }

        //StartShowTagRoutine
        void StartShowTagRoutine (bool _start) {
            //Stop Show Tag Routine if running
            if (isInShowTagRoutine) {
                // Stopping the routine prevents its delayed hide from overriding the new
                // visibility.
                StopCoroutine (showTagRoutine);
                isInShowTagRoutine = false;
            }
            if (_start) {
                showTagRoutine = StartCoroutine (ShowTagRoutine ());
            }
        }

        //ShowTagRoutine - run only once
        IEnumerator ShowTagRoutine () {
            //Routine runing
            isInShowTagRoutine = true;

            //Teams
            bool _hasTeams = DetectTeams ();

            //Set visible teams
            if (_hasTeams) {
                // Settings 0 and 1 both show the tag at spawn; other values leave the panel as it
                // is.
                if (SettingsManager.tagVisibilityTeamsSetting == 0 || SettingsManager.tagVisibilityTeamsSetting == 1) {
                    panelTag.SetActive (true);
                }
            }
            //Set visible free for all
            if (!_hasTeams) {
                if (SettingsManager.tagVisibilityFFASetting == 0 || SettingsManager.tagVisibilityFFASetting == 1) {
                    panelTag.SetActive (true);
                }
            }

            // The settings are read again after the wait, so a change made during it is respected.
            yield return new WaitForSeconds (tagVisibleTime);

            //Hide again
            if (_hasTeams && SettingsManager.tagVisibilityTeamsSetting == 0 ||
                !_hasTeams && SettingsManager.tagVisibilityFFASetting == 0) {
                // Only the timed setting, 0, hides the tag again; setting 1 leaves it up.
                panelTag.SetActive (false);
            }

            isInShowTagRoutine = false;
        }

        //DetectTeams
        bool DetectTeams () {
            bool teams = false;
            // There are six lobby slots and team ids index this array, so every team id must be in
            // 0..5.
            int[] teamSizesArray = new int[6];

            for (int i = 0; i < 6; i++) {
                // Each filled slot adds one to its team's count. For example, teams 0, 0 and 2
                // count as teams, while 0, 1 and 2 do not.
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled) {
                    int teamID = LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer> ().state.teamId;
                    teamSizesArray[teamID]++;
                }
            }

            for (int i = 0; i < teamSizesArray.Length; i++) {
                // Any team with more than one player means a team game; otherwise the match counts
                // as free-for-all.
                if (teamSizesArray[i] > 1) {
                    teams = true;
                    break;
                }
            }
            return teams;
        }

        //ItemPickuLocal - Not applicable
        public void ItemPickupLocal (int _itemId) { }

        //ItemPickupDodgeballLocal - Not applicable
        public bool ItemPickupDodgeballLocal () { return false; }

        //Death - Not applicable
        public void Death (Vector3 _ragdollForce) { }

        //IPlayer Methods
        public int GetPlayerMatchId () {
            // These getters read the networked state that Attached copies from the token.
            return state.playerMatchId;
        }

        public int GetTeamId () {
            return state.teamId;
        }

        public BoltEntity GetEntity () {
            return entity;
        }

        public GameObject GetGameObject () {
            return gameObject;
        }

        public Vector3 GetPosition () {
            return transform.position;
        }

        //IDeathlineableAwake
        void IDeathlineableAwake () {
            deathlineable = GetComponent<Deathlineable> ();
            // Plain assignment replaces any handler already set on the Deathlineable.
            deathlineable.HitDeathlineEvent = OnHitDeathline;
        }

        //OnHitDeath
        void OnHitDeathline () {
            // The owner raises the explode trigger, so every peer plays the explosion.
            if (entity.isOwner) {
                state.ExplodeTrigger ();
            }
        }

    }
}
