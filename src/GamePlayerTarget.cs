/*
 * Drives a networked placement marker that the owning peer steers and uses to request a bomb
 * spawn. Each physics step it box-casts along z to see whether the spot is free and tints the
 * sprite white or red to match. When fire is pressed on a free spot, it sends a
 * SpawnGamePlayerBombEvent and destroys itself through Bolt. Attached reads the attach token,
 * which later supplies match id, team colour and tag text, then plays the spawn sound and scale
 * animation. Each LateUpdate pins a screen-space HUD and name tag above the marker, and the tag's
 * visibility follows the team or free-for-all setting.
 */
using UnityEngine;
using System.Collections;
using Bolt;
using System.Collections.Generic;
using UnityEngine.UI;

namespace balmy
{
    /// <summary>
    /// Implements IPlayer so other systems can query id, team, entity, object and position; the
    /// item pickup and death members do nothing on this type.
    /// </summary>
    public class GamePlayerTarget : EntityEventListener<IGamePlayerState>, IPlayer
    {
        GamePlayer_Input                                gamePlayerInput;
        Transform                                       spriteTransform;
        SpriteRenderer                                  spriteRenderer;

        /// <summary>
        /// Cast from entity.attachToken in Attached and null until then. It supplies playerMatchId
        /// for the bomb event, teamId for the tag colour and playerTag for the tag text, so
        /// HUDAttached and the fire branch rely on Attached having run first.
        /// </summary>
        GamePlayerToken token;        

        
        const float                                     movementSpeed                   = 5f;
        /// <summary>
        /// Degrees per second about the sprite's local z axis, scaled by Time.deltaTime in
        /// FixedUpdate; the sign sets the spin direction.
        /// </summary>
        const float                                     rotatitonSpeed                  = -25f;
        const float                                     canSpawnDetectionDistance       = 10f;

        /// <summary>
        /// The box centre starts 5 units back along z and sweeps 10 units along +z, so it travels
        /// from z-5 to z+5 around the marker. With a z half extent of 1, any collider on
        /// spawnCheckMask between z-6 and z+6 within the 1x1 footprint blocks spawning.
        /// </summary>
        Vector3                                         canSpawnDetectionOffset         = new Vector3(0f, 0f, -5f);
        Vector3                                         canSpawnDetectionHalfExtents    = new Vector3(0.5f, 0.5f, 1f);
        Vector3                                         canSpawnDetectionDirection      = new Vector3(0f, 0f, 1f);

        [SerializeField]
        LayerMask                                       spawnCheckMask;

            
        [SerializeField]
        AnimationCurve                                  spawnAnimationCurve;

        /// <summary>
        /// Full-size sprite scale; the spawn routine multiplies it by the animation curve value, so
        /// a curve value of 0.5 gives 0.15 on each axis.
        /// </summary>
        Vector3                                         spriteScale                     = new Vector3(0.3f, 0.3f, 0.3f);

        const float                                     spawnAnimationTime              = 0.25f;

        Canvas                                          canvasHUD;
        GameObject                                      anchor;
        GameObject                                      hud;

        Camera                                          cam;
        /// <summary>
        /// Read each LateUpdate from Camera_Movement and used as the Lerp t for both HUD and tag
        /// offsets; Mathf.Lerp clamps t to 0..1.
        /// </summary>
        float                                           cameraZoomRatio;

        /// <summary>
        /// HUD local y runs from 2 at ratio 0 to 5 at ratio 1; for example, ratio 0.5 gives 3.5.
        /// </summary>
        const float                                     hudZoomoutOffset                = 2f;
        const float                                     hudZoomInOffset                 = 5f;

        GameObject                                      tagAnchor;
        GameObject                                      panelTag;
        Image                                           panelTagImage;
        Text                                            tTag;

        const float                                     tagVisibleTime                  = 4f;

        /// <summary>
        /// Tag local y runs from -85 at ratio 0 to -110 at ratio 1; for example, ratio 0.5 gives
        /// -97.5.
        /// </summary>
        const float                                     tagZoomedOutOffset              = -85f;
        const float                                     tagZoomedInOffset               = -110f;

