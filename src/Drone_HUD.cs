/*
 * Builds a floating HUD over a networked drone and keeps it in sync with the drone's replicated
 * state. Awake finds the canvas children and creates per-instance meter materials. Attached
 * registers state callbacks that redraw health, charge, bomb count, cooldown, bomb type and
 * special icons when their property changes. LateUpdate pins the anchor to the drone's screen
 * position and slides the HUD and tag with the camera zoom ratio. Coroutines, each guarded by a
 * flag, animate health changes, hide the player tag after a delay, play queued item-pickup icons
 * one at a time and show emote bubbles.
 */
using UnityEngine;
using UnityEngine.UI;
using Bolt;
using System.Collections;
using System.Collections.Generic;

namespace balmy
{
	public class Drone_HUD : EntityEventListener<IDroneState>
	{
		GamePlayerToken token;
		Drone drone;
		Canvas canvasHUD;
		GameObject anchor;
		GameObject hud;
		Camera cam;
		/// <summary>
		/// Copied from the camera each LateUpdate, from 0 at full zoom-out to 1 at full zoom-in,
		/// and then read by the tag offset and by the pickup animation.
		/// </summary>
		float cameraZoomRatio;
		const float hudZoomoutOffset = 2f;
		const float hudZoomInOffset = 5f;

		/// <summary>
		/// Shader property IDs, filled in by GenerateHashes, so that material calls skip the string
		/// lookup.
		/// </summary>
		int hash_Progress;

		[Header("Health")]
		[SerializeField] Color healthEmptyColor;
		[SerializeField] Color healthMidColor;
		[SerializeField] Color healthFullColor;

		Image imageHealth;
		Material matHealth;
		/// <summary>
		/// Last health value drawn, from 0 to 1, used as the start of the next animated change. It
		/// starts at 0, so the first change animates up from an empty bar.
		/// </summary>
		float oldHealth;
		int hash_EmptyColor;
		int hash_FillColor;
		Coroutine changeHealthRoutine;
		bool isInChangeHealthRoutine;

		[Header("Charge")]
		[SerializeField] Color chargeMeterColor;
		[SerializeField] Color chargeMeterBackground;
		[SerializeField] Color blastMeterColor;

		Image imageCharge;
		Image imageChargeBorder;
		Material matCharge;
		Coroutine blastJumpCooldownRoutine;
		bool isInBlastJumpCooldownRoutine;

		[Header("BombCount")]
		[SerializeField] Color textLightColor;
		[SerializeField] Color textDarkColor;

		Image imagePanelBombCount;
		Material matPanelBombCount;
		int hash_Color;
		Text tBombCount;

		[Header("BombIcon")]
		[SerializeField] Sprite[] bombIcons = new Sprite[0];
		[SerializeField] Color[] bombColors = new Color[0];

		Image imagePanelBombIcon;
		Image imageBombIcon;

		[Header("SpecialIcon")]
		[SerializeField] Sprite[] specialIcons = new Sprite[0];
		[SerializeField] Color specialPanelEnabledColor;
		[SerializeField] Color specialPanelDisabledColor;

		Image imagePanelSpecialIcon;
		Image imageSpecialIcon;

		GameObject tagAnchor;
		GameObject panelTag;
		Image panelTagImage;
		Text tTag;

		const float tagVisibleTime = 4f;
		const float tagZoomedOutOffset = -85f;
		const float tagZoomedInOffset = -110f;
		Coroutine showTagRoutine;
		bool isInShowTagRoutine;

		[Header("ItemPickup")]
		[SerializeField] Sprite[] itemPickupIcons = new Sprite[0];
		[SerializeField] AnimationCurve itemPickupScaleCurve;
		[SerializeField] AnimationCurve itemPickupAlphaCurve;
		[SerializeField] AnimationCurve itemPickupPositionCurve;
		Image itemPickupIconImage;
		const float itemPickupAnimationTime = 1f;
		const float itemPickupCloseStart = 130f;
		const float itemPickupCloseEnd = 170f;
		const float itemPickupFarStart = 35f;
		const float itemPickupFarEnd = 85f;

