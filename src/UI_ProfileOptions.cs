/*
 * Runs a profile menu where the player picks a body skin, headgear, cannon skin and tag, with a 3D
 * preview that follows the highlighted choice. A small state machine switches between a top-level
 * list and one submenu per category. Each state owns a container object and a button list in
 * menuItems, and the pair buttonSelectedState and buttonSelectedIndex marks the highlighted
 * button. Controller input polled in FixedUpdate moves that highlight and submits buttons, while
 * hover and clicks reach the same handlers through each button's SelectedEvent and SubmitEvent.
 * Submitting an unlocked choice writes it to SaveManager, saves, fires ProfileChangedEvent and
 * returns to the top level.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;
using System.Collections.Generic;

namespace balmy
{
// ---------------------------------------------
// UI Profile Options
// ---------------------------------------------
public class UI_ProfileOptions : MonoBehaviour
{
	/// <summary>
	/// Swapped onto the previously and newly highlighted button each time the selection moves.
	/// </summary>
	[SerializeField] private Sprite buttonSpriteNormal = null;
	[SerializeField] private Sprite buttonSpriteHighlighted = null;

	// input
	private State buttonSelectedState;
	/// <summary>
	/// Index into menuItems[buttonSelectedState]; it starts at 0 and is only set by the two
	/// ChangeButtonSelection methods.
	/// </summary>
	private int buttonSelectedIndex;
	/// <summary>
	/// Latches for the vertical axis, so one tilt moves the highlight by one step; each latch
	/// clears only when the axis returns inside the 0.05 dead zone.
	/// </summary>
	private bool inputUp;
	private bool inputDown;

	// navigation
	private UI_Button bNavClose; // B_Close
	
	private UI_Button bPrevious; // B_Previous
	
	// -----------------------------------------
	// MonoBehaviour
	
	private void Awake()
	{
		// Order matters: TopLevelAwake must create the top-level container and list before the
		// Skin, Head, Cannon and Tag setups add their buttons to it, and InitScroll needs those
		// four buttons to exist.
		EventsAwake();
		NavigationAwake();
		ScrollViewAwake();
		TopLevelAwake();
		SkinAwake();
		HeadAwake();
		CannonAwake();
		TagAwake();
		
		// init
		InitScroll();
	}
	
	private void OnEnable()
	{
		// The preview is created on every enable and destroyed on every disable, so previewScript
		// can only be used while the menu is enabled.
		PlayerPreviewOnEnable();
		TopLevelOnEnable();
		SkinOnEnable();
		HeadOnEnable();
		CannonOnEnable();
		TagOnEnable();
	}
	
	private void Start()
	{
		NavigationStart();
	}
	
	private void FixedUpdate()
	{
		InputFixedUpdate();
	}
	
	private void OnDisable()
	{
		PlayerPreviewOnDisable();
	}

	// -----------------------------------------
	// Events
	
	private void EventsAwake()
	{
		EventManager.SkinUnlockedEvent += OnSkinUnlockedEvent;
	}
	
	/// <summary>
	/// An unlock changes which buttons count as unlocked, so the three submenu lists are rebuilt
	/// from scratch; the top-level buttons are left as they are.
	/// </summary>
	private void OnSkinUnlockedEvent()
	{
		SkinSetupButtons();
		HeadSetupButtons();
		CannonSetupButtons();
	}
	
	// -----------------------------------------
	// Input
	
	private void InputFixedUpdate()
	{			
		// Controller input is ignored while the virtual keyboard is open, so typing a tag does not
		// also move or submit this menu.
		if(!UI_VirtualKeyboard.isOpen)
		{
			if(ControllerManager.rewiredPlayers[0].GetButtonDown("Back"))
			{
				NavBack();
			}
			if(ControllerManager.rewiredPlayers[0].GetButtonDown("Select"))
			{
				menuItems[buttonSelectedState][buttonSelectedIndex].VirtualSubmit();
			}

			// A positive axis above 0.2 moves the highlight up, to a lower index. Example: tilting
			// up at index 2 sets inputUp and highlights index 1; holding the stick does nothing
			// more until the axis falls below 0.05 and clears the latch.
			if(ControllerManager.rewiredPlayers[0].GetAxis("UIVertical") > 0.2f && !inputUp)
			{
				inputUp = true;
				ChangeButtonSelectionDirection(-1);
			}
			if(Mathf.Abs(ControllerManager.rewiredPlayers[0].GetAxis("UIVertical")) < 0.05f && inputUp)
			{
				inputUp = false;
			}
			// A negative axis below -0.2 moves to the next index, using the same latch scheme with
			// inputDown.
			if(ControllerManager.rewiredPlayers[0].GetAxis("UIVertical") < -0.2f && !inputDown)
			{
				inputDown = true;
				ChangeButtonSelectionDirection(1);
			}
			if(Mathf.Abs(ControllerManager.rewiredPlayers[0].GetAxis("UIVertical")) < 0.05f && inputDown)
			{
				inputDown = false;
			}				
		}
	}

	/// <summary>
	/// Moves the highlight by _direction within the current state's list, clamped at both ends, so
	/// up on index 0 or down on the last item keeps the same index. The old button is reset to the
	/// normal sprite before the new one is highlighted, so when both are the same button it stays
	/// highlighted.
	/// </summary>
	private void ChangeButtonSelectionDirection(int _direction)
	{
		State oldState = buttonSelectedState;
		int oldIndex = buttonSelectedIndex;
		
		// The selection always follows the current state; after a state switch the old pair still
		// points into the previous list and is used only to unhighlight that button.
		buttonSelectedState = state;
		buttonSelectedIndex = Mathf.Clamp(buttonSelectedIndex + _direction, 0, menuItems[state].Count - 1);
		
		menuItems[oldState][oldIndex].UpdateSprite(buttonSpriteNormal);
		menuItems[buttonSelectedState][buttonSelectedIndex].UpdateSprite(buttonSpriteHighlighted);
		menuItems[buttonSelectedState][buttonSelectedIndex].VirtualSelect();
	}

	/// <summary>
	/// Highlights _index in the current state's list without clamping, so callers must pass an
	/// index valid for menuItems[state]; the saved settings passed by the Enter methods rely on
	/// this. Hover selections pass _scroll as false and leave the scroll position alone.
	/// </summary>
	private void ChangeButtonSelectionJump(int _index, bool _scroll)
	{
		State oldState = buttonSelectedState;
		int oldIndex = buttonSelectedIndex;
		
		buttonSelectedState = state;
		buttonSelectedIndex = _index;
		
		menuItems[oldState][oldIndex].UpdateSprite(buttonSpriteNormal);
		menuItems[buttonSelectedState][buttonSelectedIndex].UpdateSprite(buttonSpriteHighlighted);
		
		if(_scroll)
		{
			ScrollViewUpdatePosition(buttonSelectedIndex);
		}
	}
	
	// -----------------------------------------
	// Navigation
	
	private void NavigationAwake()
	{
		// These paths are fixed relative to this object's hierarchy; if one stops matching, Find
		// returns null and Awake fails on the GetComponent call.
		bNavClose = transform.Find("Navigation/Anchor/Nav_Close").GetComponent<UI_Button>();
		
		bPrevious = transform.Find("Panel_Main/Panel_Content/Panel_Options/B_Previous").GetComponent<UI_Button>();
	}
	
	private void NavigationStart()
	{
		// Listeners are added in Start, after Awake has found the buttons; each delegate forwards
		// to a handler that ignores its argument.
		bNavClose.onClick.AddListener(delegate { BNavCloseHandler(bNavClose); });
		
		bPrevious.onClick.AddListener(delegate { BPreviousHandler(bPrevious); });
	}
	
	private void BNavCloseHandler(Button target)
	{
		NavClose();
	}

	private void BPreviousHandler(Button target)
	{
		NavPrevious();
	}

	/// <summary>
	/// Back closes the whole overlay from the top level and otherwise returns from a submenu to the
	/// top level.
	/// </summary>
	private void NavBack()
	{
		if(state == State.TopLevel)
		{
			NavClose();
		}
		else
		{
			NavPrevious();
		}
	}

	private void NavClose()
	{
		AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
		
		MenuManager.OverlayStateSwitcher(MenuOverlayState.None);
	}

	private void NavPrevious()
	{
		AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
		
		StateSwitcher(State.TopLevel);
	}
	
	// -----------------------------------------
	// PlayerPreview
	
	private GameObject previewObject;
	private IPlayerPreview previewScript;
	
	private void PlayerPreviewOnEnable()
	{
		// The prefab is loaded from Resources, rotated 180 degrees about Y, initialised for the
		// Profile position with "idle", and then dressed with the saved body, headgear and cannon
		// paths.
		previewObject = (GameObject)Object.Instantiate(Resources.Load("prefabs/ui/UI_PlayerPreview"), Vector3.zero, Quaternion.Euler(0f, 180f, 0f));
		previewScript = previewObject.GetComponent<IPlayerPreview>();
		previewScript.Init(PlayerPreviewPosition.Profile, 0, true, "idle");
		
		previewScript.UpdateSkinBody(SaveManager.skinBodyPath);
		previewScript.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
		previewScript.UpdateSkinCannon(true, SaveManager.skinCannonPath);
	}
	
	private void PlayerPreviewOnDisable()
	{
		// Clearing previewScript matters because the select and submit handlers dereference it; no
		// preview update works until OnEnable creates a new one.
		Destroy(previewObject);
		previewScript = null;
	}
	
	// -----------------------------------------
	// Scroll
	
	private UnityEngine.UI.ScrollRect scrollRect;
	private RectTransform contentRectTransform;
	
	/// <summary>
	/// Row height in UI units, shared by the scroll position and content size calculations.
	/// </summary>
	private const float buttonHeight = 48f;
	
	private void ScrollViewAwake()
	{
		// scroll rect
		scrollRect = transform.Find("Panel_Main/Panel_Content/Panel_Options/ScrollView").GetComponent<UnityEngine.UI.ScrollRect>();
		contentRectTransform = transform.Find("Panel_Main/Panel_Content/Panel_Options/ScrollView/Viewport/Content").GetComponent<RectTransform>();

	}
	
	/// <summary>
	/// Maps an item index to a normalized vertical scroll position, where 1 is the top and 0 the
	/// bottom. buttonHeight cancels out, so each step is 1 / (count - 1), with the divisor forced
	/// to at least 1 for lists of one or zero items. Example: 5 items give steps of 0.25, so index
	/// 0 gives 1, index 2 gives 0.5 and index 4 gives 0.
	/// </summary>
	private void ScrollViewUpdatePosition(int _index)
	{
		int activeItems = menuItems[state].Count;
		
		float scrollDifference = buttonHeight / (buttonHeight * Mathf.Max(activeItems - 1, 1f));
		
		float yPos = 1f - (_index * scrollDifference);
		
		scrollRect.normalizedPosition = new Vector2(0f, yPos);
	}
	
	/// <summary>
	/// Content height is rows times 48; the four top-level buttons give 192.
	/// </summary>
	private void ScrollViewUpdateContentSize()
	{
		int activeItems = menuItems[state].Count;
		
		contentRectTransform.sizeDelta = new Vector2(0f, activeItems * buttonHeight);
	}
	
	/// <summary>
	/// Runs at the end of Awake, while state is still TopLevel, so the view starts at the top and
	/// is sized for the top-level list.
	/// </summary>
	private void InitScroll()
	{
		ScrollViewUpdatePosition(0);
		ScrollViewUpdateContentSize();
	}
	
	// -----------------------------------------
	// State
	
	private enum State
	{
		TopLevel,
		Skin,
		Head,
		Cannon
	}
	
	/// <summary>
	/// Current menu page; both ChangeButtonSelection methods pick their list from this, not from
	/// buttonSelectedState.
	/// </summary>
	private State state = State.TopLevel;
	
	// state->menuitems
	private Dictionary<State, List<UI_ButtonCharacterSetting>> menuItems = new Dictionary<State, List<UI_ButtonCharacterSetting>>();
	
	/// <summary>
	/// Exit hides the old container before state changes; Enter then shows the new one, moves the
	/// highlight and resizes the content for the new list. Switching to the state that is already
	/// active still runs both steps.
	/// </summary>
	private void StateSwitcher(State _state)
	{
		StateExit(state);
		
		state = _state;
		
		StateEnter(state);
	}
	
	// do what we need on _state exit
	private void StateExit(State _state)
	{
		switch(_state)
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
		}
	}
	
	// do what we need on _state enter
	private void StateEnter(State _state)
	{
		// containers first since whatever we do in these methods needs them to be enabled
		switch(_state)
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
		}
		
		// Runs after the per-state Enter method, so the content height matches the list of the
		// state just entered.
		ScrollViewUpdateContentSize();
	}

	// -----------------------------------------
	// TopLevel
	
	private GameObject topLevelContainer;
	
	private void TopLevelAwake()
	{
		// All state containers sit under the same scroll Content, and StateEnter switches on only
		// the container of the active state.
		topLevelContainer = transform.Find("Panel_Main/Panel_Content/Panel_Options/ScrollView/Viewport/Content/TopLevelContainer").gameObject;
		
		// add this state container to the State->Menuitems dictionary
		menuItems.Add(State.TopLevel, new List<UI_ButtonCharacterSetting>());
	}
	
	private void TopLevelOnEnable()
	{
		// ensure highlights are correctly positioned when menu is opened
		ChangeButtonSelectionJump(0, true);
	}
	
	/// <summary>
	/// Entered on Back, on the Previous button and after each successful submit; the preview is
	/// reset to the saved skins here because the submenus change it for items that are only
	/// highlighted and never saved.
	/// </summary>
	private void TopLevelEnter()
	{
		topLevelContainer.SetActive(true);
		
		// ensure highlights are correctly positioned on state change
		ChangeButtonSelectionJump(0, true);
		
		// update preview
		previewScript.UpdateSkinBody(SaveManager.skinBodyPath);
		previewScript.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
		previewScript.UpdateSkinCannon(true, SaveManager.skinCannonPath);
	}

	// -----------------------------------------	
	// Skin
	
	private GameObject skinContainer;
	/// <summary>
	/// Top-level button that shows the saved body name; it is created once in Awake and never
	/// rebuilt.
	/// </summary>
	private UI_ButtonCharacterSetting skinTopLevelButton;
	private string skinTitle = "SKIN";
	
	private void SkinAwake()
	{
		skinContainer = transform.Find("Panel_Main/Panel_Content/Panel_Options/ScrollView/Viewport/Content/SkinContainer").gameObject;
		
		// add this state container to the State->Menuitems dictionary
		menuItems.Add(State.Skin, new List<UI_ButtonCharacterSetting>());
		
		// create, add, fill
		SkinSetupTopLevelButton();
		// First build of the skin list; OnSkinUnlockedEvent rebuilds it later.
		SkinSetupButtons();
	}
	
	private void SkinOnEnable()
	{
		skinTopLevelButton.UpdateText(skinTitle + ": ", SaveManager.skinBodyName);
	}
	
	/// <summary>
	/// The highlight jumps to the saved skin index, which must fall within the list built from
	/// BomsyData.skinsBody.
	/// </summary>
	private void SkinEnter()
	{
		skinContainer.SetActive(true);
		
		// ensure highlights are correctly positioned on state change
		ChangeButtonSelectionJump(SaveManager.skinBodySetting, true);
	}
	
	// ++++++++++++++++++++++++++++
	
	private void SkinSetupTopLevelButton()
	{
		// The index given here is this button's position in the top-level list: Skin, Head, Cannon
		// and Tag use 0 to 3 and are added in that order by Awake. Top-level buttons are always
		// created unlocked.
		skinTopLevelButton = CreateButton(0, string.Empty, true, topLevelContainer.transform);
		skinTopLevelButton.UpdateText(skinTitle + ": ", SaveManager.skinBodyName);
		
		// The list order must match those indices, because the index a button reports is what
		// ChangeButtonSelectionJump highlights.
		menuItems[State.TopLevel].Add(skinTopLevelButton);
		
		skinTopLevelButton.SelectedEvent = SkinTopLevelButtonSelected;
		skinTopLevelButton.SubmitEvent = SkinTopLevelButtonSubmitted;
	}
	
	/// <summary>
	/// Destroys the old skin buttons and builds one per entry of BomsyData.skinsBody in array
	/// order, so a button's index is also its skin index. A skin is unlocked when its name is in
	/// SaveManager.skinsBodyUnlocked; locked skins are still listed and can be highlighted and
	/// previewed, but submitting them does nothing.
	/// </summary>
	private void SkinSetupButtons()
	{	
		for(int i = 0; i < menuItems[State.Skin].Count; i++)
		{
			Destroy(menuItems[State.Skin][i].gameObject);
		}
		// Destroy is deferred by Unity until the end of the frame, while the list is replaced at
		// once.
		menuItems[State.Skin] = new List<UI_ButtonCharacterSetting>();
		
		for(int i = 0; i < BomsyData.skinsBody.Length; i++)
		{
			string name = BomsyData.skinsBody[i].name;
			bool unlocked = SaveManager.skinsBodyUnlocked.Contains(name);
			
			UI_ButtonCharacterSetting btn = CreateButton(i, name, unlocked, skinContainer.transform);
			menuItems[State.Skin].Add(btn);
			
			btn.SelectedEvent = SkinButtonSelected;
			btn.SubmitEvent = SkinButtonSubmitted;
		}
	}

	/// <summary>
	/// Only a selection, not a deselection, moves the highlight, and scrolling is skipped when the
	/// selection came from hovering.
	/// </summary>
	private void SkinTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
	{
		if(_selected)
		{
			ChangeButtonSelectionJump(_index, !_hovered);
		}
	}
	
	private void SkinTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
	{
		StateSwitcher(State.Skin);
	}
	
	// ------------------------------------

	private void SkinButtonSelected(int _index, bool _selected, bool _hovered)
	{
		// Previewing a body also previews headgear: if the saved headgear name exists in this
		// body's headgear set, that path is used, otherwise a fixed headgear mesh is shown.
		// Nothing is saved here.
		if(_selected)
		{
			ChangeButtonSelectionJump(_index, !_hovered);
			
			// update preview
			string bodyPath = BomsyData.skinsBody[_index].path;
			
			previewScript.UpdateSkinBody(bodyPath);
			
			bool headFound = false;
			
			for(int i = 0; i < BomsyData.skinsBody[_index].headgearSet.Length; i++)
			{
				if(BomsyData.skinsBody[_index].headgearSet[i].name == SaveManager.skinHeadgearName)
				{
					string headPath = BomsyData.skinsBody[_index].headgearSet[i].path;
					
					previewScript.UpdateSkinHeadgear(headPath);
					headFound = true;
					break;				
				}
			}
			
			if(!headFound)
			{
				previewScript.UpdateSkinHeadgear("meshes/mesh_headphones01");
			}
		}
	}
	
	/// <summary>
	/// Locked skins are ignored. For an unlocked skin the body is saved, then the headgear is kept
	/// by name if the new body's set contains it, or else reset to that set's first entry. Example:
	/// if the new set holds the saved headgear at position 2, skinHeadgearSetting becomes 2. The
	/// headgear list is rebuilt afterwards because it depends on the body.
	/// </summary>
	private void SkinButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
	{		
		if(_button.unlocked)
		{
			// save selection
			SaveManager.skinBodySetting = _index;
			SaveManager.skinBodyName = BomsyData.skinsBody[_index].name;
			SaveManager.skinBodyPath = BomsyData.skinsBody[_index].path;
			
			// update preview
			previewScript.UpdateSkinBody(SaveManager.skinBodyPath);
			
			// try to maintain current headgear setting if it exists in our new bodyset, otherwise set to default
			bool headFound = false;
			
			for(int i = 0; i < BomsyData.skinsBody[_index].headgearSet.Length; i++)
			{
				if(BomsyData.skinsBody[_index].headgearSet[i].name == SaveManager.skinHeadgearName)
				{
					SaveManager.skinHeadgearSetting = i;
					SaveManager.skinHeadgearName = BomsyData.skinsBody[_index].headgearSet[i].name;
					SaveManager.skinHeadgearPath = BomsyData.skinsBody[_index].headgearSet[i].path;
				
					previewScript.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
					headFound = true;
					break;				
				}
			}
				
			if(!headFound)
			{
				SaveManager.skinHeadgearSetting = 0;				
				SaveManager.skinHeadgearName = BomsyData.skinsBody[_index].headgearSet[0].name;
				SaveManager.skinHeadgearPath = BomsyData.skinsBody[_index].headgearSet[0].path;
				
				previewScript.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
			}
			
			// set skin top level button
			skinTopLevelButton.UpdateText(skinTitle + ": ", SaveManager.skinBodyName);
			
			// setup headset now
			HeadSetupButtons();
			
			// close state
			StateSwitcher(State.TopLevel);
			
			// save
			SaveManager.Save();
			
			// fire event
			if(EventManager.ProfileChangedEvent != null)
			{
				// Fired only after the save, so listeners see the new values in SaveManager; the
				// null check skips it when nothing is subscribed.
				EventManager.ProfileChangedEvent();
			}
		}
	}

	// -----------------------------------------
	// Head
	
	private GameObject headContainer;
	private UI_ButtonCharacterSetting headTopLevelButton;
	private string headTitle = "HEAD";
	
	private void HeadAwake()
	{
		headContainer = transform.Find("Panel_Main/Panel_Content/Panel_Options/ScrollView/Viewport/Content/HeadContainer").gameObject;
		
		// add this state container to the State->Menuitems dictionary
		menuItems.Add(State.Head, new List<UI_ButtonCharacterSetting>());
		
		// create, add, fill
		HeadSetupTopLevelButton();
		// HeadSetupButtons reads SaveManager.skinBodySetting, so the saved body index must be
		// valid when Awake runs.
		HeadSetupButtons();
	}
	
	private void HeadOnEnable()
	{
		headTopLevelButton.UpdateText(headTitle + ": ", SaveManager.skinHeadgearName);
	}
	
	private void HeadEnter()
	{
		headContainer.SetActive(true);
		
		// ensure highlights are correctly positioned on state change
		ChangeButtonSelectionJump(SaveManager.skinHeadgearSetting, true);
	}
	
	// ++++++++++++++++++++++++++++
	
	private void HeadSetupTopLevelButton()
	{
		headTopLevelButton = CreateButton(1, string.Empty, true, topLevelContainer.transform);
		headTopLevelButton.UpdateText(headTitle + ": ", SaveManager.skinHeadgearName);
		
		menuItems[State.TopLevel].Add(headTopLevelButton);
		
		headTopLevelButton.SelectedEvent = HeadTopLevelButtonSelected;
		headTopLevelButton.SubmitEvent = HeadTopLevelButtonSubmitted;
	}
	
	/// <summary>
	/// Rebuilds the headgear list from the saved body's headgearSet, so it has to run again
	/// whenever the body changes; a button's index is its position within that set.
	/// </summary>
	private void HeadSetupButtons()
	{	
		for(int i = 0; i < menuItems[State.Head].Count; i++)
		{
			Destroy(menuItems[State.Head][i].gameObject);
		}
		menuItems[State.Head] = new List<UI_ButtonCharacterSetting>();
		
		for(int i = 0; i < BomsyData.skinsBody[SaveManager.skinBodySetting].headgearSet.Length; i++)
		{
			string name = BomsyData.skinsBody[SaveManager.skinBodySetting].headgearSet[i].name;
			bool unlocked = SaveManager.skinsHeadgearUnlocked.Contains(name);
			
			UI_ButtonCharacterSetting btn = CreateButton(i, name, unlocked, headContainer.transform);
			menuItems[State.Head].Add(btn);
			
			btn.SelectedEvent = HeadButtonSelected;
			btn.SubmitEvent = HeadButtonSubmitted;
		}
	}

	private void HeadTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
	{
		if(_selected)
		{
			ChangeButtonSelectionJump(_index, !_hovered);
		}
	}

	private void HeadTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
	{
		StateSwitcher(State.Head);
	}

	// ------------------------------------
	
	private void HeadButtonSelected(int _index, bool _selected, bool _hovered)
	{		
		// The preview path comes from the saved body's set, the same set HeadSetupButtons built
		// the list from.
		if(_selected)
		{
			ChangeButtonSelectionJump(_index, !_hovered);
			
			// update preview
			string headPath = BomsyData.skinsBody[SaveManager.skinBodySetting].headgearSet[_index].path;
			
			previewScript.UpdateSkinHeadgear(headPath);
		}
	}
	
	/// <summary>
	/// Same save flow as a skin submit, but only the headgear values change, so no list is rebuilt.
	/// </summary>
	private void HeadButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
	{
		if(_button.unlocked)
		{
			// save selection
			SaveManager.skinHeadgearSetting = _index;
			SaveManager.skinHeadgearName = BomsyData.skinsBody[SaveManager.skinBodySetting].headgearSet[_index].name;
			SaveManager.skinHeadgearPath = BomsyData.skinsBody[SaveManager.skinBodySetting].headgearSet[_index].path;
			
			// update preview
			previewScript.UpdateSkinHeadgear(SaveManager.skinHeadgearPath);
			
			// set skin top level button
			headTopLevelButton.UpdateText(headTitle + ": ", SaveManager.skinHeadgearName);
			
			// close state
			StateSwitcher(State.TopLevel);
			
			// save
			SaveManager.Save();
			
			// fire event
			if(EventManager.ProfileChangedEvent != null)
			{
				EventManager.ProfileChangedEvent();
			}
		}
	}

	// -----------------------------------------
	// Cannon
	
	private GameObject cannonContainer;
	private UI_ButtonCharacterSetting cannonTopLevelButton;
	private string cannonTitle = "CANNON";
	
	private void CannonAwake()
	{
		cannonContainer = transform.Find("Panel_Main/Panel_Content/Panel_Options/ScrollView/Viewport/Content/CannonContainer").gameObject;
		
		// add this state container to the State->Menuitems dictionary
		menuItems.Add(State.Cannon, new List<UI_ButtonCharacterSetting>());
		
		// create, add, fill
		CannonSetupTopLevelButton();
		CannonSetupButtons();
	}
	
	private void CannonOnEnable()
	{
		cannonTopLevelButton.UpdateText(cannonTitle + ": ", SaveManager.skinCannonName);
	}
	
	private void CannonEnter()
	{
		cannonContainer.SetActive(true);
		
		// ensure highlights are correctly positioned on state change
		ChangeButtonSelectionJump(SaveManager.skinCannonSetting, true);
	}
	
	// ++++++++++++++++++++++++++++
	
	private void CannonSetupTopLevelButton()
	{
		cannonTopLevelButton = CreateButton(2, string.Empty, true, topLevelContainer.transform);
		cannonTopLevelButton.UpdateText(cannonTitle + ": ", SaveManager.skinCannonName);
		
		menuItems[State.TopLevel].Add(cannonTopLevelButton);
		
		cannonTopLevelButton.SelectedEvent = CannonTopLevelButtonSelected;
		cannonTopLevelButton.SubmitEvent = CannonTopLevelButtonSubmitted;
	}
	
	private void CannonSetupButtons()
	{	
		for(int i = 0; i < menuItems[State.Cannon].Count; i++)
		{
			Destroy(menuItems[State.Cannon][i].gameObject);
		}
		menuItems[State.Cannon] = new List<UI_ButtonCharacterSetting>();
		
		// Cannon skins come from one flat list that does not depend on the body, so a cannon
		// submit rebuilds nothing.
		for(int i = 0; i < BomsyData.skinsCannon.Length; i++)
		{
			string name = BomsyData.skinsCannon[i].name;
			bool unlocked = SaveManager.skinsCannonUnlocked.Contains(name);
			
			UI_ButtonCharacterSetting btn = CreateButton(i, name, unlocked, cannonContainer.transform);
			menuItems[State.Cannon].Add(btn);
			
			btn.SelectedEvent = CannonButtonSelected;
			btn.SubmitEvent = CannonButtonSubmitted;
		}
	}

	private void CannonTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
	{
		if(_selected)
		{
			ChangeButtonSelectionJump(_index, !_hovered);
		}
	}
	
	private void CannonTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
	{
		StateSwitcher(State.Cannon);
	}
	
	// ------------------------------------
	
	private void CannonButtonSelected(int _index, bool _selected, bool _hovered)
	{		
		if(_selected)
		{
			ChangeButtonSelectionJump(_index, !_hovered);
			
			// update preview
			string cannonPath = BomsyData.skinsCannon[_index].path;
			
			previewScript.UpdateSkinCannon(true, cannonPath);
		}
	}
	
	/// <summary>
	/// Locked cannons are ignored; an unlocked one is saved by index, name and path before
	/// returning to the top level.
	/// </summary>
	private void CannonButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
	{	
		if(_button.unlocked)
		{
			// save selection
			SaveManager.skinCannonSetting = _index;
			SaveManager.skinCannonName = BomsyData.skinsCannon[_index].name;
			SaveManager.skinCannonPath = BomsyData.skinsCannon[_index].path;
			
			// update preview
			previewScript.UpdateSkinCannon(true, SaveManager.skinCannonPath);
			
			// set skin top level button
			cannonTopLevelButton.UpdateText(cannonTitle + ": ", SaveManager.skinCannonName);
			
			// close state
			StateSwitcher(State.TopLevel);
			
			// save
			SaveManager.Save();
			
			// fire event
			if(EventManager.ProfileChangedEvent != null)
			{
				EventManager.ProfileChangedEvent();
			}
		}
	}

	// -----------------------------------------
	// Tag
	
	private UI_ButtonCharacterSetting tagTopLevelButton;
	private string tagTitle = "TAG";
	
	/// <summary>
	/// Tag has no submenu state or container; it only adds a top-level button whose submit opens
	/// the virtual keyboard.
	/// </summary>
	private void TagAwake()
	{
		// create, add, fill
		TagSetupTopLevelButton();
	}
	
	private void TagOnEnable()
	{
		tagTopLevelButton.UpdateText(tagTitle + ": ", SaveManager.tagSetting);
	}
	
	// ++++++++++++++++++++++++++++
	
	private void TagSetupTopLevelButton()
	{
		tagTopLevelButton = CreateButton(3, string.Empty, true, topLevelContainer.transform);
		tagTopLevelButton.UpdateText(tagTitle + ": ", SaveManager.tagSetting);
		
		menuItems[State.TopLevel].Add(tagTopLevelButton);
		
		tagTopLevelButton.SelectedEvent = TagTopLevelButtonSelected;
		tagTopLevelButton.SubmitEvent = TagTopLevelButtonSubmitted;
	}

	private void TagTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
	{
		if(_selected)
		{
			ChangeButtonSelectionJump(_index, !_hovered);
		}
	}
	
	private void TagTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
	{
		// subscribe to vk page events, open vk page
		UI_VirtualKeyboard.instance.VirtualKeyboardSubmitEvent = TagOnVirtualKeyboardSubmitEvent;
		// The callback is assigned, replacing any earlier one, before the keyboard opens with the
		// saved tag passed in.
		UI_VirtualKeyboard.instance.OpenKeyboard(0, string.Empty, SaveManager.tagSetting, 6, false, true, 0);
	}
	
	// call back for VK
	private void TagOnVirtualKeyboardSubmitEvent(int _id, bool _submitted, string _string)
	{
		// A cancelled keyboard leaves the tag and the save untouched. On submit the highlight is
		// forced back to index 3, the tag button's position in the top-level list.
		if(_submitted)
		{		
			// save
			SaveManager.tagSetting = _string;
			
			// set tag
			tagTopLevelButton.UpdateText(tagTitle + ": ", _string);
			
			// reset button selection to tag, otherwise all sorts of mayham occurs
			ChangeButtonSelectionJump(3, true);
			
			// save
			SaveManager.Save();
			
			// fire event
			if(EventManager.ProfileChangedEvent != null)
			{
				EventManager.ProfileChangedEvent();
			}
		}
	}
	
	// -----------------------------------------
	// Utility
	
	private UI_ButtonCharacterSetting CreateButton(int _index, string _name, bool _unlocked, Transform _parent)
	{
		// Each button is a fresh instance of the Resources prefab, initialised with its list
		// index, label and unlocked flag.
		GameObject o = (GameObject)Object.Instantiate(Resources.Load("prefabs/ui/UI_ButtonCharacterSetting"));
		o.transform.SetParent(_parent, false); // for ui, to apply z-rotation if there is any
		
		UI_ButtonCharacterSetting b = o.GetComponent<UI_ButtonCharacterSetting>();
		b.Init(_index, _name, _unlocked);
		
		Navigation n = new Navigation();
		// Unity's own navigation and interactivity are turned off, so EventSystem navigation does
		// not move between these buttons and this class drives the highlight instead.
		n.mode = Navigation.Mode.None;
		b.navigation = n;
		b.interactable = false;
		
		return b;
	}
}
}