        Coroutine                                       showTagRoutine;
        /// <summary>
        /// Set true at the start of ShowTagRoutine and false at its end or when stopped, so
        /// StartShowTagRoutine only calls StopCoroutine on a handle that is still running.
        /// </summary>
        bool                                            isInShowTagRoutine;

        void Awake()
        {
            gamePlayerInput = GetComponent<GamePlayer_Input>();        

            //examples of caching
            spriteTransform = transform.Find("RenderTransform/Sprite");        

            spriteRenderer = spriteTransform.GetComponent<SpriteRenderer>();        


            // Both event groups subscribe here; EventsDecommission removes both from OnDestroy, so
            // each subscription lives as long as the object rather than following enable and
            // disable.
            EventsAwake();
            HUDAwake();
        }


        public override void Attached()
        {

            token = (GamePlayerToken) entity.attachToken;

            // Binds the Bolt state transform to this transform, so the owner's position changes
            // replicate and the other peers follow.
            state.SetTransforms(state.transform, transform);


            // HUDAttached reads token, so it must come after the cast above.
            SpawnEffects();            
            HUDAttached();

            //force camera to update cargetting
            if(EventManager.CameraUpdateTargetsEvent != null)
            {
                // The null check covers an event with no subscribers, which is a null delegate.
                EventManager.CameraUpdateTargetsEvent(0f);
            }
            
        }

        void FixedUpdate()
        {

            // Evaluated on every peer, not only the owner, so each client tints the marker from
            // its own physics query.
            bool _canSpawn = DetectCanSpawn();

            if(_canSpawn == true)
            {
                spriteRenderer.color = Color.white;
            }
            else
            {
                spriteRenderer.color = Color.red;
            }

            // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so the spin rate
            // does not depend on frame rate.
            spriteTransform.Rotate(new Vector3(0f, 0f, rotatitonSpeed * Time.deltaTime));

            // Only the owner reads input, moves and fires; other peers only tint and spin and
            // receive position through the bound transform.
            if(entity.isOwner == true)
            {
                ProcessMovement();

                if(gamePlayerInput.ctrlFireButtonDown == true || gamePlayerInput.ctrlFireMouseButtonDown == true)
                {
                    if(_canSpawn == true)
                    {

                        SpawnGamePlayerBombEvent _spawnGamePlayerBombEvent = SpawnGamePlayerBombEvent.Create();

                            _spawnGamePlayerBombEvent.playerMatchId = token.playerMatchId;
                            // The event carries the lobby player's entity, looked up by
                            // playerMatchId, rather than this marker's entity, which is destroyed
                            // straight after sending.
                            _spawnGamePlayerBombEvent.entity = LobbyPlayerRegistry.instance.state.lobbyPlayers[token.playerMatchId].entity;
                            // Position is copied into the event before Send and the destroy below,
                            // so the spawn point survives the marker.
                            _spawnGamePlayerBombEvent.spawnPosition = transform.position;

                        _spawnGamePlayerBombEvent.Send();


                        BoltNetwork.Destroy(gameObject);
                    }

                    
                    
                }

            }            

        }

        void LateUpdate()
        {
            HUDLateUpdate();
        }

        void OnDestroy()
        {
            Decommission();
        }

        void Decommission()
        {
            EventsDecommission();
        }


        void EventsAwake()
        {
            EventManager.RoundEndEvent += OnRoundEndEvent;
        }

        void EventsDecommission()
        {
            EventManager.RoundEndEvent -= OnRoundEndEvent;
            EventManager.TagVisibilitySettingChangedEvent -= OnTagVisibilitySettingsChangedEvent;
        }

        void OnRoundEndEvent()
        {

            if(entity.isOwner == true)
            {
                // Only the owner issues the network destroy; on other peers this handler does
                // nothing.
                BoltNetwork.Destroy(gameObject);
            }


        }
                