		/// <summary>
		/// Item ids wait here while an earlier pickup animation is still running.
		/// </summary>
		Queue<int> itemPickupQueue = new Queue<int>();
		bool isInItemPickupAnimationRoutine;

		GameObject commotionAnchor;
		Image commotionIcon;
		[SerializeField] Sprite[] commotionSprites = new Sprite[0];
		Transform commotionPointerTransform;
		float commotionXOffsetCurrent = 72f;
		const float commotionXOffset = 72f;
		float commotionYOffsetZoomOut = -6f;
		float commotionYOffsetZoomIn = -10f;

		private bool isInCommotionRoutine = false;

		void Awake()
		{
			drone = GetComponent<Drone>();
			// Must run before HealthAwake and ChargeAwake, because they set material colors
			// through the hash IDs.
			GenerateHashes();
			HUDAwake();
			HealthAwake();
			ChargeAwake();
			BombCountAwake();
			BombTypeAwake();
			SpecialAwake();
			ItemPickupAwake();
			CommotionAwake();
			TagAwake();
		}

		void Start()
		{
			TagStart();
			BombTypeStart();
		}

		public override void Attached()
		{
			token = (GamePlayerToken)entity.attachToken;

			HealthAttached();
			ChargeAttached();
			BombCountAttached();
			BombCooldownAttached();
			BombTypeAttached();
			SpecialAttached();
			TagAttached();
		}

		void LateUpdate()
		{
			HudLateUpdate();
			TagLateUpdate();
		}

		void OnDestroy()
		{
			// Pairs with the subscription in TagStart. Without it, the static event would keep
			// calling into a destroyed HUD.
			EventManager.TagVisibilitySettingChangedEvent -= OnTagVisibilitySettingsChangedEvent;
		}

		void HUDAwake()
		{
			canvasHUD = transform.Find("RenderTransform/Canvas_HUD").GetComponent<Canvas>();
			anchor = transform.Find("RenderTransform/Canvas_HUD/Anchor").gameObject;
			hud = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD").gameObject;
			// Whichever camera the object tagged EnvironmentCamera holds is the one used to
			// project the drone into screen space.
			cam = GameObject.FindGameObjectWithTag("EnvironmentCamera").GetComponentInChildren<Camera>();
		}

		void HudLateUpdate()
		{
			// Update HUD Zoom Offset
			cameraZoomRatio = Camera_Movement.instance.zoomRatioActual;

			// Update HUD Position
			anchor.transform.position = cam.WorldToScreenPoint(transform.position + new Vector3(0f, 1.2f, 0f));

			// Update HUD ZoomRatio
			Vector3 _newYScale = new Vector3(0f, Mathf.Lerp(hudZoomoutOffset, hudZoomInOffset, cameraZoomRatio), 0f);
			hud.transform.localPosition = _newYScale;
		}

		void HealthAwake()
		{
			imageHealth = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Health").GetComponent<Image>();
			// Each drone gets its own material instance, so one drone's progress and colors do not
			// leak into the others.
			matHealth = new Material(Shader.Find("UI/Shader_HUDMeter"));
			imageHealth.material = matHealth;
			matHealth.SetColor(hash_FillColor, healthFullColor);
		}

		void HealthAttached()
		{
			state.AddCallback("health", HealthChanged);
		}

		void HealthChanged()
		{
			StartChangeHealthRoutine(true);
		}

		void StartChangeHealthRoutine(bool _start)
		{
			if (isInChangeHealthRoutine == true)
			{
				StopCoroutine(changeHealthRoutine);
				isInChangeHealthRoutine = false;
			}

			if (_start == true)
			{
				changeHealthRoutine = StartCoroutine(ChangeHealthRoutine());
			}
		}

