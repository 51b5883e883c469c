/*
 * Lobby widget for an AI drone slot: it labels the slot, shows a render-texture preview and offers
 * a scrolling menu with two states. The top level holds team and tag buttons, and the second state
 * lists every team. SetLobbyPlayer must run before SetupWidget, which loads textures, registers
 * state callbacks, builds the button groups in a fixed order and animates the widget in. The
 * owning peer's controller moves a highlight through menuItems and submits buttons. Team and tag
 * choices are written to the lobby player's networked state, and the slider buttons hand focus to
 * another widget.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace balmy
{

    public class LobbyDroneWidget : MonoBehaviour, ILobbyWidget
    {   

        /// <summary>
        /// Set by SetLobbyPlayer and read by setup, the callbacks and every input frame.
        /// </summary>
        LobbyPlayer                                         lobbyPlayer;

        Text                                                tPlayerId;
        Image                                               imageSelection;

        [SerializeField]
        Sprite                                              buttonSpriteNormal;    

        [SerializeField]
        Sprite                                              buttonSpriteHighlighted;


        //STATE
        enum State {TopLevel, Team}
        /// <summary>
        /// The highlighted button is menuItems[buttonSelectedState][buttonSelectedIndex], which the
        /// Select button submits. It can briefly point into the previous state's list until the
        /// next selection change resets it to state.
        /// </summary>
        State                                               buttonSelectedState;
        int                                                 buttonSelectedIndex;

        bool                                                inputUp;
        /// <summary>
        /// Edge latches for the vertical axis: a push sets the latch and moves once, and the latch
        /// clears only when the axis magnitude drops below 0.05.
        /// </summary>
        bool                                                inputDown;

        RawImage                                            playerImage;
        /// <summary>
        /// Six render textures, loaded in SetupWidget and indexed by playerMatchId.
        /// </summary>
        RenderTexture[]                                     renderTextures= new RenderTexture[6];

        /// <summary>
        /// One button list per State. The position in the list equals the index given to
        /// CreateButton: the team button is 0 and the tag button is 1 at top level, and each team
        /// button sits at its teamData index.
        /// </summary>
        Dictionary<State, List<UI_ButtonCharacterSetting>> menuItems = new Dictionary<State, List<UI_ButtonCharacterSetting>>();
         
        IPlayerPreview                                      previewScript;

        ScrollRect                                          scrollRect;
        RectTransform                                       contentRectTransform;
        const float                                         buttonHeight = 48f;

        /// <summary>
        /// The menu currently shown, changed only by StateSwitcher. Its default is TopLevel, the
        /// first enum member.
        /// </summary>
        State                                               state;


        //set up logic for team name
        GameObject              topLevelContainer;
        GameObject                teamContainer;

        UI_ButtonCharacterSetting                   teamTopLevelButton;
        UI_ButtonCharacterSetting                   tagTopLevelButton;

        string                              teamTitle = "TEAM";
        const string                        tagTitle =  "TAG";

        /// <summary>
        /// Gates all controller input; SelectWidget and OnOverlayOpened set it.
        /// </summary>
        bool isSelected;

        [SerializeField]
        AnimationCurve animateInCurve;



        void Awake()
        {
            WidgetAwake();
            PlayerPreviewAwake();   

            // The widget and its children survive scene loads.
            DontDestroyOnLoad(gameObject);
        }

        void OnEnable()
        {
            OverlayOnEnable();
        }

        void FixedUpdate()
        {
            InputFixedUpdate();
        }

        void OnDisable()
        {
            OverlayOnDisable();
        }

        void WidgetAwake()
        {
            tPlayerId = transform.Find("Panel_PlayerNum").gameObject.GetComponentInChildren<Text>();            
            imageSelection = transform.Find("Image_Selection").GetComponent<Image>();
        }

        public void SetLobbyPlayer(LobbyPlayer _lobbyPlayer)
        {
            lobbyPlayer = _lobbyPlayer;
        }

        public void SetupWidget(int _playerLocalId, int _playerMatchId)
        {

            // Labels the slot from the match id plus one, so match id 0 shows AI1; this label also
            // seeds the networked tag below.
            tPlayerId.text =  "AI" + (lobbyPlayer.state.playerMatchId + 1);

            for(int i = 0; i < renderTextures.Length; i++)
            {
                renderTextures[i] = Resources.Load("textures/RT_PlayerOptionsPreview" + i) as RenderTexture;
            }

            playerImage.texture = renderTextures[_playerMatchId];

            //add call backs
            lobbyPlayer.state.AddCallback("teamId", TeamIdChanged);
            lobbyPlayer.state.AddCallback("tag", TagChanged);



            lobbyPlayer.state.tag = tPlayerId.text;

            //Create Element Groups
            ScrollViewAwake();
            TopLevelAwake();
            TeamAwake();
            TagAwake();

            // Uses the default TopLevel state's count for the scroll position and content height.
            InitScroll();


            // Highlights top-level button 0. The previous selection also defaults to TopLevel
            // index 0, so the unhighlight step touches the same button.
            TopLevelOnEnable();

            StartCoroutine(AnimateInRoutine());
 
        }


        public void TeamIdChanged()
        {
            //update color of the robot idle
            if (previewScript != null)
            {
                previewScript.UpdateTeamColor(BomsyData.teamData[lobbyPlayer.state.teamId].teamColor);
            }

            //update text on lobby widget element group
            if(lobbyPlayer.entity.isOwner == true)
            {            
                teamTopLevelButton.UpdateText(teamTitle + ": ", BomsyData.teamData[lobbyPlayer.state.teamId].teamName);
            }
        }

        public void TagChanged()
        {
            //update text on lobby widget element group
            if(lobbyPlayer.entity.isOwner == true)
            {
                tagTopLevelButton.UpdateText(tagTitle + ": ", lobbyPlayer.state.tag);                
            }
        }

        void InputFixedUpdate()
        {            


            // Only the owning peer reads input, and only when a controller exists for this
            // player's local id.
            if(lobbyPlayer.entity.isOwner == true && ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId] != null)
            {
                if(isSelected == true && (UI_VirtualKeyboard.isOpen == false && MenuManager.overlayState == MenuOverlayState.None) && UI_GlobalMenu.isOpen == false)
                {

                    //select button, catalog menu selection and submit
                    if(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("Select") == true)
                    {
                        menuItems[buttonSelectedState][buttonSelectedIndex].VirtualSubmit();
                    }

                    //cancel button
                    if(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("Back") == true)
                    {                            
                    }                        
                    

                    //scroll up - down
                    if(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical") > 0.2f && inputUp == false)
                    {
                        inputUp = true;

                        ChangeButtonSelectionDirection(-1);                        
                    }

                    if(Mathf.Abs(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical")) < 0.05f && inputUp == true)
                    {                        
                        inputUp = false;
                    }

                    if(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical") < -0.2f && inputDown == false)
                    {
                        inputDown = true;

                        ChangeButtonSelectionDirection(1);
                    }

                    if(Mathf.Abs(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetAxis("UIVertical")) < 0.05f && inputDown == true)
                    {
                        inputDown = false;
                        
                    }

                    //slider bump left and right 
                    if(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("SliderLeft") == true)
                    {
                        // Runs as a coroutine so the hand-off can wait a frame before changing
                        // focus.
                        StartCoroutine(ChangeLobbyWidgetSelection(-1));
                    }

                    if(ControllerManager.rewiredPlayers[lobbyPlayer.state.playerLocalId].GetButtonDown("SliderRight") == true)
                    {
                        StartCoroutine(ChangeLobbyWidgetSelection(1));
                    }


                }
            }

        }        

        /// <summary>
        /// Steps within the current state's list and clamps at the ends without wrapping. For
        /// example, with two top-level buttons, index 1 plus 1 stays 1. The old button is reset to
        /// the normal sprite before the new one is highlighted, and VirtualSelect is also called on
        /// the new button.
        /// </summary>
        void ChangeButtonSelectionDirection(int _direction)
        {

            State _previousState = buttonSelectedState;
            int _previousIndex = buttonSelectedIndex;

            buttonSelectedState = state;
            buttonSelectedIndex = Mathf.Clamp(buttonSelectedIndex + _direction, 0, menuItems[state].Count - 1);

            //update color or button sprite
            menuItems[_previousState][_previousIndex].UpdateSprite(buttonSpriteNormal);
            menuItems[buttonSelectedState][buttonSelectedIndex].UpdateSprite(buttonSpriteHighlighted);

            //optional
            menuItems[buttonSelectedState][buttonSelectedIndex].VirtualSelect();
        }

        /// <summary>
        /// Sets the index without clamping, so _index must be valid for menuItems[state]. Scrolling
        /// is optional; the selection handlers pass !_hovered, so pointer hover changes the
        /// highlight without moving the scroll view.
        /// </summary>
        void ChangeButtonSelectionJump(int _index, bool _scroll)
        {

            State _previousState = buttonSelectedState;
            int _previousIndex = buttonSelectedIndex;

            buttonSelectedState = state;
            buttonSelectedIndex = _index;

            //update color or button sprite
            menuItems[_previousState][_previousIndex].UpdateSprite(buttonSpriteNormal);
            menuItems[buttonSelectedState][buttonSelectedIndex].UpdateSprite(buttonSpriteHighlighted);      

            if(_scroll == true)      
            {
                ScrollViewUpdatePosition(buttonSelectedIndex);
            }
        }

        

        /// <summary>
        /// Walks the six slots in _direction starting beside this widget's playerLocalId and wraps
        /// 6 to 0 and -1 to 5. From 2 going +1 it checks 3, 4, 5, 0 and 1 and stops on reaching 2
        /// again. The first non-null slot with playerLocalId 0 or an AI token gets focus; if none
        /// qualifies, focus stays here.
        /// </summary>
        IEnumerator ChangeLobbyWidgetSelection(int _direction)
        {

            int _startIndex = lobbyPlayer.token.playerLocalId;

            for(int i = _startIndex + _direction; i != _startIndex; i += _direction)
            {

                if(i == 6)
                {
                    i = 0;
                }

                if(i == -1)
                {
                    i = 5;
                }               

                if(LobbyPlayerRegistry.lobbyPlayers[i] != null)
                {
                    if (LobbyPlayerRegistry.lobbyPlayers[i].token.playerLocalId == 0 || LobbyPlayerRegistry.lobbyPlayers[i].token.isAI == true)
                    {

                        //give the previous available player controller time to exit lobby menu

                        yield return null;

                        // This widget deselects before the target selects, so only one widget
                        // shows the selection frame.
                        SelectWidget(false);

                        LobbyPlayerRegistry.lobbyPlayers[i].lobbyWidget.SelectWidget(true);                       

                        break;

                    }
                }             
            }


            yield break;          

        }

        void OverlayOnEnable()
        {
            EventManager.MenuOverlayOpened += OnOverlayOpened;
        }

        void OverlayOnDisable()
        {
            EventManager.MenuOverlayOpened -= OnOverlayOpened;
        }

        void OnOverlayOpened(bool _opened)
        {
            // Opening an overlay only stops input and leaves the frame visible; closing one fully
            // deselects the widget, frame included.
            if(_opened == true)
            {
                isSelected = false;
            }
            else
            {
                SelectWidget(false);
            }
        }

        void PlayerPreviewAwake()
        {
            playerImage = transform.Find("Image_PlayerPreview").gameObject.GetComponent<RawImage>();
        }

        public void SetupPlayerPreview(int _playerMatchId)
        {
            GameObject _previewPrefab = Resources.Load("prefabs/ui/UI_DronePreview") as GameObject;

            // The preview is created rotated 180 degrees about y and reparented while keeping its
            // world position.
            GameObject _previewInstance = (GameObject) Instantiate(_previewPrefab, Vector3.zero, Quaternion.Euler(new Vector3 (0f, 180f, 0f)));

            _previewInstance.transform.SetParent(transform, true);

            previewScript = _previewInstance.GetComponent<IPlayerPreview>();
            // The team button handlers call previewScript without a null check, so this must run
            // before the team list is used.
            previewScript.Init(PlayerPreviewPosition.Widget, _playerMatchId, true, "idle");
        }

        void ScrollViewAwake()
        {
            scrollRect = transform.Find("Panel_Options/ScrollView").GetComponent<ScrollRect>();
            contentRectTransform = transform.Find("Panel_Options/ScrollView/Viewport/Content").GetComponent<RectTransform>();
        }

        /// <summary>
        /// buttonHeight cancels, so each step is 1/(count-1) of the scroll range, and y = 1 is the
        /// top. With 3 buttons the step is 0.5, and index 0, 1 and 2 give 1, 0.5 and 0. With a
        /// single button, Max keeps the divisor at 1 and index 0 gives 1.
        /// </summary>
        void ScrollViewUpdatePosition(int _index)
        {
            int _count = menuItems[state].Count;
            
            //get how many units each element will shift the scroll view
            float _ratioPartial = buttonHeight / (buttonHeight * Mathf.Max(_count - 1, 1));

            //take one minus the product - product is partial multiplied by index, length in array
            float _positionPortionY = 1f - (_index * _ratioPartial);

            //seet the scrole rect y position as x is fixed
            scrollRect.normalizedPosition = new Vector2(0f, _positionPortionY);
        }

        void ScrollViewUpdateContentSize()
        {
            int _count = menuItems[state].Count;

            // Content height is one row per button in the current state; for example, 4 buttons
            // give 192.
            contentRectTransform.sizeDelta = new Vector2(0f, _count * buttonHeight);
        }

        void InitScroll()
        {
            ScrollViewUpdatePosition(0);            
            ScrollViewUpdateContentSize();
        }

        void StateSwitcher(State _state)
        {

            // Hides the old container, switches state, then shows the new one and resizes the
            // content to its list.
            StateExit(state);

            state = _state;

            StateEnter(state);

        }

        void StateExit(State _state)
        {
            switch(_state)
            {
                case State.TopLevel:
                topLevelContainer.SetActive(false);
                break;
                case State.Team:
                teamContainer.SetActive(false);
                break;
            }
        }

        void StateEnter(State _state)
        {            
            
            switch(_state)
            {
                case State.TopLevel:
                TopLevelEnter();
                break;
                case State.Team:
                TeamEnter();
                break;
            }   
            
            ScrollViewUpdateContentSize();
        }

        //element group functions
        void TopLevelAwake()
        {
            //symantic addressing of components
            topLevelContainer = transform.Find("Panel_Options/ScrollView/Viewport/Content/TopLevelContainer").gameObject;

            menuItems.Add(State.TopLevel, new List<UI_ButtonCharacterSetting>());
        }

        void TopLevelOnEnable()
        {
            ChangeButtonSelectionJump(0, true);
        }

        void TopLevelEnter()
        {
            topLevelContainer.SetActive(true);

            ChangeButtonSelectionJump(0, true);
        }
        
        void TeamAwake()
        {
            //symantic addressing of components
            teamContainer = transform.Find("Panel_Options/ScrollView/Viewport/Content/TeamContainer").gameObject;

            menuItems.Add(State.Team, new List<UI_ButtonCharacterSetting>());

            TeamSetupTopLevelButton();
            TeamSetupButtons();
            
        }        

        void TeamEnter()
        {
            teamContainer.SetActive(true);

            // Opens the team list with the player's current team highlighted and scrolled into
            // view.
            ChangeButtonSelectionJump(lobbyPlayer.state.teamId, true);            
        }

        void TeamSetupTopLevelButton()
        {

            teamTopLevelButton = CreateButton(0, string.Empty, true, topLevelContainer.transform);

            teamTopLevelButton.UpdateText(teamTitle + ": ", BomsyData.teamData[lobbyPlayer.state.teamId].teamName);

            menuItems[State.TopLevel].Add(teamTopLevelButton);
            teamTopLevelButton.SelectedEvent = TeamTopLevelButtonSelected;
            teamTopLevelButton.SubmitEvent = TeamTopLevelButtonSubmitted;            
        }

        void TeamSetupButtons()
        {

            // One button per team, all unlocked, each using its teamData index as both button
            // index and list slot.
            for(int i = 0; i < BomsyData.teamData.Count; i ++)
            {
                string _name;

                TeamData _td = BomsyData.teamData[i];

                _name = _td.teamName;

                bool _unlocked = true;

                UI_ButtonCharacterSetting _button = CreateButton(i, _name, _unlocked, teamContainer.transform);

                menuItems[State.Team].Add(_button);
                _button.SelectedEvent = TeamButtonSelected;
                _button.SubmitEvent = TeamButtonSubmitted;
                
                
            }
            
        }


        void TeamTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
        {
            if(_selected == true)
            {
                ChangeButtonSelectionJump(_index, !_hovered);
            }
        }

        void TeamTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
        {

            AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
            
            StateSwitcher(State.Team);
        }

        void TeamButtonSelected(int _index, bool _selected, bool _hovered)
        {
            if(_selected == true)
            {
                ChangeButtonSelectionJump(_index, !_hovered);                

                // Colours the preview with the highlighted team; the networked teamId changes only
                // on submit.
                previewScript.UpdateTeamColor(BomsyData.teamData[_index].teamColor);
            }
        }

        void TeamButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
        {
            AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);


            // Writes the choice to the networked lobby state; the preview and top-level text are
            // also updated here directly.
            lobbyPlayer.state.teamId = _index;

            previewScript.UpdateTeamColor(BomsyData.teamData[_index].teamColor);

            teamTopLevelButton.UpdateText(teamTitle + ": ", BomsyData.teamData[lobbyPlayer.state.teamId].teamName);
            

            // Returning to the top level re-highlights index 0, the team button.
            StateSwitcher(State.TopLevel);

        }

        void TagAwake()
        {
            TagSetupTopLevelButton();
        }

        void TagSetupTopLevelButton()
        {

            tagTopLevelButton = CreateButton(1, string.Empty, true, topLevelContainer.transform);
            tagTopLevelButton.UpdateText(tagTitle + ": ", lobbyPlayer.state.tag);

            menuItems[State.TopLevel].Add(tagTopLevelButton);
            tagTopLevelButton.SelectedEvent = TagTopLevelButtonSelected;
            tagTopLevelButton.SubmitEvent = TagTopLevelButtonSubmitted;            
        }        

        void TagTopLevelButtonSelected(int _index, bool _selected, bool _hovered)
        {
            if(_selected == true)
            {
                ChangeButtonSelectionJump(_index, !_hovered);
            }
        }

        void TagTopLevelButtonSubmitted(UI_ButtonCharacterSetting _button, int _index)
        {           

            AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
            
            // Assigns the keyboard's single submit handler and replaces whatever was set before,
            // so submits are routed to this widget.
            UI_VirtualKeyboard.instance.VirtualKeyboardSubmitEvent = TagOnVirtualKeyboardSubmitEvent;   


            UI_VirtualKeyboard.instance.OpenKeyboard
                                        (                                            
                                            0, 
                                            string.Empty, 
                                            lobbyPlayer.state.tag, 
                                            6, 
                                            false, 
                                            true, 
                                            0
                                        );
        }

        void TagOnVirtualKeyboardSubmitEvent(int _id, bool _submitted, string _string)
        {
            // A cancelled keyboard leaves the tag unchanged. On submit, the new tag is written,
            // shown on the button and re-highlighted at tag slot 1 with scrolling.
            if(_submitted == true)
            {               
                lobbyPlayer.state.tag = _string;

                tagTopLevelButton.UpdateText(tagTitle + ": ", _string);

                ChangeButtonSelectionJump(1, true);

            }
        }

        /// <summary>
        /// Loads the prefab on each call and parents it with worldPositionStays false so it takes
        /// the container's local layout. Setting navigation to None and interactable to false keeps
        /// Unity's event system from moving or resetting the highlight; this widget's code alone
        /// drives selection.
        /// </summary>
        UI_ButtonCharacterSetting CreateButton(int _index, string _name, bool _unlocked, Transform _parent)
        {

            GameObject _buttonPrefab = Resources.Load("prefabs/ui/UI_ButtonCharacterSetting") as GameObject;

            GameObject _buttonInstance = (GameObject) Instantiate(_buttonPrefab);

            _buttonInstance.transform.SetParent(_parent, false);

            UI_ButtonCharacterSetting _script = _buttonInstance.GetComponent<UI_ButtonCharacterSetting>();
            
            _script.Init(_index, _name, _unlocked);

            //disable default navigation so that the highlight button is sticky and isnt being reset each submit

            Navigation _nav = new Navigation();
                        _nav.mode = Navigation.Mode.None;
                        _script.navigation = _nav;

                        _script.interactable = false;

            return _script;

        }


        public void SelectWidget(bool _select)
        {
            if(_select == true)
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
        /// Stretches the widget's y scale along the curve for 0.25 seconds, then forces the scale
        /// to exactly 1, whatever the curve's last sample was.
        /// </summary>
        IEnumerator AnimateInRoutine()
        {

            float _timer = 0f;
            float _duration = 0.25f;

            while(_timer < _duration)
            {
                float _curveValue = animateInCurve.Evaluate(_timer);

                transform.localScale = new Vector3(1f, _curveValue, 1f);

                _timer += Time.deltaTime;

                yield return null;
            }

            transform.localScale = new Vector3(1f, 1f, 1f);

            yield break;
        }

    }


}