        void ProcessMovement()
        {           

            Vector2 _movement = gamePlayerInput.ctrlInputRaw * movementSpeed;

            // Multiplying by deltaTime makes movementSpeed units per second, so full input of (1,
            // 0) moves 5 units per second along x. Only x and y move, so z stays fixed and the
            // spawn box cast keeps the same depth.
            transform.position += new Vector3(_movement.x, _movement.y, 0f) * Time.deltaTime;

        }

        bool DetectCanSpawn()
        {
            
            // The method returns true only when the cast hits nothing on spawnCheckMask.
            if(!Physics.BoxCast(transform.position + canSpawnDetectionOffset, canSpawnDetectionHalfExtents, canSpawnDetectionDirection, Quaternion.identity, canSpawnDetectionDistance, spawnCheckMask))
            {
                return true;
            }

            return false;

        }
        
        void SpawnEffects()
        {

            AudioManager.instance.PlaySFX("sfx/Comeback_TargetSpawn", gameObject);  

            StartCoroutine(SpawnEffectRoutine());

        }

        IEnumerator SpawnEffectRoutine()
        {

            // _time is seconds since the coroutine started and is also the curve's input, so the
            // curve is read over 0 to 0.25.
            float _time = 0f;
            float _curveValue = 0f;

            while(_time < spawnAnimationTime)
            {

                _curveValue = spawnAnimationCurve.Evaluate(_time);

                Vector3 _scale = spriteScale * _curveValue;

                spriteTransform.localScale = _scale;

                _time += Time.deltaTime;

                yield return null;
            }


            // The loop exits once _time passes 0.25 without sampling that point; with 0.02 s
            // frames the last sample is near 0.24. This line forces the exact end value of the
            // curve.
            spriteTransform.localScale = spriteScale * spawnAnimationCurve.Evaluate(spawnAnimationTime);
             
            yield break;

        }

        void HUDAwake()
        {
            canvasHUD = transform.Find("RenderTransform/Canvas_HUD").GetComponent<Canvas>();

            anchor  = transform.Find("RenderTransform/Canvas_HUD/Anchor").gameObject;
            hud     = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD").gameObject;

            // The camera is found by tag under the EnvironmentCamera object; LateUpdate uses it to
            // project the marker into screen space.
            cam     = GameObject.FindGameObjectWithTag("EnvironmentCamera").GetComponentInChildren<Camera>();

            tagAnchor               = transform.Find("RenderTransform/Canvas_HUD/Anchor/TagAnchor").gameObject;

            panelTag                = transform.Find("RenderTransform/Canvas_HUD/Anchor/TagAnchor/Panel_Tag").gameObject;
            panelTagImage           = panelTag.GetComponent<Image>();

            tTag                    = transform.Find("RenderTransform/Canvas_HUD/Anchor/TagAnchor/Panel_Tag/Text_Tag").GetComponent<Text>();

            // Subscribed here instead of in EventsAwake, but removed along with the round end
            // event in EventsDecommission.
            EventManager.TagVisibilitySettingChangedEvent += OnTagVisibilitySettingsChangedEvent;



        }

        void HUDAttached()
        {

            Color _color = BomsyData.teamData[token.teamId].teamColor;

            tTag.text = token.playerTag;

            // Keeps the team hue and forces alpha to 0.75 so the panel is partly see-through.
            panelTagImage.color = new Color(_color.r, _color.g, _color.b, 0.75f);

            // The marker always starts the timed tag display when it appears.
            StartShowTagRoutine(true);      
        }

        void HUDLateUpdate()
        {                       

            cameraZoomRatio = Camera_Movement.instance.zoomRatioActual;

            // WorldToScreenPoint returns pixel coordinates, which are assigned directly as the
            // anchor position. The point projected is 1.2 world units above the marker.
            anchor.transform.position = cam.WorldToScreenPoint(transform.position + new Vector3(0f, 1.2f, 0f));

            Vector3 _offset = new Vector3(0f, Mathf.Lerp(hudZoomoutOffset, hudZoomInOffset, cameraZoomRatio), 0f);

            hud.transform.localPosition = _offset;
            
            Vector3 _tagOffset = new Vector3(0f, Mathf.Lerp(tagZoomedOutOffset, tagZoomedInOffset, cameraZoomRatio), 0f);

            tagAnchor.transform.localPosition = _tagOffset;

        }