		IEnumerator ChangeHealthRoutine()
		{
			isInChangeHealthRoutine = true;
			// Health is stored as 0 to 100, and the meter shader takes 0 to 1. For example, 45
			// becomes 0.45.
			float _newHealth = state.health * 0.01f;

			// The fill flashes white while the bar slides over 0.15 seconds, and then it takes the
			// color for its band.
			matHealth.SetColor(hash_FillColor, Color.white);

			float _time = 0f;
			float _normalizedTime = 0f;
			while (_time < 0.15f)
			{
				_normalizedTime = _time / 0.15f;
				imageHealth.material.SetFloat(hash_Progress, Mathf.Lerp(oldHealth, _newHealth, _normalizedTime));
				_time += Time.deltaTime;
				yield return null;
			}
			// Sets the exact final value, because the loop stops on a frame before normalized time
			// reaches 1.
			imageHealth.material.SetFloat(hash_Progress, _newHealth);

			// Figure out what health range we're in
			Color _newColor = healthEmptyColor;
			if (_newHealth < 0.3) { _newColor = healthEmptyColor; }
			if (_newHealth > 0.3f && _newHealth < 0.6) { _newColor = healthMidColor; }
			// Example: a value of 0.45 takes the mid color and 0.8 the full color. The empty color
			// is then the same hue at 0.2 alpha.
			if (_newHealth > 0.6) { _newColor = healthFullColor; }

			matHealth.SetColor(hash_FillColor, _newColor);
			matHealth.SetColor(hash_EmptyColor, new Color(_newColor.r, _newColor.g, _newColor.b, 0.2f));

			if (state.health == 0)
			{
				// The whole HUD canvas is hidden once the drone's health reaches zero.
				canvasHUD.enabled = false;
			}

			oldHealth = _newHealth;
			isInChangeHealthRoutine = false;
		}
		/// <summary>
		/// Linear map from one range to another. For example, Remap(5, 0, 10, 100, 200) gives 150.
		/// startLow must differ from startHigh, or float division gives infinity or NaN.
		/// </summary>
		public float Remap(float value, float startLow, float startHigh, float endLow, float endHigh)
		{
			return (value - startLow) / (startHigh - startLow) * (endHigh - endLow) + endLow;
		}

		void ChargeAwake()
		{
			imageCharge = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Charge").GetComponent<Image>();
			imageChargeBorder = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_ChargeBorder").GetComponent<Image>();
			matCharge = new Material(Shader.Find("UI/Shader_HUDMeter"));
			imageCharge.material = matCharge;
			matCharge.SetColor(hash_FillColor, chargeMeterColor);
			matCharge.SetColor(hash_EmptyColor, chargeMeterBackground);
		}

		void ChargeAttached()
		{
			state.AddCallback("chargeRatio", ChargeChanged);
		}

		void ChargeChanged()
		{
			imageCharge.material.SetFloat(hash_Progress, state.chargeRatio);
		}

		void BombCountAwake()
		{
			imagePanelBombCount = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Items/Panel_BombCount").GetComponent<Image>();
			tBombCount = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Items/Panel_BombCount/Text_BombCount").GetComponent<Text>();
			matPanelBombCount = new Material(Shader.Find("UI/Shader_HUDBombCount"));
			imagePanelBombCount.material = matPanelBombCount;
		}

		void BombCountAttached()
		{
			state.AddCallback("hudBombCount", HUDBombCountChanged);
			// Called once by hand so the current count shows without waiting for the first change.
			HUDBombCountChanged();
			// The bomb-count panel is tinted right away from the current bomb type, using the same
			// table as BombTypeCurrentChanged.
			imagePanelBombCount.material.SetColor(hash_Color, bombColors[state.bombTypeCurrent]);
		}

		void HUDBombCountChanged()
		{
			tBombCount.text = state.hudBombCount.ToString();
		}

