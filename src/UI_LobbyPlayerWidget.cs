/*
 * Drives one player's slot in the lobby: a selectable panel that shows a rendered character
 * preview and a scrollable, controller-driven menu for choosing body skin, headgear, cannon, tag
 * and, in single-player only, team. SetLobbyPlayer and SetupPlayerPreview must run before
 * SetupWidget, which loads the preview texture, fills the networked player state from the save
 * profile or from defaults, builds the button lists into menuItems and starts the scale-in
 * animation. Each FixedUpdate reads the player's controller to move a highlight through the list
 * of the current State, submit it, go back, or pass selection to another widget. Submitting a
 * choice writes it to lobbyPlayer.state, and for local player 0 also to SaveManager. State
 * callbacks and event subscriptions keep the preview in step with changes made elsewhere.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;







	namespace balmy
	{
		/// <summary>
		/// Derives from Selectable so the EventSystem can select the whole panel; the option
		/// buttons inside it are made non-navigable and are driven by this class instead.
		/// </summary>
		public class LobbyPlayerWidget : Selectable, ISelectHandler, ILobbyWidget
		{
		/// <summary>
		/// Networked lobby entry this widget edits; it must be assigned through SetLobbyPlayer
		/// before Start, SetupWidget or any input polling, since all of them dereference it.
		/// </summary>
		LobbyPlayer lobbyPlayer;
		Text tPlayerId;
		Image imageSelection;

		[SerializeField]
		private Sprite buttonSpriteNormal;
		[SerializeField]
		private Sprite buttonSpriteHighlighted;
		/// <summary>
		/// With buttonSelectedIndex, names the one button drawn with the highlighted sprite; it is
		/// kept apart from state so the old highlight can still be cleared after a state switch.
		/// </summary>
		private State buttonSelectedState = State.TopLevel;
		private int buttonSelectedIndex = 0;
		/// <summary>
		/// Edge latches for the vertical axis: set when the stick passes 0.2 in that direction so a
		/// held stick moves the highlight once, cleared only when the axis returns inside 0.05.
		/// </summary>
		private bool inputUp = false;
		private bool inputDown = false;
		/// <summary>
		/// Holds whether this widget was selected when a menu overlay opened, so it can be selected
		/// again after the overlay closes.
		/// </summary>
		private bool widgetSelectedPreOverlay = false;

		/// <summary>
		/// One render texture per match slot; six entries, the same six slots that
		/// ChangeLobbyWidgetSelection wraps around.
		/// </summary>
		RenderTexture[] renderTextures = new RenderTexture[6];
		RawImage playerImage;
		IPlayerPreview playerPreview;

		ScrollRect scrollRect;
		RectTransform contentRectTransform;
		/// <summary>
		/// Height of one option button; used for the content height and cancels out of the scroll
		/// position ratio.
		/// </summary>
		const float buttonHeight = 48f;

		/// <summary>
		/// Button list per menu State. A button's position in its list equals the index passed to
		/// CreateButton, and input, highlighting and scrolling all reach buttons through this map.
		/// The Team key is added only in single-player.
		/// </summary>
		private Dictionary<State, List<UI_ButtonCharacterSetting>> menuItems = new Dictionary<State, List<UI_ButtonCharacterSetting>>();

		/// <summary>
		/// LOBBY PLAYER WIDGET STATE SETUP
		/// </summary>
		State state = State.TopLevel;
		/// <summary>
		/// Which list is shown: TopLevel lists the category buttons, the others list the choices of
		/// one category. Tag has no State, because its button opens the virtual keyboard instead of
		/// a list.
		/// </summary>
		enum State
		{
			TopLevel,
			Skin,
			Head,
			Cannon,
			Team
		}

		#region TopLevel
		GameObject topLevelContainer;

		/// <summary>
		/// Prefixes for the top-level labels, shown as title plus ": " plus the current value, e.g.
		/// "SKIN: Default".
		/// </summary>
		private string skinTitle = "SKIN";
		private string headTitle = "HEAD";
		private string cannonTitle = "CANNON";
		private string tagTitle = "TAG";
		private string teamTitle = "TEAM";
		#endregion

		#region Character Section
		GameObject skinContainer;
		UI_ButtonCharacterSetting skinTopLevelButton;

		GameObject headContainer;
		UI_ButtonCharacterSetting headTopLevelButton;

		GameObject cannonContainer;
		UI_ButtonCharacterSetting cannonTopLevelButton;

		UI_ButtonCharacterSetting tagTopLevelButton;
		#endregion

		#region Team Section
		GameObject teamContainer;
		UI_ButtonCharacterSetting teamTopLevelButton;
		#endregion
		/// <summary>
		/// END OF LOBBY PLAYER WIDGET STATE SETUP
		/// </summary>

		bool isSelected = false;
		Selectable selectable;

		[SerializeField]
		private AnimationCurve animateInCurve;

		/// <summary>
		/// Only finds child components here; menus are built later in SetupWidget because they need
		/// lobbyPlayer. DontDestroyOnLoad keeps the widget alive across scene loads.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			WidgetAwake();
			PlayerPreviewAwake();

			DontDestroyOnLoad(gameObject);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventsOnEnable();
			OverlayOnEnable();
			// Guarded because OnEnable can run before SetLobbyPlayer has assigned lobbyPlayer; in
			// that case Start makes the profile subscription, which requires lobbyPlayer to be set
			// by then.
			if (lobbyPlayer != null) PreviewStart();
		}

		protected override void Start()
		{
			base.Start();

			PreviewStart();
		}

		/// <summary>
		/// Controller polling runs at the fixed update rate; repeated moves from a held stick are
		/// prevented by the inputUp and inputDown latches, not by timing.
		/// </summary>
		void FixedUpdate()
		{
			InputFixedUpdate();
		}

		/// <summary>
		/// Removes the overlay and skin-unlock subscriptions from OnEnable and, for the first local
		/// player, the profile subscription made by PreviewStart.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();

			EventsOnDisable();
			OverlayOnDisable();
			PreviewOnDisable();
		}

		void EventsOnEnable()
		{
			EventManager.SkinUnlockedEvent += OnSkinUnlockedEvent;
		}

		void EventsOnDisable()
		{
			EventManager.SkinUnlockedEvent -= OnSkinUnlockedEvent;
		}

		/// <summary>
		/// Rebuilds the body, headgear and cannon lists so newly unlocked entries are created with
		/// their unlocked flag; team buttons are always unlocked and are not rebuilt.
		/// </summary>
		void OnSkinUnlockedEvent()
		{
			SkinSetupButtons();
			HeadSetupButtons();
			CannonSetupButtons();
		}

		/// <summary>
		/// LOBBY WIDGET STATE SETUP
		/// </summary>

		#region Widget Awake
		/// <summary>
		/// Widget Awake
		/// </summary>
		void WidgetAwake()
		{
			// Both children are found by name; if one is renamed, Find returns null and the
			// following member access throws.
			tPlayerId = transform.Find("Panel_PlayerNum").gameObject.GetComponentInChildren<Text>();
			imageSelection = transform.Find("Image_Selection").GetComponent<Image>();
		}

		// Gets called by action in LobbywidgetRegistry, liked with action in LobbyplayerRegistry
		public void SetLobbyPlayer(LobbyPlayer _lobbyPlayer)
		{
			// Only stores the reference; nothing is built until SetupWidget.
			lobbyPlayer = _lobbyPlayer;
		}

		// Called from action in LobbyPlayerRegistry
		public void SetupWidget(int _playerLocalId, int _playerMatchId)
		{
			// The label is 1-based: playerMatchId 0 shows "P1". It reads the match id from the
			// state, while the texture below uses the parameter.
			tPlayerId.text = "P" + (lobbyPlayer.state.playerMatchId + 1);
			for (int id = 0; id < renderTextures.Length; id++)
			{
				// Loads RT_PlayerOptionsPreview0 to RT_PlayerOptionsPreview5 from Resources each
				// time the widget is set up.
				renderTextures[id] = Resources.Load<RenderTexture>("textures/RT_PlayerOptionsPreview" + id) as RenderTexture;
			}
			

			// Indexes by _playerMatchId, so it must be 0 to 5 or the array access throws.
			playerImage.texture = renderTextures[_playerMatchId];

			//MAKE SURE TO ADD CALLBACK FOR LATEJOINERS - FIRST PERSON RECEIVES, DO NOT ADD CALLBACK VIA THE PERSON WITH INSPECTOR!!!
			//Team
			lobbyPlayer.state.AddCallback("teamId", TeamIdChanged);

			//Tag
			lobbyPlayer.state.AddCallback("tag", TagChanged);

			//Skins
			lobbyPlayer.state.AddCallback("skinBodyPath", SkinBodyChanged);
			// Each registered callback redraws the matching part of the preview, or the matching
			// top-level label, whenever that state property changes.
			lobbyPlayer.state.AddCallback("skinHeadgearPath", SkinHeadgearChanged);
			lobbyPlayer.state.AddCallback("skinCannonPath", SkinCannonChanged);

			//Selection outline and initial setup of skins
			if (_playerLocalId == 0)
			{
				//Selection
				if (lobbyPlayer.entity.isOwner)
				{
					//Selection outline
					imageSelection.enabled = true;
					//Skins
					lobbyPlayer.state.skinBodyIndex = SaveManager.skinBodySetting;
					// Only the owning first local player copies the saved profile into the
					// networked state; a non-owner with local id 0 keeps the values the state
					// already holds but still refreshes the preview from them below.
					lobbyPlayer.state.skinBodyName = SaveManager.skinBodyName;
					lobbyPlayer.state.skinBodyPath = SaveManager.skinBodyPath;
					lobbyPlayer.state.skinHeadgearIndex = SaveManager.skinHeadgearSetting;
					lobbyPlayer.state.skinHeadgearName = SaveManager.skinHeadgearName;
					lobbyPlayer.state.skinHeadgearPath = SaveManager.skinHeadgearPath;
					lobbyPlayer.state.skinCannonIndex = SaveManager.skinCannonSetting;
					lobbyPlayer.state.skinCannonName = SaveManager.skinCannonName;
					lobbyPlayer.state.skinCannonPath = SaveManager.skinCannonPath;
					//Tag
					lobbyPlayer.state.tag = SaveManager.tagSetting;
				}

				//Skins
				playerPreview.UpdateSkinBody(lobbyPlayer.state.skinBodyPath);
				// The preview is drawn from the state for local id 0 only; other local players get
				// their look from the callbacks fired by the defaults set in the else branch.
				playerPreview.UpdateSkinHeadgear(lobbyPlayer.state.skinHeadgearPath);
				playerPreview.UpdateSkinCannon(true, lobbyPlayer.state.skinCannonPath);
			}
			else
			{
				//Skins
				lobbyPlayer.state.skinBodyIndex = 0;
				// Other local players never read the save profile: each category resets to index 0
				// with fixed default names and mesh paths.
				lobbyPlayer.state.skinBodyName = "Default";
				lobbyPlayer.state.skinBodyPath = "meshes/mesh_char01";
				lobbyPlayer.state.skinHeadgearIndex = 0;
				lobbyPlayer.state.skinHeadgearName = "Headphones";
				lobbyPlayer.state.skinHeadgearPath = "meshes/mesh_headphones01";
				lobbyPlayer.state.skinCannonIndex = 0;
				lobbyPlayer.state.skinCannonName = "Default";
				lobbyPlayer.state.skinCannonPath = "meshes/mesh_cannon01";
				//Tag
				lobbyPlayer.state.tag = tPlayerId.text; //if not local player use id => the tag will stay this because we dont call TagChanged on widgets
			}

			// Order matters: ScrollViewAwake and TopLevelAwake must run before the category
			// Awakes, which add their buttons to topLevelContainer and menuItems[TopLevel]. Their
			// order gives the top-level indexes skin 0, head 1, cannon 2, tag 3, team 4. HeadAwake
			// reads skinBodyIndex, which is set above.
			SelectionAwake(_playerLocalId);
			ScrollViewAwake();
			TopLevelAwake();
			SkinAwake();
			HeadAwake();
			CannonAwake();
			TagAwake();
			TeamAwake();
			// InitScroll and TopLevelOnEnable need menuItems[TopLevel] filled, so they come last;
			// TopLevelOnEnable highlights the first top-level button and scrolls to it.
			InitScroll();
			TopLevelOnEnable();

			StartCoroutine(AnimateInRoutine());
		}
		#endregion

		#region CALLBACKS for late joiners
		/// <summary>
		/// The team label is refreshed only for the owner in single-player, the only mode in which
		/// teamTopLevelButton exists.
		/// </summary>
		public void TeamIdChanged()
		{
			// The preview check makes a state change that arrives while playerPreview is unset a
			// no-op instead of a null reference.
			if (playerPreview != null)
				playerPreview.UpdateTeamColor(BomsyData.teamData[lobbyPlayer.state.teamId].teamColor);

			if (lobbyPlayer.entity.isOwner && NetworkManager.NetworkState == NetworkState.SinglePlayer)
				teamTopLevelButton.UpdateText(teamTitle + ": ", BomsyData.teamData[lobbyPlayer.state.teamId].teamName);
		}

		/// <summary>
		/// Only the owner's label follows tag changes; a non-owned widget keeps the label it was
		/// built with.
		/// </summary>
		public void TagChanged()
		{
			//no unique identifier for AI-ish bots due to their naming system. AI prefix is given as a tag and prevents us from determing if its a bot or not

			if (lobbyPlayer.entity.isOwner)
				tagTopLevelButton.UpdateText(tagTitle + ": ", lobbyPlayer.state.tag);
		}

		public void SkinBodyChanged()
		{
			if (playerPreview != null)
				playerPreview.UpdateSkinBody(lobbyPlayer.state.skinBodyPath);
		}

		public void SkinHeadgearChanged()
		{
			if (playerPreview != null)
				playerPreview.UpdateSkinHeadgear(lobbyPlayer.state.skinHeadgearPath);
		}

		public void SkinCannonChanged()
		{
			if (playerPreview != null)
				playerPreview.UpdateSkinCannon(true, lobbyPlayer.state.skinCannonPath);
		}
		#endregion

		#region Input
		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, the first gate passes when this widget is
		/// selected, or when it belongs to a second or later local human player, who always steers
		/// their own widget. In both cases the entity must be attached and owned, the player's
		/// controller must exist, and no virtual keyboard, global menu or overlay may be open.
		/// </summary>
		void InputFixedUpdate()
		{
			// Selection input
			if ((isSelected || lobbyPlayer.token.playerLocalId != 0 && lobbyPlayer.token.isAI == false)
				&& lobbyPlayer.entity.isAttached && lobbyPlayer.entity.isOwner && ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId] != null
				&& UI_VirtualKeyboard.isOpen == false && UI_GlobalMenu.isOpen == false
				&& MenuManager.overlayState == MenuOverlayState.None)
			{
				// Select submits the highlighted button through the same submit handler a click
				// would reach.
				if (ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("Select"))
				{
					menuItems[buttonSelectedState][buttonSelectedIndex].VirtualSubmit();
				}

				// Back at top level leaves the lobby for the first local player in single-player,
				// removes the slot of any other local player, and closes the online lobby
				// otherwise; inside a category it returns to TopLevel without committing anything.
				if (ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("Back"))
				{
					if (state == State.TopLevel)
					{
						switch (NetworkManager.NetworkState)
						{
							case NetworkState.SinglePlayer:
								if (lobbyPlayer.state.playerLocalId == 0)
								{
									AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
									NetworkManager.NetworkingShutdown();
								}
								else LobbyPlayerRegistry.RemoveLobbyPlayer(lobbyPlayer.state.playerMatchId);
								break;
							case NetworkState.Server:
								UI_OnlineLobby.instance.NavCloseLobby();
								break;
							case NetworkState.Client:
								UI_OnlineLobby.instance.NavCloseLobby();
								break;
							default:
								break;
						}
					}
					else StateSwitcher(State.TopLevel);
				}

				// Pushing up gives a positive axis and moves to the lower index (-1). Example:
				// axis 0.5 with inputUp false moves once; holding 0.5 does nothing more until the
				// axis falls below 0.05 in magnitude.
				if (ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical") > 0.2f)
				{
					if (inputUp == false)
					{
						inputUp = true;
						ChangeButtonSelectionDirection(-1);
					}
				}

				if (Mathf.Abs(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical")) < 0.05f)
				{
					if (inputUp == true)
						inputUp = false;
				}

				// Mirror of the up case: below -0.2 moves to the next index once per push.
				if (ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical") < -0.2f)
				{
					if (inputDown == false)
					{
						inputDown = true;
						ChangeButtonSelectionDirection(1);
					}
				}

				if (Mathf.Abs(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical")) < 0.05f)
				{
					if (inputDown == true)
						inputDown = false;
				}

				// These buttons hand control to the previous or next widget this machine can
				// steer.
				if (ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("SliderLeft"))
				{
					StartCoroutine(ChangeLobbyWidgetSelection(-1));
				}

				if (ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("SliderRight"))
				{
					StartCoroutine(ChangeLobbyWidgetSelection(+1));
				}
			}
			// If not selected, still process back command
			else if (!isSelected && lobbyPlayer.entity.isAttached && lobbyPlayer.entity.isOwner && UI_VirtualKeyboard.isOpen == false && UI_GlobalMenu.isOpen == false)
			{
				// An unselected owned widget still lets Back close an online lobby, so a player
				// can leave while focus is on another widget.
				if (MenuManager.overlayState == MenuOverlayState.None)
				{
					if (NetworkManager.NetworkState == NetworkState.Server || NetworkManager.NetworkState == NetworkState.Client)
					{
						if (ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("Back"))
						{
							UI_OnlineLobby.instance.NavCloseLobby();
						}

					}
				}
			}

		}

		/// <summary>
		/// Moves within the current state's list and clamps at both ends: stepping down from the
		/// last of five buttons keeps index 4. The previous highlight is cleared through its saved
		/// state and index, which may belong to the list that was just left.
		/// </summary>
		void ChangeButtonSelectionDirection(int _direction)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);

			State curState = buttonSelectedState;
			int curIndex = buttonSelectedIndex;

			buttonSelectedState = state;
			buttonSelectedIndex = Mathf.Clamp(buttonSelectedIndex + _direction, 0, menuItems[state].Count - 1);

			menuItems[curState][curIndex].UpdateSprite(buttonSpriteNormal);
			menuItems[buttonSelectedState][buttonSelectedIndex].UpdateSprite(buttonSpriteHighlighted);
			menuItems[buttonSelectedState][buttonSelectedIndex].VirtualSelect();
		}

		/// <summary>
		/// Unlike the directional move, this plays no sound, does not clamp and does not call
		/// VirtualSelect; callers pass indexes taken from the button itself or from the indexes
		/// stored in the state.
		/// </summary>
		void ChangeButtonSelectionJump(int _index, bool _scroll)
		{
			State curState = buttonSelectedState;
			int curIndex = buttonSelectedIndex;

			buttonSelectedState = state;
			buttonSelectedIndex = _index;

			menuItems[curState][curIndex].UpdateSprite(buttonSpriteNormal);
			menuItems[buttonSelectedState][buttonSelectedIndex].UpdateSprite(buttonSpriteHighlighted);

			// Hover selections pass false here so the list does not scroll under the mouse.
			if (_scroll == true)
				ScrollViewUpdatePosition(buttonSelectedIndex);
		}

		/// <summary>
		/// Searches the six slots starting next to this player's local id in the given direction,
		/// wrapping 5 to 0 and 0 to 5, for the first occupied slot that belongs to the first local
		/// player or to an AI. Example: from 2 with +1 it tries 3, 4, 5, 0, 1. If the search
		/// returns to the start, nothing changes.
		/// </summary>
		IEnumerator ChangeLobbyWidgetSelection(int _direction)
		{
			int _startIndex = lobbyPlayer.token.playerLocalId;

			for (int i = _startIndex + _direction; i != _startIndex; i = i + _direction)
			{
				if (i == 6) i = 0;
				if (i == -1) i = 5;

				if (LobbyPlayerRegistry.lobbyPlayers[i] != null)
				{
					if (LobbyPlayerRegistry.lobbyPlayers[i].token.playerLocalId == 0 || LobbyPlayerRegistry.lobbyPlayers[i].token.isAI == true)
					{
						// The switch happens one frame later, after the current input pass has
						// finished.
						yield return null;
						SelectWidget(false);
						// This widget drops its selection before the target widget takes it.
						LobbyPlayerRegistry.lobbyPlayers[i].lobbyWidget.SelectWidget(true);
						break;
					}
				}
			}
		}
		#endregion

		#region Overlay
		void OverlayOnEnable()
		{
			EventManager.MenuOverlayOpened += OnOverlayOpened;
		}

		void OverlayOnDisable()
		{
			EventManager.MenuOverlayOpened -= OnOverlayOpened;
		}

		/// <summary>
		/// On open, stores the current selection and deselects; on close, selects again only if the
		/// widget was selected before the open.
		/// </summary>
		void OnOverlayOpened(bool _opened)
		{
			if (_opened == true)
			{
				widgetSelectedPreOverlay = isSelected;
				SelectWidget(false);
			}
			else
			{
				if(widgetSelectedPreOverlay == true)
				{
					// The flag is cleared first, so a second close without a new open does not
					// select again.
					widgetSelectedPreOverlay = false;
					StartCoroutine(SelectWidgetDelayRoutine(true));
				}
			}
		}

		IEnumerator SelectWidgetDelayRoutine(bool _select)
		{
			yield return new WaitForSeconds(0.25f);
			SelectWidget(_select);
		}
		#endregion

		#region PlayerPreview
		void PlayerPreviewAwake()
		{
			playerImage = transform.Find("Image_PlayerPreview").gameObject.GetComponent<RawImage>();
		}

		/// <summary>
		/// Only the first local player follows profile changes, as only that player's choices are
		/// stored in SaveManager.
		/// </summary>
		void PreviewStart()
		{
			if (lobbyPlayer.state.playerLocalId == 0)
			{
				EventManager.ProfileChangedEvent += OnProfileChanged;
			}
		}

		/// <summary>
		/// Tests token.playerLocalId where PreviewStart tests state.playerLocalId; the two must
		/// agree for this removal to match the subscription.
		/// </summary>
		void PreviewOnDisable()
		{
			if (lobbyPlayer.token.playerLocalId == 0)
			{
				EventManager.ProfileChangedEvent -= OnProfileChanged;
			}
		}

		/// <summary>
		/// Must run before SetupWidget, which calls playerPreview for the first local player and on
		/// each return to TopLevel. The preview is spawned at the origin turned 180 degrees about
		/// Y, parented while keeping its world pose, and told whether this side owns the player.
		/// </summary>
		public void SetupPlayerPreview(int _playerMatchId)
		{
			GameObject objPlayerPreview = (GameObject)Instantiate(Resources.Load("prefabs/ui/UI_PlayerPreview"), Vector3.zero, Quaternion.Euler(0, 180, 0));
			objPlayerPreview.transform.SetParent(transform, true);

			playerPreview = objPlayerPreview.GetComponent<IPlayerPreview>();
			playerPreview.Init(PlayerPreviewPosition.Widget, _playerMatchId, lobbyPlayer.entity.isOwner == true ? true : false, "idle");
		}

		/// <summary>
		/// Reloads the preview and tag from SaveManager. The tag is also written to the networked
		/// state, but the skin fields are not, so only the preview shows the new profile's skins.
		/// </summary>
		void OnProfileChanged()
		{
			playerPreview.UpdateSkinBody(SaveManager.skinBodyPath);
			playerPreview.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
			playerPreview.UpdateSkinCannon(true, SaveManager.skinCannonPath);

			lobbyPlayer.state.tag = SaveManager.tagSetting;
			tagTopLevelButton.UpdateText(tagTitle + ": ", SaveManager.tagSetting);
		}
		#endregion

		#region ScrollView
		/// <summary>
		/// ScrollView Awake
		/// </summary>
		void ScrollViewAwake()
		{
			scrollRect = transform.Find("Panel_Options/ScrollView").GetComponent<ScrollRect>();
			contentRectTransform = transform.Find("Panel_Options/ScrollView/Viewport/Content").GetComponent<RectTransform>();
		}

		/// <summary>
		/// This scrolls the scrollveiw content area to specified index/button
		/// </summary>
		/// <param name="_index"></param>
		void ScrollViewUpdatePosition(int _index)
		{
			int _contentCount = menuItems[state].Count;
			// The scroll range is split evenly between buttons: with five buttons each step is
			// 1/4, so index 2 gives 1 - 0.5 = 0.5 and index 4 gives 0, the bottom. With one button
			// Max keeps the divisor at 1 and index 0 stays at 1, the top.
			float _barSize = buttonHeight / (buttonHeight * Mathf.Max(_contentCount - 1, 1));
			float _normalizedPos = 1f - (_index * _barSize);
			scrollRect.normalizedPosition = new Vector2(0, _normalizedPos); // 0 = Left, 1 = Top
		}

		/// <summary>
		/// Update Area Heigt of scrollView Content, based on current content menu items size
		/// </summary>
		void ScrollViewUpdateContentSize()
		{
			int _contentCount = menuItems[state].Count;
			// Five buttons give a content height of 5 * 48 = 240; the width delta stays 0.
			float _area = _contentCount * buttonHeight;
			contentRectTransform.sizeDelta = new Vector2(0, _area);
		}

		/// <summary>
		/// Initial setup of scrollview on wake. We do it on start, so disable / activate in script will be active correctly positioned on Widget activation.
		/// </summary>
		void InitScroll()
		{
			//Position and contentArea is the same for all categories. set it once, have it on all. Change on SwitchState is a must
			ScrollViewUpdatePosition(0);
			//Height of content
			ScrollViewUpdateContentSize();
		}
		#endregion

		#region Controller State
		/// <summary>
		/// Hides the old container before the new state's Enter shows its own container and moves
		/// the highlight, so only the new category's container stays shown.
		/// </summary>
		void StateSwitcher(State _state)
		{
			StateExit(state);
			state = _state;
			StateEnter(state);
		}

		void StateExit(State _state)
		{
			switch (_state)
			{
				case State.TopLevel:
					topLevelContainer.SetActive(false);
					break;
				case State.Skin:
					skinContainer.SetActive(false);
					break;
				case State.Head:
					headContainer.SetActive(false);
					break;
				case State.Cannon:
					cannonContainer.SetActive(false);
					break;
				case State.Team:
					teamContainer.SetActive(false);
					break;
				default:
					break;
			}
		}

		void StateEnter(State _state)
		{
			switch (_state)
			{
				case State.TopLevel:
					TopLevelEnter();
					break;
				case State.Skin:
					SkinEnter();
					break;
				case State.Head:
					HeadEnter();
					break;
				case State.Cannon:
					CannonEnter();
					break;
				case State.Team:
					TeamEnter();
					break;
				default:
					break;
			}

			//For all Option states: size of scrollArea may be different
			ScrollViewUpdateContentSize();
		}
		#endregion

		#region TopLevel
		void TopLevelAwake()
		{
			topLevelContainer = transform.Find("Panel_Options/ScrollView/Viewport/Content/TopLevelContainer").gameObject;

			// Starts empty; each category's SetupTopLevelButton adds its entry.
			menuItems.Add(State.TopLevel, new List<UI_ButtonCharacterSetting>());
		}

		void TopLevelOnEnable()
		{
			ChangeButtonSelectionJump(0, true);
		}

		/// <summary>
		/// Restores the preview from the committed state, undoing any look shown by highlighting a
		/// choice that was then left with Back.
		/// </summary>
		void TopLevelEnter()
		{
			topLevelContainer.SetActive(true);
			ChangeButtonSelectionJump(0, true);
			//update player skin
			playerPreview.UpdateSkinBody(lobbyPlayer.state.skinBodyPath);
			playerPreview.UpdateSkinHeadgear(lobbyPlayer.state.skinHeadgearPath);
			playerPreview.UpdateSkinCannon(true, lobbyPlayer.state.skinCannonPath);
		}
		#endregion

		#region Character Section
		#region Skin
		void SkinAwake()
		{
			skinContainer = transform.Find("Panel_Options/ScrollView/Viewport/Content/SkinContainer").gameObject;

			// The list must exist before SkinSetupButtons, which clears and replaces it.
			menuItems.Add(State.Skin, new List<UI_ButtonCharacterSetting>());

			SkinSetupTopLevelButton();
			SkinSetupButtons();
		}

		void SkinEnter()
		{
			skinContainer.SetActive(true);
			// Opens the body list with the current body highlighted and scrolled into view.
			ChangeButtonSelectionJump(lobbyPlayer.state.skinBodyIndex, true);
		}

		void SkinSetupTopLevelButton()
		{
			// Created unlocked with an empty name, then labelled from the state, e.g. "SKIN:
			// Default".
			skinTopLevelButton = CreateButton(0, string.Empty, true, topLevelContainer.transform);
			skinTopLevelButton.UpdateText(skinTitle + ": ", lobbyPlayer.state.skinBodyName);
			menuItems[State.TopLevel].Add(skinTopLevelButton);
			skinTopLevelButton.SelectedEvent = SkinTopLevelButtonSelected;
			skinTopLevelButton.SubmitEvent = SkinTopLevelButtonSubmitted;
		}

		/// <summary>
		/// Destroys the previous body buttons and recreates one per entry in BomsyData.skinsBody,
		/// unlocked when its name is in SaveManager.skinsBodyUnlocked. Runs again whenever a skin
		/// is unlocked.
		/// </summary>
		void SkinSetupButtons()
		{
			for (int i = 0; i < menuItems[State.Skin].Count; i++)
			{
				Destroy(menuItems[State.Skin][i].gameObject);
			}
			menuItems[State.Skin] = new List<UI_ButtonCharacterSetting>();

			//Instantiate all
			for (int i = 0; i < BomsyData.skinsBody.Length; i++)
			{
				string name = BomsyData.skinsBody[i].name;
				bool unlocked = SaveManager.skinsBodyUnlocked.Contains(name);
				UI_ButtonCharacterSetting _skinButton = CreateButton(i, name, unlocked, skinContainer.transform);

				menuItems[State.Skin].Add(_skinButton);
				_skinButton.SelectedEvent = SkinButtonSelected;
				_skinButton.SubmitEvent = SkinButtonSubmitted;
			}
		}

		void SkinTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				// A hover selection passes false so the list does not scroll.
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
			}
		}

		void SkinTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			StateSwitcher(State.Skin);
		}

		/// <summary>
		/// Previews without committing: it shows the highlighted body and, if that body's headgear
		/// set has a piece with the current headgear's name, that piece; otherwise the default
		/// headphones mesh. lobbyPlayer.state is untouched, so Back and TopLevelEnter restore the
		/// committed look.
		/// </summary>
		void SkinButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
				string newSkinPath = BomsyData.skinsBody[_index].path;
				playerPreview.UpdateSkinBody(newSkinPath);

				//update headgear preview: Headgear set of chosen skinBody 
				//If there is compatible headgear for current chosen headgear available, load it
				bool reset = false;
				for (int i = 0; i < BomsyData.skinsBody[_index].headgearSet.Length; i++)
				{
					if (BomsyData.skinsBody[_index].headgearSet[i].name == lobbyPlayer.state.skinHeadgearName)
					{
						string newHeadgearPath = BomsyData.skinsBody[_index].headgearSet[i].path;
						playerPreview.UpdateSkinHeadgear(newHeadgearPath);
						reset = true;
						break;
					}
				}
				//If there is no compatible headgearset for chosen body, load default headgear, but do not save it
				if (!reset)
				{
					playerPreview.UpdateSkinHeadgear("meshes/mesh_headphones01");
				}
			}
		}

		/// <summary>
		/// Locked buttons only play the sound. For an unlocked body it commits the body, then keeps
		/// the current headgear if the new body's set has one of the same name, or else falls back
		/// to that set's entry 0, which needs every body to have at least one headgear. The head
		/// list is then rebuilt for the new body before returning to TopLevel and saving.
		/// </summary>
		void SkinButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			if (_button.unlocked == true)
			{
				// Save skin choice
				if (lobbyPlayer.state.playerLocalId == 0)
				{
					SaveManager.skinBodySetting = _index;
					SaveManager.skinBodyName = BomsyData.skinsBody[_index].name;
					SaveManager.skinBodyPath = BomsyData.skinsBody[_index].path;
				}

				lobbyPlayer.state.skinBodyIndex = _index;
				lobbyPlayer.state.skinBodyName = BomsyData.skinsBody[_index].name;
				lobbyPlayer.state.skinBodyPath = BomsyData.skinsBody[_index].path;
				playerPreview.UpdateSkinBody(lobbyPlayer.state.skinBodyPath);

				//Only load compatible headgear, or default one! Also save those infos!
				bool reset = false;
				for (int i = 0; i < BomsyData.skinsBody[_index].headgearSet.Length; i++)
				{
					if (BomsyData.skinsBody[_index].headgearSet[i].name == lobbyPlayer.state.skinHeadgearName)
					{
						if (lobbyPlayer.state.playerLocalId == 0)
						{
							SaveManager.skinHeadgearSetting = i;
							SaveManager.skinHeadgearName = BomsyData.skinsBody[_index].headgearSet[i].name;
							SaveManager.skinHeadgearPath = BomsyData.skinsBody[_index].headgearSet[i].path;
						}

						// The headgear index is stored relative to the new body's set, since
						// HeadEnter and the head buttons index into that set.
						lobbyPlayer.state.skinHeadgearIndex = i;
						lobbyPlayer.state.skinHeadgearName = BomsyData.skinsBody[_index].headgearSet[i].name;
						lobbyPlayer.state.skinHeadgearPath = BomsyData.skinsBody[_index].headgearSet[i].path;
						playerPreview.UpdateSkinHeadgear(lobbyPlayer.state.skinHeadgearPath);
						reset = true;
						break;
					}
				}

				//OH BY THE WAY: IF YOU STILL HAVE PROBLEMS WITH CALLBACKS ( FOR LATE JOINERS IN ONLINE MODE - BECAUSE CALLED SINGLE TIME ON UPDATE OF VALUE) ADD MANUALLY VIA INSPECTOR IN UNITY VIEW!!! DUH!
				//For all bodies without compatible headgear set: change to default one - we need to save it!
				if (!reset)
				{
					//Should get triggered only once, so we need to setIndex again. Same goes for callback which reacts to change.
					//So change to default! <- same goes for headgearName and Path
					if (lobbyPlayer.state.playerLocalId == 0)
					{
						SaveManager.skinHeadgearSetting = 0;
						SaveManager.skinHeadgearName = BomsyData.skinsBody[_index].headgearSet[0].name;
						SaveManager.skinHeadgearPath = BomsyData.skinsBody[_index].headgearSet[0].path;
					}

					lobbyPlayer.state.skinHeadgearIndex = 0;
					lobbyPlayer.state.skinHeadgearName = BomsyData.skinsBody[_index].headgearSet[0].name;
					lobbyPlayer.state.skinHeadgearPath = BomsyData.skinsBody[_index].headgearSet[0].path;
					playerPreview.UpdateSkinHeadgear(lobbyPlayer.state.skinHeadgearPath);
				}

				// The head list must be rebuilt here because its buttons come from the body that
				// was just chosen.
				HeadSetupButtons();
				skinTopLevelButton.UpdateText(skinTitle + ": ", lobbyPlayer.state.skinBodyName);
				StateSwitcher(State.TopLevel);
				SaveManager.Save();
			}
		}
		#endregion

		#region Head
		void HeadAwake()
		{
			headContainer = transform.Find("Panel_Options/ScrollView/Viewport/Content/HeadContainer").gameObject;
			// The list must exist before HeadSetupButtons, which clears and replaces it.
			menuItems.Add(State.Head, new List<UI_ButtonCharacterSetting>());

			HeadSetupTopLevelButton();
			HeadSetupButtons();
		}

		void HeadEnter()
		{
			headContainer.SetActive(true);
			ChangeButtonSelectionJump(lobbyPlayer.state.skinHeadgearIndex, true);
		}

		void HeadSetupTopLevelButton()
		{
			headTopLevelButton = CreateButton(1, string.Empty, true, topLevelContainer.transform);
			headTopLevelButton.UpdateText(headTitle + ": ", lobbyPlayer.state.skinHeadgearName);
			menuItems[State.TopLevel].Add(headTopLevelButton);
			headTopLevelButton.SelectedEvent = HeadTopLevelButtonSelected;
			headTopLevelButton.SubmitEvent = HeadTopLevelButtonSubmitted;
		}

		/// <summary>
		/// Lists skinsBody[skinBodyIndex].headgearSet, so head button i maps to entry i of the
		/// current body's set, not to any overall headgear index.
		/// </summary>
		void HeadSetupButtons()
		{
			for (int i = 0; i < menuItems[State.Head].Count; i++)
			{
				Destroy(menuItems[State.Head][i].gameObject);
			}
			menuItems[State.Head] = new List<UI_ButtonCharacterSetting>();

			//Instantiate all for body
			for (int i = 0; i < BomsyData.skinsBody[lobbyPlayer.state.skinBodyIndex].headgearSet.Length; i++)
			{
				string name = BomsyData.skinsBody[lobbyPlayer.state.skinBodyIndex].headgearSet[i].name;
				bool unlocked = SaveManager.skinsHeadgearUnlocked.Contains(name);
				UI_ButtonCharacterSetting _headButton = CreateButton(i, name, unlocked, headContainer.transform);

				menuItems[State.Head].Add(_headButton);
				_headButton.SelectedEvent = HeadButtonSelected;
				_headButton.SubmitEvent = HeadButtonSubmitted;
			}
		}

		void HeadTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
			}
		}

		void HeadTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			StateSwitcher(State.Head);
		}

		/// <summary>
		/// Previews the highlighted headgear from the current body's set without changing the
		/// state.
		/// </summary>
		void HeadButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
				string newSkinPath = BomsyData.skinsBody[lobbyPlayer.state.skinBodyIndex].headgearSet[_index].path;
				playerPreview.UpdateSkinHeadgear(newSkinPath);
			}
		}

		/// <summary>
		/// Same commit path as the body, minus the headgear matching; here the state switches to
		/// TopLevel before the label is updated, and both happen before the save.
		/// </summary>
		void HeadButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			if (_button.unlocked == true)
			{
				// Save skin choice
				if (lobbyPlayer.state.playerLocalId == 0)
				{
					SaveManager.skinHeadgearSetting = _index;
					SaveManager.skinHeadgearName = BomsyData.skinsBody[lobbyPlayer.state.skinBodyIndex].headgearSet[_index].name;
					SaveManager.skinHeadgearPath = BomsyData.skinsBody[lobbyPlayer.state.skinBodyIndex].headgearSet[_index].path;
				}

				lobbyPlayer.state.skinHeadgearIndex = _index;
				lobbyPlayer.state.skinHeadgearName = BomsyData.skinsBody[lobbyPlayer.state.skinBodyIndex].headgearSet[_index].name;
				lobbyPlayer.state.skinHeadgearPath = BomsyData.skinsBody[lobbyPlayer.state.skinBodyIndex].headgearSet[_index].path;
				playerPreview.UpdateSkinHeadgear(lobbyPlayer.state.skinHeadgearPath);

				StateSwitcher(State.TopLevel);
				headTopLevelButton.UpdateText(headTitle + ": ", lobbyPlayer.state.skinHeadgearName);
				SaveManager.Save();
			}
		}
		#endregion

		#region Cannon
		void CannonAwake()
		{
			cannonContainer = transform.Find("Panel_Options/ScrollView/Viewport/Content/CannonContainer").gameObject;
			menuItems.Add(State.Cannon, new List<UI_ButtonCharacterSetting>());

			CannonSetupTopLevelButton();
			CannonSetupButtons();
		}

		void CannonEnter()
		{
			cannonContainer.SetActive(true);
			ChangeButtonSelectionJump(lobbyPlayer.state.skinCannonIndex, true);
		}

		void CannonSetupTopLevelButton()
		{
			// Index 2 of the top-level list, labelled from the committed cannon name.
			cannonTopLevelButton = CreateButton(2, string.Empty, true, topLevelContainer.transform);
			cannonTopLevelButton.UpdateText(cannonTitle + ": ", lobbyPlayer.state.skinCannonName);
			menuItems[State.TopLevel].Add(cannonTopLevelButton);
			cannonTopLevelButton.SelectedEvent = CannonTopLevelButtonSelected;
			cannonTopLevelButton.SubmitEvent = CannonTopLevelButtonSubmitted;
		}

		/// <summary>
		/// Same rebuild scheme as the body list, with unlocks checked against
		/// SaveManager.skinsCannonUnlocked.
		/// </summary>
		void CannonSetupButtons()
		{
			for (int i = 0; i < menuItems[State.Cannon].Count; i++)
			{
				Destroy(menuItems[State.Cannon][i].gameObject);
			}
			menuItems[State.Cannon] = new List<UI_ButtonCharacterSetting>();

			//Instantiate all for cannon, because BODY ignores cannons
			for (int i = 0; i < BomsyData.skinsCannon.Length; i++)
			{
				string name = BomsyData.skinsCannon[i].name;
				bool unlocked = SaveManager.skinsCannonUnlocked.Contains(name);
				UI_ButtonCharacterSetting _cannonButton = CreateButton(i, name, unlocked, cannonContainer.transform);

				menuItems[State.Cannon].Add(_cannonButton);
				_cannonButton.SelectedEvent = CannonButtonSelected;
				_cannonButton.SubmitEvent = CannonButtonSubmitted;
			}
		}

		void CannonTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
			}
		}

		void CannonTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			StateSwitcher(State.Cannon);
		}

		/// <summary>
		/// Previews the highlighted cannon; the boolean passed first is the same in every
		/// UpdateSkinCannon call here.
		/// </summary>
		void CannonButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
				string newSkinPath = BomsyData.skinsCannon[_index].path;
				playerPreview.UpdateSkinCannon(true, newSkinPath);
			}
		}

		/// <summary>
		/// Locked cannons only play the sound; an unlocked one is committed, saved for the first
		/// local player, and the menu returns to TopLevel.
		/// </summary>
		void CannonButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			if (_button.unlocked == true)
			{
				// Save skin choice
				if (lobbyPlayer.state.playerLocalId == 0)
				{
					SaveManager.skinCannonSetting = _index;
					SaveManager.skinCannonName = BomsyData.skinsCannon[_index].name;
					SaveManager.skinCannonPath = BomsyData.skinsCannon[_index].path;
				}

				lobbyPlayer.state.skinCannonIndex = _index;
				lobbyPlayer.state.skinCannonName = BomsyData.skinsCannon[_index].name;
				lobbyPlayer.state.skinCannonPath = BomsyData.skinsCannon[_index].path;
				playerPreview.UpdateSkinCannon(true, lobbyPlayer.state.skinCannonPath);
				cannonTopLevelButton.UpdateText(cannonTitle + ": ", lobbyPlayer.state.skinCannonName);
				StateSwitcher(State.TopLevel);
				SaveManager.Save();
			}
		}
		#endregion

		#region Tag
		void TagAwake()
		{
			TagSetupTopLevelButton();
		}

		void TagSetupTopLevelButton()
		{
			// Index 3 of the top-level list; TagOnVirtualKeyboardSubmitEvent returns the highlight
			// to this index.
			tagTopLevelButton = CreateButton(3, string.Empty, true, topLevelContainer.transform);
			tagTopLevelButton.UpdateText(tagTitle + ": ", lobbyPlayer.state.tag);
			menuItems[State.TopLevel].Add(tagTopLevelButton);
			tagTopLevelButton.SelectedEvent = TagTopLevelButtonSelected;
			tagTopLevelButton.SubmitEvent = TagTopLevelButtonSubmitted;
		}

		void TagTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
			}
		}

		void TagTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			// The keyboard reports back through TagOnVirtualKeyboardSubmitEvent and starts with
			// the current tag as its text; the handler is assigned before opening so it is in
			// place when the keyboard submits.
			UI_VirtualKeyboard.instance.VirtualKeyboardSubmitEvent = TagOnVirtualKeyboardSubmitEvent;
			UI_VirtualKeyboard.instance.OpenKeyboard(0, string.Empty, lobbyPlayer.state.tag, 6, false, false, lobbyPlayer.state.playerLocalId);
		}

		/// <summary>
		/// Runs on submit or cancel. Only a submit stores the tag, and only the first local
		/// player's tag goes to SaveManager. Either way the highlight returns to the tag button at
		/// index 3 and scrolls to it.
		/// </summary>
		void TagOnVirtualKeyboardSubmitEvent(int _id, bool _submitted, string _string)
		{
			if (_submitted == true)
			{
				if (lobbyPlayer.state.playerLocalId == 0)
				{
					SaveManager.tagSetting = _string;
				}

				lobbyPlayer.state.tag = _string;
				tagTopLevelButton.UpdateText(tagTitle + ": ", _string);
				SaveManager.Save();
			}

			ChangeButtonSelectionJump(3, true);
		}
		#endregion

		#endregion

		#region Team Section
		/// <summary>
		/// Runs only in single-player. In other modes teamContainer, teamTopLevelButton and the
		/// Team list are never created, the top level has four buttons, and the Team state is never
		/// reached.
		/// </summary>
		void TeamAwake()
		{
			if (NetworkManager.NetworkState == NetworkState.SinglePlayer)
			{
				teamContainer = transform.Find("Panel_Options/ScrollView/Viewport/Content/TeamContainer").gameObject;
				menuItems.Add(State.Team, new List<UI_ButtonCharacterSetting>());

				TeamSetupTopLevelButton();
				TeamSetupButtons();
			}
		}

		void TeamEnter()
		{
			teamContainer.SetActive(true);
			// Team buttons use teamData indexes, so the committed teamId is also the button index.
			ChangeButtonSelectionJump(lobbyPlayer.state.teamId, true);
		}

		void TeamSetupTopLevelButton()
		{
			teamTopLevelButton = CreateButton(4, string.Empty, true, topLevelContainer.transform);
			teamTopLevelButton.UpdateText(teamTitle + ": ", BomsyData.teamData[lobbyPlayer.state.teamId].teamName);
			menuItems[State.TopLevel].Add(teamTopLevelButton);
			teamTopLevelButton.SelectedEvent = TeamTopLevelButtonSelected;
			teamTopLevelButton.SubmitEvent = TeamTopLevelButtonSubmitted;
		}

		/// <summary>
		/// Built once, one always-unlocked button per entry in BomsyData.teamData; button i maps to
		/// team i.
		/// </summary>
		void TeamSetupButtons()
		{
			for (int i = 0; i < BomsyData.teamData.Count; i++)
			{
				string teamName;
				TeamData data = BomsyData.teamData[i];
				teamName = data.teamName;

				UI_ButtonCharacterSetting _teamButton = CreateButton(i, teamName, true, teamContainer.transform);
				menuItems[State.Team].Add(_teamButton);
				_teamButton.SelectedEvent = TeamButtonSelected;
				_teamButton.SubmitEvent = TeamButtonSubmitted;
			}
		}

		void TeamTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);
			}
		}

		void TeamTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);

			StateSwitcher(State.Team);
		}

		void TeamButtonSelected(int _index, bool _selected, bool _hovered)
		{
			if (_selected == true)
			{
				// Shows the highlighted team's colour on the preview without changing teamId.
				ChangeButtonSelectionJump(_index, _hovered == true ? false : true);

				playerPreview.UpdateTeamColor(BomsyData.teamData[_index].teamColor);
			}
		}

		/// <summary>
		/// Commits teamId to the networked state only; nothing is written to SaveManager.
		/// </summary>
		void TeamButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
			lobbyPlayer.state.teamId = _index;
			playerPreview.UpdateTeamColor(BomsyData.teamData[_index].teamColor);
			teamTopLevelButton.UpdateText(teamTitle + ": ", BomsyData.teamData[lobbyPlayer.state.teamId].teamName);
			StateSwitcher(State.TopLevel);
		}

		#endregion

		#region CreateButton
		/// <summary>
		/// Each option button is a non-interactable Selectable with navigation off, so the
		/// EventSystem neither navigates to it nor selects it; this widget marks the active one by
		/// sprite and calls VirtualSelect and VirtualSubmit itself. SetParent with false keeps the
		/// prefab's local layout under the container.
		/// </summary>
		UI_ButtonCharacterSetting CreateButton(int _index, string _name, bool _unlocked, Transform _parent)
		{
			GameObject obj = (GameObject)Instantiate(Resources.Load("prefabs/ui/UI_ButtonCharacterSetting"));
			obj.transform.SetParent(_parent, false);

			UI_ButtonCharacterSetting _button = obj.GetComponent<UI_ButtonCharacterSetting>();
			_button.Init(_index, _name, _unlocked);
			UnityEngine.UI.Navigation nav = new UnityEngine.UI.Navigation();
			nav.mode = UnityEngine.UI.Navigation.Mode.None;
			_button.navigation = nav;
			_button.interactable = false;

			return _button;
		}
		#endregion

		#region Selection
		/// <summary>
		/// Sets isSelected, which gates the controller input of the first local player and of AI
		/// slots, and shows or hides the outline to match.
		/// </summary>
		public void SelectWidget(bool _select)
		{
			if (_select == true)
			{
				isSelected = true;
				imageSelection.enabled = true;
			}
			else
			{
				isSelected = false;
				imageSelection.enabled = false;
			}
		}

		/// <summary>
		/// The first local player's widget starts selected; the others wait for
		/// ChangeLobbyWidgetSelection or EventSystem focus.
		/// </summary>
		void SelectionAwake(int _playerLocalId)
		{
			selectable = GetComponent<Selectable>();

			if (_playerLocalId == 0)
			{
				SelectWidget(true);
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);

			// Online, EventSystem focus decides the selection; in single-player only this code's
			// SelectWidget calls move it, so focus changes are ignored.
			if (NetworkManager.NetworkState != NetworkState.SinglePlayer) SelectWidget(true);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);

			if (NetworkManager.NetworkState != NetworkState.SinglePlayer) SelectWidget(false);
		}

		void MakeSelection(GameObject _object)
		{
			StartCoroutine(MakeSelectionRoutine(_object));
		}

		/// <summary>
		/// Waits one frame and then 0.1 seconds, clears the selection and sets it again, so the
		/// target gets a fresh OnSelect even when it was already selected.
		/// </summary>
		IEnumerator MakeSelectionRoutine(GameObject _objectt)
		{
			yield return null;
			yield return new WaitForSeconds(0.1f);
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(_objectt);
		}
		#endregion

		/// <summary>
		/// Squashes the widget vertically along animateInCurve for 0.25 seconds. The curve is
		/// sampled at elapsed seconds, so only its 0 to 0.25 time range is used, and the last line
		/// snaps the scale to 1 whatever the final sample was.
		/// </summary>
		IEnumerator AnimateInRoutine()
		{
			float _timer = 0f;
			float _duration = 0.25f;

			while (_timer < _duration)
			{
				float _curveValue = animateInCurve.Evaluate(_timer);
				transform.localScale = new Vector3(1f, _curveValue, 1f);
				_timer += Time.deltaTime;
				yield return null;
			}

			transform.localScale = new Vector3(1f, 1f, 1f);
		}
		}
	}