        void OnTagVisibilitySettingsChangedEvent()
        {
            //reset the show tag visibility routine
            StartShowTagRoutine(false);

            bool _detectTeams = DetectTeams();

            //update local
            if(_detectTeams == true && SettingsManager.tagVisibilityTeamsSetting == 1 ||  _detectTeams == false && SettingsManager.tagVisibilityFFASetting == 1)
            {
                panelTag.SetActive(true);
            }
            else
            {
                panelTag.SetActive(false);
            }
            

            

        }

        /// <summary>
        /// Always stops a running tag routine first; a new one starts only when _start is true, so
        /// at most one runs at a time.
        /// </summary>
        void StartShowTagRoutine(bool _start)
        {
            //if already in show coroutine stop it
            if(isInShowTagRoutine == true)
            {
                StopCoroutine(showTagRoutine);

                isInShowTagRoutine = false;
            }

            //conditionally restart it
            if(_start == true)
            {
                //start show tag
                showTagRoutine = StartCoroutine(ShowTagRoutine());
            }
        }

        /// <summary>
        /// Settings 0 and 1 both show the tag at the start. After 4 seconds, setting 0 hides it and
        /// setting 1 leaves it shown; any other value leaves the panel as it was on both occasions.
        /// </summary>
        IEnumerator ShowTagRoutine()
        {

            isInShowTagRoutine = true;

            bool _teams = DetectTeams();

            //on start of enabled player, pass logic to enable
            if(_teams == true)
            {
                if(SettingsManager.tagVisibilityTeamsSetting == 0 || SettingsManager.tagVisibilityTeamsSetting == 1)
                {
                   panelTag.SetActive(true);
                }
            }

            if(_teams == false)
            {
                if(SettingsManager.tagVisibilityFFASetting == 0 || SettingsManager.tagVisibilityFFASetting == 1)
                {
                   panelTag.SetActive(true);
                }
            }

            //wait for a few seconds
            yield return new WaitForSeconds(tagVisibleTime);

            //hide after some time
            if(_teams == true && SettingsManager.tagVisibilityTeamsSetting == 0 || _teams == false && SettingsManager.tagVisibilityFFASetting == 0)
            {
                panelTag.SetActive(false);
            }

            isInShowTagRoutine = false;

        }

        /// <summary>
        /// Counts filled lobby slots per teamId and reports team play when any team holds more than
        /// one player. For example, teams 0, 0, 2 give a count of 2 for team 0 and return true,
        /// while teams 0, 1, 2 return false. teamId must be 0 to 5 to index the six-entry array.
        /// </summary>
        bool DetectTeams()
        {

            bool _teams = false;

            int[] _teamsArray = new int[6];

            for(int i = 0; i < 6; i++)
            {
                if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled == true)
                {
                    int _teamId = LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.teamId;

                    _teamsArray[_teamId]++;
                }
            }

            for(int i = 0; i < _teamsArray.Length; i++)
            {
                if(_teamsArray[i] > 1)
                {
                    _teams = true;
                    break;
                }
            }

            return _teams;

        }

        public void ItemPickupLocal(int _itemId)
        {
            //not used in this class
        }

        public bool ItemPickupDodgeballLocal()
        {
            //not used in this class
            return false;
        }

        public void Death(Vector3 _ragdollForce)
        {

            //not used in this class
        }

        /// <summary>
        /// Id and team come from the replicated Bolt state, not the attach token.
        /// </summary>
        public int GetPlayerMatchId()
        {
            return state.playerMatchId;
        }

        public int GetTeamId()
        {
            return state.teamId;
        } 

        public BoltEntity GetEntity()
        {
            return entity;
        }   
        
        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        } 

    }

}