		void BombCooldownAttached()
		{
			state.AddCallback("hudBombCooldown", HUDBombCooldownChanged);

			if (entity.isOwner == true)
			{
				// Only the owner may write state. Setting the cooldown to 1 starts the meter full
				// on every peer through the replicated callback.
				state.hudBombCooldown = 1f;
			}
		}

		void HUDBombCooldownChanged()
		{
			imagePanelBombCount.material.SetFloat(hash_Progress, state.hudBombCooldown);
		}

		void BombTypeAwake()
		{
			imagePanelBombIcon = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Items/Panel_BombIcon").GetComponent<Image>();
			imageBombIcon = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Items/Panel_BombIcon/Image_BombIcon").GetComponent<Image>();
		}

		void BombTypeStart()
		{
			BombTypeCurrentChanged();
		}

		void BombTypeAttached()
		{
			state.AddCallback("bombTypeCurrent", BombTypeCurrentChanged);
		}

		void BombTypeCurrentChanged()
		{
			imageBombIcon.sprite = bombIcons[state.bombTypeCurrent];
			imagePanelBombCount.material.SetColor(hash_Color, bombColors[state.bombTypeCurrent]);
			imagePanelBombIcon.color = bombColors[state.bombTypeCurrent];

			// These two bomb types get dark count text and all others get light text, presumably
			// for contrast against their panel color.
			if (state.bombTypeCurrent == (int)BombId.Bomb04_StickySuper || state.bombTypeCurrent == (int)BombId.Bomb12_Nemesis)
			{
				tBombCount.color = textDarkColor;
			}
			else
			{
				tBombCount.color = textLightColor;
			}
		}

		void SpecialAwake()
		{
			imagePanelSpecialIcon = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Items/Panel_SpecialIcon").GetComponent<Image>();
			imageSpecialIcon = transform.Find("RenderTransform/Canvas_HUD/Anchor/HUD/Panel_Items/Panel_SpecialIcon/Image_SpecialIcon").GetComponent<Image>();
		}

		void SpecialAttached()
		{
			state.AddCallback("specialCurrent", SpecialCurrentChanged);
		}

		void SpecialCurrentChanged()
		{
			// A special value of 0 means there is no special, so the icon is hidden and the panel
			// dimmed. Other values index specialIcons.
			if (state.specialCurrent == 0)
			{
				imageSpecialIcon.enabled = false;
				imagePanelSpecialIcon.color = specialPanelDisabledColor;
			}
			else
			{
				imageSpecialIcon.enabled = true;
				imageSpecialIcon.sprite = specialIcons[state.specialCurrent];
				imagePanelSpecialIcon.color = specialPanelEnabledColor;
			}
		}

		void TagAwake()
		{
			tagAnchor = transform.Find("RenderTransform/Canvas_HUD/Anchor/TagAnchor").gameObject;
			panelTag = transform.Find("RenderTransform/Canvas_HUD/Anchor/TagAnchor/Panel_Tag").gameObject;
			panelTagImage = panelTag.GetComponent<Image>();
			tTag = transform.Find("RenderTransform/Canvas_HUD/Anchor/TagAnchor/Panel_Tag/Text_Tag").GetComponent<Text>();
		}

		void TagStart()
		{
			EventManager.TagVisibilitySettingChangedEvent += OnTagVisibilitySettingsChangedEvent;
		}

		void TagAttached()
		{
			Color _teamColor = BomsyData.teamData[token.teamId].teamColor;
			tTag.text = token.playerTag;
			// The tag panel takes the team color at 0.75 alpha. The team comes from the attach
			// token rather than from replicated state.
			panelTagImage.color = new Color(_teamColor.r, _teamColor.g, _teamColor.b, 0.75f);

			StartShowTagRoutine(true);
		}

