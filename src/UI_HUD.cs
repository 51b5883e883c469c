/*
 * Drives one player's floating HUD. UpdatePosition pins it above a target in screen space and
 * shifts its parts by camera zoom. Public setters push health, charge, bomb, special, tag, pickup
 * and commotion state into images, text and per-instance meter materials. Awake finds each
 * section's children in turn; Decommission hides the HUD, clears special, pickup and commotion
 * state and drops the tag-settings subscription. Each animated effect is a coroutine paired with a
 * handle and an is-running flag, so the starter can stop an old run before beginning a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    /// <summary>
    /// Has no per-frame method of its own: the HUD moves only when UpdatePosition is called, and
    /// all of its coroutines end whenever this GameObject is deactivated.
    /// </summary>
    public class UI_HUD : MonoBehaviour
    {
        // Components
        [System.NonSerialized]
        public Camera cam;



        // GameObjects & Components
        Transform HUDTransform;




        // Size
        const float hudZoomOutOffset = 2f;
        /// <summary>
        /// Local Y of the HUD child at zoomRatio 0 and at zoomRatio 1; UpdatePosition lerps between
        /// them, giving 3.5 at zoomRatio 0.5.
        /// </summary>
        const float hudZoomInOffset = 5f;
        /// <summary>
        /// Last zoom ratio read from Camera_Movement while cam was set; it keeps its previous value
        /// when cam is null, and it also places the item pickup path.
        /// </summary>
        float zoomRatio;




        // Transform Targets
        [System.NonSerialized]
        public Transform targetTransform;




        // Game Pause
        bool enabledBeforePause;

        // Health & Charge
        //
        Color healthEmptyColor = new Color(217f / 255f, 32f / 255f, 39f / 255f, 1f);
        /// <summary>
        /// Fill colors ChangeHealthRoutine picks once a change finishes: empty below 0.3 of full,
        /// mid between 0.3 and 0.6, full above 0.6; the unfilled part reuses the same RGB at alpha
        /// 0.2.
        /// </summary>
        Color healthMidColor = new Color(217f / 255f, 217f / 255f, 32f / 255f, 1f);
        Color healthFullColor = new Color(32f / 255f, 217f / 255f, 64f / 255f, 1f);

        // Health
        //
        Image imageHealth;
        /// <summary>
        /// A material created per HUD in HealthAwake, so setting one meter's progress or colors
        /// leaves other HUDs using the same shader untouched.
        /// </summary>
        Material matHealth;

        // Changing Health
        //
        int health;
        /// <summary>
        /// StartChangeHealthRoutine stops a run through this handle only while the flag below is
        /// true.
        /// </summary>
        Coroutine changeHealthRoutine;
        bool isInChangeHealthRoutine;





        // Shift & Charge
        //
        Color chargeMeterColor = new Color(14f / 255f, 153f / 255f, 237f / 255f, 1f);
        Color chargeMeterBackground = new Color(126f / 255f, 210f / 255f, 237f / 255f, 0.2f);
        /// <summary>
        /// Fill color while the border flash runs; StartChargeFlashEffect(false) swaps it back to
        /// chargeMeterColor.
        /// </summary>
        Color blastMeterColor = new Color(217f / 255f, 32f / 255f, 39f / 255f, 0.498f);

        Image imageCharge;
        Image imageChargeBorder;
        Material matCharge;


        // Charge Flash Effect
        //
        Coroutine chargeFlashEffectRoutine;
        /// <summary>
        /// Shared by the blast jump and empty-bomb triggers, so either caller can stop a flash that
        /// the other one started.
        /// </summary>
        bool isInChargeFlashEffectRoutine;



        // Bomb Count
        //
        Image imagePanelBombCount;
        Material matPanelBombCount;
        Text tBombCount;

        /// <summary>
        /// Bomb count text color: dark for two bomb ids in SetBombTypeCurrent, light for every
        /// other type.
        /// </summary>
        Color textLightColor = new Color(227f / 255f, 227f / 255f, 227f / 255f, 1f);
        Color textDarkColor = new Color(28f / 255f, 28f / 255f, 28f / 255f, 1f);




        // Equipped Items
        //
        Image imagePanelBombIcon;
        Image imageBombIcon;

        Image imagePanelSpecialIcon;
        Image imageSpecialIcon;

        // Bomb Colors
        Color[] bombColors = {
            new Color(35f / 255f, 0f, 78f / 255f, 1f),       // Standard
            new Color(0f, 204f / 255f, 10f / 255f, 1f),      // Bouncy
            new Color(19f / 255f, 157f / 255f, 226f / 255f, 1f),      // BigBang
            new Color(233f / 255f, 247f / 255f, 1f, 1f),     // Ice
            new Color(208f / 255f, 31f / 255f, 234f / 255f, 1f),     // Lightning
            new Color(206f / 255f, 29f / 255f, 0f, 1f),       // NapalmGoo
            new Color(35f / 255f, 232f / 255f, 156f / 255f, 1f),     // Nuke
            new Color(152f / 255f, 183f / 255f, 21f / 255f, 1f),     // PortalIn
            new Color(170f / 255f, 4f / 255f, 79f / 255f, 1f),      // Poison
            new Color(239f / 255f, 114f / 255f, 22f / 255f, 1f),     // Pyro
            new Color(1f, 0f, 237f / 255f, 1f),         // Rainbow
            new Color(1f, 194 / 255f, 0f, 1f),          // Remote
            new Color(35f / 255f, 0f, 78f / 255f, 1f),      // Invisible/Stealth
            new Color(35f / 255f, 0f, 78f / 255f, 1f)      // Chain Gang
        };

        // Special Panel Colors
        //
        Color specialPanelEnabledColor = new Color(237f / 255f, 25 / 255f, 83f / 255f, 1f);
        /// <summary>
        /// Same RGB as the enabled color but alpha 0.2, so the special panel dims rather than
        /// disappears when nothing is equipped.
        /// </summary>
        Color specialPanelDisabledColor = new Color(237f / 255f, 25f / 255f, 83f / 255f, 0.2f);



        // ItemPickup
        //
        Image itemPickupIconImage;

        /// <summary>
        /// Local Y start and end of the pickup icon's rise: the close pair applies at zoomRatio 1
        /// and the far pair at zoomRatio 0, blended in ItemPickupAnimationRoutine.
        /// </summary>
        const float itemPickupCloseStart = 130f;
        const float itemPickupCloseEnd = 170f;
        const float itemPickupFarStart = 35f;
        const float itemPickupFarEnd = 85f;

        /// <summary>
        /// Pending pickup ids. ItemPickup adds to it and each animation run removes one, so pickups
        /// arriving mid-animation play one after another in arrival order.
        /// </summary>
        Queue<int> itemPickupQueue = new Queue<int>();

        Coroutine itemPickupAnimationCroutine;
        /// <summary>
        /// Stays true across the whole chain of queued animations, not just one run, so ItemPickup
        /// starts a routine only when no chain is active.
        /// </summary>
        bool isInItemPickupAnimationRoutine;






        // Tag
        //
        GameObject tagAnchor;

        GameObject panelTag;
        Image panelTagImage;
        Text tTag;

        /// <summary>
        /// Seconds the tag stays up in ShowTagRoutine before a SkirmishOnly setting hides it again.
        /// </summary>
        const float tagVisibleTime = 4f;
        /// <summary>
        /// Tag anchor local Y at zoomRatio 0 and 1; at zoomRatio 0.5 UpdatePosition places it at
        /// -97.5.
        /// </summary>
        const float tagZoomedOutOffset = -85f;
        const float tagZoomedInOffset = -110f;

        Coroutine showTagRoutine;
        bool isInShowTagRoutine;






        // Commotion
        //
        GameObject commotionAnchor;

        Image commotionIcon;
        Transform commotionPointerTransform;

        const float commotionXOffset = 72f;
        /// <summary>
        /// X of the commotion anchor. CommotionRoutine sets it to plus or minus commotionXOffset by
        /// direction, and UpdatePosition applies it.
        /// </summary>
        float commotionXOffsetCurrent = 72f;
        /// <summary>
        /// Commotion anchor local Y at zoomRatio 0 and 1; at 0.5 it is -8.
        /// </summary>
        float commotionYOffsetZoomOut = -6f;
        float commotionYOffsetZoomIn = -10f;

        Coroutine commotionRoutine;
        bool isInCommotionRoutine;





        /// <summary>
        /// Runs each section's setup in turn. UpdatePosition and the public setters rely on the
        /// child references found here, so they can be used only after Awake.
        /// </summary>
        public void Awake()
        {
            EventsAwake();

            HUDAwake();

            HealthAwake();
            ChargeAwake();

            BombCountAwake();
            BombTypeAwake();
            SpecialAwake();

            TagAwake();

            ItemPickupAwake();

            CommotionAwake();
        }




        /// <summary>
        /// Returns the HUD to a hidden, idle state. It disables the object, forgets the pause
        /// state, dims the special slot, empties the pickup queue, stops commotion and unsubscribes
        /// from tag setting changes.
        /// </summary>
        public void Decommission()
        {
            HUDDecommission();
            SpecialDecommission();
            ItemPickupDecommission();
            TagDecommission();
            CommotionDecommission();
        }






        /// <summary>
        /// Awake() calls this method.
        /// Subscribe all relevant event methods to the event delegates.
        /// </summary>
        void EventsAwake()
        {
            EventManager.GamePauseEvent += OnGamePaused;
        }


        /// <summary>
        /// Attached via EventManager.GamePauseEvent delegate.
        /// Called when the game pauses.
        /// </summary>
        void OnGamePaused(bool _paused)
        {
            HUDOnGamePaused(_paused);
        }





        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void HUDAwake()
        {
            // This child holds the meters and item panels; UpdatePosition offsets it vertically by
            // zoom.
            HUDTransform = transform.Find("HUD");
        }


        /// <summary>
        /// OnGamePaused() calls this method.
        /// Called when the game pauses.
        /// </summary>
        void HUDOnGamePaused(bool _paused)
        {
            // Pausing hides the HUD only if it was showing, and remembers that. Unpausing restores
            // only a remembered HUD, so one hidden before the pause, for example by
            // OnGamePlayerDeath, stays hidden.
            if (_paused)
            {
                if (gameObject.activeSelf)
                {
                    enabledBeforePause = true;
                    EnableHUD(false);
                }
            }
            else
            {
                if (enabledBeforePause)
                {
                    enabledBeforePause = false;
                    EnableHUD(true);
                }
            }
        }


        /// <summary>
        /// Enable or disable all Player HUD elements.
        /// </summary>
        /// <param name="_enable">Enable or disable.</param>
        public void EnableHUD(bool _enable)
        {
            gameObject.SetActive(_enable);

            // Deactivating stops every coroutine on this object, so these flags are cleared here
            // because the routines never reach their own reset lines.
            if (!_enable)
            {
                isInChargeFlashEffectRoutine = false;
                isInItemPickupAnimationRoutine = false;
                isInShowTagRoutine = false;
                isInCommotionRoutine = false;
            }
        }



        /// <summary>
        /// Pins the HUD root to the screen point 1.2 world units above targetTransform, then lerps
        /// the HUD, tag and commotion children between their zoomed-out and zoomed-in offsets.
        /// targetTransform must be set whenever cam is set; with no cam, only the offsets are
        /// reapplied from the last zoomRatio.
        /// </summary>
        public void UpdatePosition()
        {
            if (cam != null)
            {
                transform.position = cam.WorldToScreenPoint(targetTransform.position + new Vector3(0, 1.2f, 0));
                zoomRatio = Camera_Movement.instance.zoomRatioActual;
            }

            // Mathf.Lerp clamps zoomRatio to 0..1, so no offset goes past its zoomed-in or
            // zoomed-out end.
            Vector3 newPos = new Vector3(0, Mathf.Lerp(hudZoomOutOffset, hudZoomInOffset, zoomRatio), 0);
            HUDTransform.transform.localPosition = newPos;

            Vector3 newPosTag = new Vector3(0f, Mathf.Lerp(tagZoomedOutOffset, tagZoomedInOffset, zoomRatio), 0f);
            tagAnchor.transform.localPosition = newPosTag;

            float newY = Mathf.Lerp(commotionYOffsetZoomOut, commotionYOffsetZoomIn, zoomRatio);
            // X comes from the last commotion's direction, so after a left commotion the anchor
            // stays at -72 until the next one runs.
            commotionAnchor.transform.localPosition = new Vector3(commotionXOffsetCurrent, newY, 0f);
        }





        /// <summary>
        /// Decommission() calls this method.
        /// </summary>
        void HUDDecommission()
        {
            EnableHUD(false);
            // Clearing this after hiding keeps a later unpause from showing a decommissioned HUD.
            enabledBeforePause = false;
        }





        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void HealthAwake()
        {
            // Finds the health image and gives it its own meter material, starting with the
            // full-health fill color.
            imageHealth = transform.Find("HUD/Panel_Health").GetComponent<Image>();
            matHealth = new Material(Shader.Find("UI/Shader_HUDMeter"));
            imageHealth.material = matHealth;

            matHealth.SetColor(HashManager.hash_FillColor, healthFullColor);
        }



        /// <summary>
        /// Set the player's health HUD.
        /// </summary>
        /// <param name="_health">Fill %.</param>
        public void SetHealth(int _health)
        {
            // _health is a 0..100 percent; ChangeHealthRoutine scales it by 0.01 to the meter's
            // 0..1 progress.
            StartChangeHealthRoutine(true, _health);
        }





        /// <summary>
        /// Start or end ChangeHealthRoutine.
        /// </summary>
        /// <param name="_start">Start or stop this coroutine.</param>
        void StartChangeHealthRoutine(bool _start, int _health)
        {
            // Stopping the running animation first makes the new one slide from whatever partial
            // progress the material shows, not from the old target.
            if (isInChangeHealthRoutine)
            {
                StopCoroutine(changeHealthRoutine);
                isInChangeHealthRoutine = false;
            }

            // StartCoroutine cannot run on an inactive object, so while the HUD is hidden the
            // change is dropped and the meter keeps its last value.
            if (_start && gameObject.activeInHierarchy)
            {
                changeHealthRoutine = StartCoroutine(ChangeHealthRoutine(_health));
            }
        }


        /// <summary>
        /// Animates health change effect.
        /// </summary>
        IEnumerator ChangeHealthRoutine(int _health)
        {
            isInChangeHealthRoutine = true;

            // The start value is read from the material, which is matHealth, so an interrupted
            // animation resumes from the value on screen.
            float _oldHealth = imageHealth.material.GetFloat(HashManager.hash_Progress);
            // Example: 40 becomes 0.4.
            float _newHealth = _health * 0.01f;

            // The fill stays white for the whole 0.15 s slide and gets its band color only at the
            // end.
            matHealth.SetColor(HashManager.hash_FillColor, Color.white);

            float _time = 0;
            float _normalizedTime = 0;

            // Normalized time runs 0..1 over 0.15 s; for example, going from 0.8 to 0.4, at 0.075
            // s the meter shows 0.6.
            while (_time < 0.15f)
            {
                _normalizedTime = _time / 0.15f;

                imageHealth.material.SetFloat(HashManager.hash_Progress, Mathf.Lerp(_oldHealth, _newHealth, _normalizedTime));

                _time += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact target, since the loop exits before the normalized time reaches
            // 1.
            imageHealth.material.SetFloat(HashManager.hash_Progress, _newHealth);


            // Color the meter depending on how much health the player has
            //
            Color _newColor = healthEmptyColor;

            // Example: 0.2 lands in the empty band, 0.4 in the mid band, 0.75 in the full band.
            if (_newHealth < 0.3)
            {
                _newColor = healthEmptyColor;
            }
            if (_newHealth > 0.3f && _newHealth < 0.6)
            {
                _newColor = healthMidColor;
            }
            if (_newHealth > 0.6)
            {
                _newColor = healthFullColor;
            }

            matHealth.SetColor(HashManager.hash_FillColor, _newColor);
            // The unfilled part uses the same band color at alpha 0.2.
            matHealth.SetColor(HashManager.hash_EmptyColor, new Color(_newColor.r, _newColor.g, _newColor.b, 0.2f));

            isInChangeHealthRoutine = false;
            yield break;
        }






        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void ChargeAwake()
        {
            // The charge meter gets its own material with fixed fill and background colors; the
            // border image is what the flash effect toggles.
            imageCharge = transform.Find("HUD/Panel_Charge").GetComponent<Image>();
            imageChargeBorder = transform.Find("HUD/Panel_ChargeBorder").GetComponent<Image>();
            matCharge = new Material(Shader.Find("UI/Shader_HUDMeter"));
            imageCharge.material = matCharge;

            matCharge.SetColor(HashManager.hash_FillColor, chargeMeterColor);
            matCharge.SetColor(HashManager.hash_EmptyColor, chargeMeterBackground);
        }



        /// <summary>
        /// Sets the player's charge meter.
        /// </summary>
        /// <param name="_charge">Fill %.</param>
        public void SetCharge(float _charge)
        {
            // SetBlastJumpCooldown writes this same progress value, so whichever of the two is
            // called last sets the fill.
            imageCharge.material.SetFloat(HashManager.hash_Progress, _charge);
        }









        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void BombCountAwake()
        {
            imagePanelBombCount = transform.Find("HUD/Panel_Items/Panel_BombCount").GetComponent<Image>();
            tBombCount = transform.Find("HUD/Panel_Items/Panel_BombCount/Text_BombCount").GetComponent<Text>();
            // The bomb count panel gets its own material: its progress draws the cooldown ring and
            // its color follows the bomb type.
            matPanelBombCount = new Material(Shader.Find("UI/Shader_HUDBombCount"));
            imagePanelBombCount.material = matPanelBombCount;
        }



        /// <summary>
        /// Sets the bomb count display. Will run a flash animation if fewer than 1 bombs left.
        /// </summary>
        /// <param name="_bombCount">Current player bomb count.</param>
        public void SetBombCount(int _bombCount)
        {
            tBombCount.text = _bombCount.ToString();

            // A count of zero or less starts the charge-meter flash unless it is already running.
            // A positive count stops any flash, including one started by SetBlastJumpCooldown.
            if (_bombCount < 1 && !isInChargeFlashEffectRoutine)
            {
                StartChargeFlashEffect(true);
            }
            else if (_bombCount > 0)
            {
                StartChargeFlashEffect(false);
            }
        }



        /// <summary>
        /// Sets the bomb count circle fill based on the current bomb cooldown.
        /// </summary>
        /// <param name="_hudBombCooldown">Current bomb cooldown progress.</param>
        public void SetHUDBombCooldown(float _hudBombCooldown)
        {
            // The cooldown value goes straight into the panel material's progress.
            imagePanelBombCount.material.SetFloat(HashManager.hash_Progress, _hudBombCooldown);
        }







        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void BombTypeAwake()
        {
            imagePanelBombIcon = transform.Find("HUD/Panel_Items/Panel_BombIcon").GetComponent<Image>();
            imageBombIcon = transform.Find("HUD/Panel_Items/Panel_BombIcon/Image_BombIcon").GetComponent<Image>();
        }




        /// <summary>
        /// Sets the bomb type displayed in the HUD.
        /// </summary>
        /// <param name="_bombType">Bomb type.</param>
        public void SetBombTypeCurrent(int _bombType)
        {
            // _bombType indexes both bombIcons and the 14-entry bombColors, so it must be valid
            // for both arrays or an IndexOutOfRangeException is thrown.
            imageBombIcon.sprite = UI_HUDManager.instance.bombIcons[_bombType];
            imagePanelBombCount.material.SetColor(HashManager.hash_Color, bombColors[_bombType]);
            imagePanelBombIcon.color = bombColors[_bombType];

            // These two bomb types get dark count text; every other type gets light text.
            if (_bombType == (int)BombId.Bomb04_StickySuper || _bombType == (int)BombId.Bomb11_Shrinker)
            {
                tBombCount.color = textDarkColor;
            }
            else
            {
                tBombCount.color = textLightColor;
            }
        }







        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void SpecialAwake()
		{
			imagePanelSpecialIcon = transform.Find("HUD/Panel_Items/Panel_SpecialIcon").GetComponent<Image>();
			imageSpecialIcon = transform.Find("HUD/Panel_Items/Panel_SpecialIcon/Image_SpecialIcon").GetComponent<Image>();
		}



		/// <summary>
		/// Set the player's currently equipped special.
		/// </summary>
		/// <param name="_special">Type of special.</param>
		public void SetSpecial(int _special)
		{
			// None hides the icon and dims the panel; any other value must be a valid index into
			// specialIcons.
			if (_special == (int)SpecialAbility.None)
			{
				imageSpecialIcon.enabled = false;
				imagePanelSpecialIcon.color = specialPanelDisabledColor;
			}
			else
			{
				imageSpecialIcon.enabled = true;
				imageSpecialIcon.sprite = UI_HUDManager.instance.specialIcons[_special];
				imagePanelSpecialIcon.color = specialPanelEnabledColor;
			}
		}


        /// <summary>
        /// Decommission() calls this method.
        /// Disables all UI elements.
        /// </summary>
        void SpecialDecommission()
        {
            // Leaves the slot in the same state SetSpecial produces for None.
            imageSpecialIcon.enabled = false;
            imagePanelSpecialIcon.color = specialPanelDisabledColor;
        }






        /// <summary>
        /// Awake calls this.
        /// </summary>
        void ItemPickupAwake()
        {
            itemPickupIconImage = transform.Find("ItemPickup/Image_Icon").GetComponent<Image>();
        }


        /// <summary>
        /// Run the ItemPickup UI animation for a specific icon.
        /// </summary>
        /// <param name="_itemId">ItemPickup Id.</param>
        public void ItemPickup(int _itemId)
        {
            // Enqueue first, then start a routine only if none is active; an active chain dequeues
            // this id when its current animation ends.
            itemPickupQueue.Enqueue(_itemId);

            if (!isInItemPickupAnimationRoutine)
            {
                itemPickupAnimationCroutine = StartCoroutine(ItemPickupAnimationRoutine());
            }
        }


        /// <summary>
        /// Runs the ItemPickup animation.
        /// </summary>
        IEnumerator ItemPickupAnimationRoutine()
        {
            isInItemPickupAnimationRoutine = true;

            // The queue has an item here: ItemPickup enqueues before starting, and the chain
            // restarts only while Count is above zero.
            int _item = itemPickupQueue.Dequeue();

            itemPickupIconImage.sprite = UI_HUDManager.instance.itemPickupIcons[_item];
            itemPickupIconImage.enabled = true;

            float _time = 0;
            float _scale = 0;
            float _alpha = 0;
            float _newY = 0;

            // Reversed zoom weighting: 1 - zoomRatio picks the far pair when zoomed out. At
            // zoomRatio 0.5 the icon rises from 82.5 to 127.5. Zoom is read once per pickup.
            float _startPos = Mathf.Lerp(itemPickupCloseStart, itemPickupFarStart, 1f - zoomRatio);
            float _endPos = Mathf.Lerp(itemPickupCloseEnd, itemPickupFarEnd, 1f - zoomRatio);

            // Curves are evaluated at elapsed seconds, so with itemPickupAnimationTime at 1 they
            // are sampled over 0..1.
            while (_time < UI_HUDManager.instance.itemPickupAnimationTime)
            {
                _newY = Mathf.Lerp(_startPos, _endPos, UI_HUDManager.instance.itemPickupPositionCurve.Evaluate(_time));
                _scale = UI_HUDManager.instance.itemPickupScaleCurve.Evaluate(_time);
                _alpha = UI_HUDManager.instance.itemPickupAlphaCurve.Evaluate(_time);
                itemPickupIconImage.transform.localPosition = new Vector3(0, _newY, 0);
                itemPickupIconImage.transform.localScale = new Vector3(_scale, _scale, 1f);
                itemPickupIconImage.color = new Color(1f, 1f, 1f, _alpha);

                _time += Time.deltaTime;
                yield return null;
            }

            itemPickupIconImage.enabled = false;

            // Starting a fresh coroutine for the next id updates the stored handle, so
            // ItemPickupDecommission stops the run in progress; the flag stays true between runs.
            if (itemPickupQueue.Count > 0)
            {
                itemPickupAnimationCroutine = StartCoroutine(ItemPickupAnimationRoutine());
            }
            else
            {
                isInItemPickupAnimationRoutine = false;
            }
        }


        /// <summary>
        /// Decommission calls this.
        /// </summary>
        void ItemPickupDecommission()
        {
            if (isInItemPickupAnimationRoutine)
            {
                StopCoroutine(itemPickupAnimationCroutine);
                isInItemPickupAnimationRoutine = false;
            }

            // Replacing the queue drops ids still waiting, so they do not play when the HUD
            // returns.
            itemPickupQueue = new Queue<int>();
            itemPickupIconImage.enabled = false;
        }





        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void TagAwake()
        {
            // The tag root is moved by zoom in UpdatePosition; the panel under it is what the
            // visibility logic shows and hides.
            tagAnchor = transform.Find("Tag").gameObject;
            panelTag = transform.Find("Tag/Panel_Tag").gameObject;
            panelTagImage = panelTag.GetComponent<Image>();
            tTag = transform.Find("Tag/Panel_Tag/Text_Tag").GetComponent<Text>();

            // TagDecommission removes this subscription.
            EventManager.TagVisibilitySettingChangedEvent += OnTagVisibilitySettingsChangedEvent;
        }



        /// <summary>
        /// This runs when a new player joins and is spawned.
        /// </summary>
        /// <param name="_tag">Player's name as a string value.</param>
        /// <param name="_color">Player's color.</param>
        public void SetTag(string _tag, Color _color)
        {
            tTag.text = _tag;
            // The panel takes the player's RGB with alpha fixed at 0.75, then the timed show
            // routine restarts.
            panelTagImage.color = new Color(_color.r, _color.g, _color.b, 0.75f);

            StartShowTagRoutine(true);
        }


        /// <summary>
        /// A settings change cancels any timed show and applies the new setting at once: the tag
        /// stays up only for AlwaysVisible in the current mode, and any other value hides it.
        /// </summary>
        void OnTagVisibilitySettingsChangedEvent()
		{
            Debug.LogWarning("OnTagVisibilitySettingsChangedEvent");
            StartShowTagRoutine(false);

            // The mode is detected from the lobby again on each call rather than cached.
            bool _teams = DetectTeams();

            if ( (_teams && SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.AlwaysVisible) || (!_teams && SettingsManager.tagVisibilityFFASetting == VisibilitySetting.AlwaysVisible))
            {
                panelTag.SetActive(true);
            }
            else
            {
                panelTag.SetActive(false);
            }
        }







        /// <summary>
        /// Start or end the ShowTagRoutine.
        /// </summary>
        /// <param name="_start">Start or end the coroutine.</param>
        void StartShowTagRoutine(bool _start)
        {
            if (isInShowTagRoutine)
            {
                StopCoroutine(showTagRoutine);
                isInShowTagRoutine = false;
            }

            if (_start)
            {
                showTagRoutine = StartCoroutine(ShowTagRoutine());
            }
        }



        /// <summary>
        /// Shows the player's tag when a player has joined according to the setting.
        /// </summary>
        IEnumerator ShowTagRoutine()
        {
            isInShowTagRoutine = true;

            bool _teams = DetectTeams();

            // The panel is shown for AlwaysVisible or SkirmishOnly in the current mode; any other
            // setting leaves it as it was.
            if (_teams)
			{
                if (SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.AlwaysVisible || SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.SkirmishOnly)
				{
                    panelTag.SetActive(true);
                }
            }

            if (!_teams)
			{
                if (SettingsManager.tagVisibilityFFASetting == VisibilitySetting.AlwaysVisible || SettingsManager.tagVisibilityFFASetting == VisibilitySetting.SkirmishOnly)
				{
                    panelTag.SetActive(true);
                }
            }

            // After the wait the settings are read again, so only a setting that is SkirmishOnly
            // at that moment hides the tag, while AlwaysVisible leaves it up.
            yield return new WaitForSeconds(tagVisibleTime);


            // Hide again if the setting is show when a player joins
            //
            if ( (_teams && SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.SkirmishOnly) || 
                (!_teams && SettingsManager.tagVisibilityFFASetting == VisibilitySetting.SkirmishOnly) )
            {
                panelTag.SetActive(false);
            }

            isInShowTagRoutine = false;
            yield break;
        }

        /// <summary>
        /// Counts filled lobby slots per team id and reports team play when any team has two or
        /// more players. Example: team ids 0, 0, 3 give counts 2, 0, 0, 1 and true; ids 0, 1, 2
        /// give all ones and false. Team ids must be 0..5 to fit the six counters.
        /// </summary>
        bool DetectTeams()
		{
            bool _teams = false;
            int[] _teamCounts = new int[6];

            for (int p = 0; p < GameManager.maxPlayers; p++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[p].slotFilled)
                {
                    var _lobbyPlayer = LobbyPlayerRegistry.instance.state.lobbyPlayers[p].entity.GetComponent<LobbyPlayer>();
                    int _teamIndex = _lobbyPlayer.state.teamId;
                    _teamCounts[_teamIndex]++;
                }
            }

            for (int _teamIndex = 0; _teamIndex < _teamCounts.Length; _teamIndex++)
            {
                if (_teamCounts[_teamIndex] > 1)
                {
                    _teams = true;
                    break;
                }
            }

            return _teams;
        }




        /// <summary>
        /// Decommission calls this method.
        /// </summary>
		void TagDecommission()
		{
            // Undoes the subscription made in TagAwake.
            EventManager.TagVisibilitySettingChangedEvent -= OnTagVisibilitySettingsChangedEvent;
        }





        /// <summary>
        /// Awake() calls this method.
        /// </summary>
        void CommotionAwake()
        {
            // CommotionRoutine toggles the whole anchor; the pointer is rotated to face the chosen
            // side.
            commotionAnchor = transform.Find("Commotion").gameObject;
            commotionIcon = transform.Find("Commotion/Image_Commotion").GetComponent<Image>();
            commotionPointerTransform = transform.Find("Commotion/Image_Pointer");
        }


        /// <summary>
        /// Show the commotion icon.
        /// </summary>
        /// <param name="_direction">true = right; false = left</param>
        public void ShowCommotion(int _commotionId, bool _direction)
        {
            // A request that arrives while a commotion is on screen is dropped, not queued, unlike
            // item pickups.
            if (!isInCommotionRoutine)
            {
                StartCommotionRoutine(true, _commotionId, _direction);
            }
        }


        /// <summary>
        /// Run the commotion routine or end it.
        /// </summary>
        /// <param name="_start">Run or end the commotion routine.</param>
        /// <param name="_commotionId">Commotion id to display.</param>
        /// <param name="_direction">Commotion left or right.</param>
        void StartCommotionRoutine(bool _start, int _commotionId = 0, bool _direction = false)
        {
            // Starting does not stop a previous run; ShowCommotion's flag check is what prevents
            // overlap.
            if (_start)
            {
                commotionRoutine = StartCoroutine(CommotionRoutine(_commotionId, _direction));
            }
            else
            {
                if (isInCommotionRoutine)
                {
                    StopCoroutine(commotionRoutine);
                    isInCommotionRoutine = false;
                }
            }
        }


        /// <param name="_direction">true = right; false = left</param>
        IEnumerator CommotionRoutine(int _commotionId, bool _direction)
        {
            isInCommotionRoutine = true;

            AudioManager.instance.PlaySFX("sfx/UI_Emote", gameObject);

            // false puts the bubble at -72 and turns the pointer 180 degrees about Y to mirror it;
            // true uses +72 with no flip.
            commotionXOffsetCurrent = _direction == false ? -commotionXOffset : commotionXOffset;

            commotionPointerTransform.rotation = Quaternion.Euler(0, _direction == false ? 180f : 0f, 17.1f);

            // _commotionId must be a valid index into commotionSprites.
            commotionIcon.sprite = UI_HUDManager.instance.commotionSprites[_commotionId];

            commotionAnchor.SetActive(true);

            // Shown for a fixed 2 s, during which UpdatePosition keeps applying the new X offset.
            yield return new WaitForSeconds(2f);

            commotionAnchor.SetActive(false);

            isInCommotionRoutine = false;
            yield break;
        }


        /// <summary>
        /// On Decommission, disable things.
        /// </summary>
        void CommotionDecommission()
        {
            // Stopping the routine alone would leave the anchor visible, so it is also hidden
            // explicitly.
            StartCommotionRoutine(false);
            commotionAnchor.SetActive(false);
        }



        /// <summary>
        /// Sets the blast jump fill and meter colors,
        /// triggers charged/recharging effects.
        /// </summary>
        /// <param name="_blastJumpCooldown">Blast Jump Cooldown progress.</param>
        public void SetBlastJumpCooldown(float _blastJumpCooldown)
        {
            imageCharge.material.SetFloat(HashManager.hash_Progress, _blastJumpCooldown);

            // Above 0.05 the flash starts unless already running; below 0.05 it stops and the
            // normal fill returns; exactly 0.05 changes neither.
            if (_blastJumpCooldown > 0.05 && !isInChargeFlashEffectRoutine)
            {
                StartChargeFlashEffect(true);
            }

            if (_blastJumpCooldown < 0.05)
            {
                StartChargeFlashEffect(false);
            }
        }



        /// <summary>
        /// Starts or ends the ChargeFlashEffectRoutine
        /// </summary>
        void StartChargeFlashEffect(bool _start)
        {
            // The current flash is always stopped first, so a start request restarts the blinking
            // from the beginning.
            if (isInChargeFlashEffectRoutine)
            {
                StopCoroutine(chargeFlashEffectRoutine);
                isInChargeFlashEffectRoutine = false;
            }

            if (_start)
            {
                // The fill color switches even when the object is inactive; only the blinking
                // needs the object active.
                imageCharge.material.SetColor(HashManager.hash_FillColor, blastMeterColor);

                if (gameObject.activeInHierarchy)
                {
                    chargeFlashEffectRoutine = StartCoroutine(ChargeFlashEffectRoutine());
                }
            }
            else
            {
                imageCharge.material.SetColor(HashManager.hash_FillColor, chargeMeterColor);
                // The border is hidden so that a flash stopped mid-blink does not leave it
                // showing.
                imageChargeBorder.enabled = false;
            }
        }



        /// <summary>
        /// Start the charge flash effect.
        /// </summary>
        IEnumerator ChargeFlashEffectRoutine()
        {
            // Loops until stopped or deactivated: border on for 0.1 s, then off for 0.1 s plus one
            // extra frame, about 0.2 s per cycle.
            isInChargeFlashEffectRoutine = true;

            while (true)
            {
                imageChargeBorder.enabled = true;

                yield return new WaitForSeconds(0.1f);

                imageChargeBorder.enabled = false;

                yield return new WaitForSeconds(0.1f);

                yield return null;
            }
        }
    }
}