		void TagLateUpdate()
		{
			// The offset goes from -85 at zoom-out to -110 at zoom-in. For example, a ratio of 0.5
			// gives -97.5.
			Vector3 _newYScale = new Vector3(0f, Mathf.Lerp(tagZoomedOutOffset, tagZoomedInOffset, cameraZoomRatio), 0f);
			tagAnchor.transform.localPosition = _newYScale;
		}

		void OnTagVisibilitySettingsChangedEvent()
		{
			// Stops any timed hide, so that a new setting is not undone when a pending wait ends.
			StartShowTagRoutine(false);

			bool _teams = DetectTeams();

			// Only AlwaysVisible keeps the tag up here. SkirmishOnly hides it, because its timed
			// display only runs when the drone attaches.
			if (_teams == true && SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.AlwaysVisible)
			{
				panelTag.SetActive(true);
			}
			else if (_teams == false && SettingsManager.tagVisibilityFFASetting == VisibilitySetting.AlwaysVisible)
			{
				panelTag.SetActive(true);
			}
			else
			{
				panelTag.SetActive(false);
			}
		}

		void StartShowTagRoutine(bool _start)
		{
			if (isInShowTagRoutine == true)
			{
				StopCoroutine(showTagRoutine);
				isInShowTagRoutine = false;
			}

			if (_start == true)
			{
				showTagRoutine = StartCoroutine(ShowTagRoutine());
			}
		}

		IEnumerator ShowTagRoutine()
		{
			isInShowTagRoutine = true;

			bool _teams = DetectTeams();

			// _teams == true and _teams == false are just to be descriptive and for the end
			if (_teams == true)
			{
				if (SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.AlwaysVisible ||
					SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.SkirmishOnly)
				{
					panelTag.SetActive(true);
				}
			}

			if (_teams == false)
			{
				if (SettingsManager.tagVisibilityFFASetting == VisibilitySetting.AlwaysVisible ||
					SettingsManager.tagVisibilityFFASetting == VisibilitySetting.SkirmishOnly)
				{
					panelTag.SetActive(true);
				}
			}

			// The tag shows for 4 seconds. After that, only SkirmishOnly hides it, and
			// AlwaysVisible leaves it up.
			yield return new WaitForSeconds(tagVisibleTime);

			// If it's always visible then we don't disable here
			if ((_teams == true && SettingsManager.tagVisibilityTeamsSetting == VisibilitySetting.SkirmishOnly) ||
				(_teams == false && SettingsManager.tagVisibilityFFASetting == VisibilitySetting.SkirmishOnly))
			{
				panelTag.SetActive(false);
			}

			isInShowTagRoutine = false;
		}

		bool DetectTeams()
		{
			bool _teams = false;
			// The six buckets are indexed by each lobby player's teamId, which has to stay below
			// 6.
			int[] _teamCounter = new int[6];
			for (int i = 0; i < GameManager.maxPlayers; i++)
			{
				if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled == true)
				{
					int _teamId = LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.teamId;
					_teamCounter[_teamId] = _teamCounter[_teamId] + 1;
				}
			}
			for (int i = 0; i < _teamCounter.Length; i++)
			{
				// It counts as a team game if any team has two or more players. For example, four
				// players on teams 0 to 3 is free-for-all, and two on team 0 is teams.
				if (_teamCounter[i] > 1)
				{
					_teams = true;
					break;
				}
			}
			return _teams;
		}

		void ItemPickupAwake()
		{
			itemPickupIconImage = transform.Find("RenderTransform/Canvas_HUD/Anchor/Panel_ItemPickup/Image_Icon").GetComponent<Image>();
		}

		public override void OnEvent(ItemPickupEntityEvent evnt)
		{
			itemPickupQueue.Enqueue(evnt.itemId);

			// The flag stays true while queued items remain, so only one animation chain runs at a
			// time.
			if (isInItemPickupAnimationRoutine == false)
			{
				StartCoroutine(ItemPickupAnimationRoutine());
			}
		}

		IEnumerator ItemPickupAnimationRoutine()
		{
			isInItemPickupAnimationRoutine = true;
			int _item = itemPickupQueue.Dequeue();
			itemPickupIconImage.sprite = itemPickupIcons[_item];
			itemPickupIconImage.enabled = true;

			float _time = 0f;
			float _scale = 0f;
			float _alpha = 0f;
			float _newY = 0f;

			// The zoom ratio is read once per animation. Zoomed in (1) it travels 130 to 170, and
			// zoomed out (0) it travels 35 to 85. A ratio of 0.5 gives 82.5 to 127.5.
			float _startPos = Mathf.Lerp(itemPickupCloseStart, itemPickupFarStart, 1f - cameraZoomRatio);
			float _endPos = Mathf.Lerp(itemPickupCloseEnd, itemPickupFarEnd, 1f - cameraZoomRatio);

			while (_time < itemPickupAnimationTime)
			{
				// The curves are evaluated on raw seconds, which fits their 0 to 1 domain only
				// because the animation lasts 1 second.
				_newY = Mathf.Lerp(_startPos, _endPos, itemPickupPositionCurve.Evaluate(_time));
				_scale = itemPickupScaleCurve.Evaluate(_time);
				_alpha = itemPickupAlphaCurve.Evaluate(_time);
				itemPickupIconImage.transform.localPosition = new Vector3(0f, _newY, 0f);
				itemPickupIconImage.transform.localScale = new Vector3(_scale, _scale, 1f);
				itemPickupIconImage.color = new Color(1f, 1f, 1f, _alpha);
				_time = _time + Time.deltaTime;

				yield return null;
			}

			itemPickupIconImage.enabled = false;

			if (itemPickupQueue.Count > 0)
			{
				// Chains into a new routine for the next queued item without clearing the flag, so
				// OnEvent keeps adding to the queue instead of starting a rival animation.
				StartCoroutine(ItemPickupAnimationRoutine());
			}
			else
			{
				isInItemPickupAnimationRoutine = false;
			}
		}

		void CommotionAwake()
		{
			commotionAnchor = transform.Find("RenderTransform/Canvas_HUD/Anchor/CommotionAnchor").gameObject;
			commotionIcon = transform.Find("RenderTransform/Canvas_HUD/Anchor/CommotionAnchor/Image_Commotion").GetComponent<Image>();
			commotionPointerTransform = transform.Find("RenderTransform/Canvas_HUD/Anchor/CommotionAnchor/Image_Pointer");
		}

		public override void OnEvent(GamePlayerCommotionEntityEvent evnt)
		{
			// An emote that arrives while one is showing is dropped, not queued.
			if (isInCommotionRoutine == false)
			{
				StartCoroutine(CommotionRoutine(evnt.commotionId));
			}
		}

		IEnumerator CommotionRoutine(int _commotionId)
		{
			isInCommotionRoutine = true;
			AudioManager.instance.PlaySFX("sfx/UI_Emote", gameObject);

			commotionXOffsetCurrent = drone.directionLast == false ? -commotionXOffset : commotionXOffset;
			// When directionLast is false, the pointer is mirrored by a 180 degree turn about Y.
			// The 17.1 degree Z tilt stays the same either way.
			commotionPointerTransform.rotation = Quaternion.Euler(0f, drone.directionLast == false ? 180f : 0f, 17.1f);
			commotionIcon.sprite = commotionSprites[_commotionId];
			commotionAnchor.SetActive(true);

			// The emote bubble stays up for a fixed 2 seconds.
			yield return new WaitForSeconds(2f);

			commotionAnchor.SetActive(false);
			isInCommotionRoutine = false;
		}

		void GenerateHashes()
		{
			hash_Progress = Shader.PropertyToID("_Progress");
			hash_EmptyColor = Shader.PropertyToID("_EmptyColor");
			hash_FillColor = Shader.PropertyToID("_FillColor");
			hash_Color = Shader.PropertyToID("_Color");
		}
	}
}
