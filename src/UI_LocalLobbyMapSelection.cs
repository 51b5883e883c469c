/*
 * Drives the map picker: a centre button shows the chosen map, with its neighbours previewed on
 * the left and right. The choice is written to GameManager's state as an environment index
 * whenever it changes or the screen is enabled. Stick input from controller 0 and the side buttons
 * both go through UpdateSelection, which clamps the index and refreshes the sprites, label and
 * borders. Select moves the game to PreMatch, and Back returns to the previous menu state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
	public class UI_LocalLobbyMapSelection : MonoBehaviour
	{
		private Button buttonSelection;
		private Button buttonLeft;
		private Button buttonRight;
		private Text mapText;
		/// <summary>
		/// Indexed by currentSelection, like mapSprites. Index 0 is never shown because the
		/// selection is clamped to start at 1.
		/// </summary>
		private string[] mapNames = new string[]{ "NULL", "FOREST", "CITY", "SWAMP", "VOLCANO", "ICE", "SPACE", "DESERT" };
		private Animator anim;
		
		/// <summary>
		/// Starts at 1, the first selectable map.
		/// </summary>
		private int currentSelection = 1;
		private Image borderLeft;
		private Image borderRight;
		
		/// <summary>
		/// Assigned in the inspector. Its length sets the last selectable index.
		/// </summary>
		public Sprite[] mapSprites;
		
		private GameObject panelDemo;
		
		/// <summary>
		/// These latches keep a held stick from scrolling on every physics step. Each is cleared
		/// only when the stick comes back near the centre.
		/// </summary>
		private bool inputLeft;
		private bool inputRight;
		
		private UI_Button bNavBack;
		private UI_Button bNavSelect;
		
		#region Awake
		void Awake()
		{
            DemoAwake();
			NavigationAwake();
			
			buttonSelection = transform.Find("Button_Selected").gameObject.GetComponent<Button>();
			buttonLeft = transform.Find("Button_Left").gameObject.GetComponent<Button>();
			buttonRight  = transform.Find("Button_Right").gameObject.GetComponent<Button>();
			
			mapText  = transform.Find("TextBackPlate/Text").gameObject.GetComponent<Text>();
			
			anim  = GetComponentInChildren<Animator>();
			
			borderLeft = transform.Find("BorderLeft").gameObject.GetComponent<Image>();
			borderRight = transform.Find("BorderRight").gameObject.GetComponent<Image>();
			
			buttonSelection.onClick.AddListener(() => { ButtonSelectionHandler(buttonSelection); } );
			buttonLeft.onClick.AddListener(() => { ButtonLeftHandler(buttonLeft); } );
			buttonRight.onClick.AddListener(() => { ButtonRightHandler(buttonRight); } );
		}
		#endregion
		
		#region OnEnable
		//this is called when we enter the state
		void OnEnable()
		{
			// Enabling the screen writes the remembered choice back, so the game state holds it
			// even if the player never scrolls.
			GameManager.instance.state.environment = currentSelection;
		}
		#endregion
		
		#region Start
		void Start()
		{
			NavigationStart();
		}
		#endregion
		
		#region FixedUpdate
		void FixedUpdate()
		{
			InputFixedUpdate();
		}
		#endregion
		
		#region DemoAwake
		private void DemoAwake()
		{
			panelDemo = transform.Find("Panel_Demo").gameObject;
		}
		#endregion
		
		#region InputFixedUpdate
		private void InputFixedUpdate()
		{
			if(MenuManager.overlayState == MenuOverlayState.None)
			{
				if(ControllerManager.rewiredPlayers[0].GetButtonDown("Select")) { NavSelect(); }
				if(ControllerManager.rewiredPlayers[0].GetButtonDown("Back")) { NavBack(); }
				
				//scroll right
				if(inputRight == false && ControllerManager.rewiredPlayers[0].GetAxis("UIHorizontal") > 0.2f)
				{
					// Fires once when the axis passes 0.2. For example, a stick pushed to 0.6 and
					// held moves right by exactly one map. It must drop below 0.05 to rearm, so
					// resting between 0.05 and 0.2 neither scrolls nor rearms.
					inputRight = true;
					UpdateSelection(1);
				}
	
				//scroll left
				if(inputLeft == false && ControllerManager.rewiredPlayers[0].GetAxis("UIHorizontal") < -0.2f)
				{
					inputLeft = true;
					UpdateSelection(-1);
				}
	
				//input release
				if(Mathf.Abs(ControllerManager.rewiredPlayers[0].GetAxis("UIHorizontal")) < 0.05f)
				{
					inputLeft = false;
					inputRight = false;
				}
			}
		}
		#endregion
		
		#region UpdateSelection
		private void UpdateSelection(int _direction)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
			anim.SetTrigger("newSelection");
			
			// The += writes the step into currentSelection before Clamp, and the clamped result is
			// then assigned back. With 8 sprites the range is 1 to 7, so pressing right at 7 gives
			// 8, which clamps back to 7. The sound and animation still play.
			currentSelection = Mathf.Clamp(currentSelection += _direction, 1, mapSprites.Length - 1);
			
			// Written on every scroll so the game state always matches the map shown.
			GameManager.instance.state.environment = currentSelection;
			
			buttonSelection.image.sprite = mapSprites[currentSelection];
			mapText.text = mapNames[currentSelection];
			
			//left button
			if(currentSelection == 1)
			{
				// The first map has no left neighbour, so the left preview and border are hidden
				// instead of showing index 0.
				buttonLeft.image.enabled = false;
				borderLeft.enabled = false;
			}
			else
			{
				buttonLeft.image.enabled = true;
				buttonLeft.image.sprite = mapSprites[currentSelection - 1];
				borderLeft.enabled = true;
			}

			//right button
			if(currentSelection == mapSprites.Length - 1)
			{
				// At the last index the right preview is hidden, because currentSelection + 1
				// would be past the end of the array.
				buttonRight.image.enabled = false;
				borderRight.enabled = false;
			}
			else
			{
				buttonRight.image.enabled = true;
				buttonRight.image.sprite = mapSprites[currentSelection + 1];
				borderRight.enabled = true;
			}
		}
		#endregion
		
		#region OnButtonSelected
		private void OnButtonSelected(bool _selected)
		{
			if(_selected)
			{
				AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
			}
		}
		#endregion

		#region Navigation
		private void NavigationAwake()
		{
			bNavBack = transform.Find("Navigation/Anchor/Nav_Back").GetComponent<UI_Button>();
			bNavBack.SelectedEvent += OnButtonSelected;
			
			bNavSelect = transform.Find("Navigation/Anchor/Nav_Select").GetComponent<UI_Button>();
			bNavSelect.SelectedEvent += OnButtonSelected;
		}
		
		private void NavigationStart()
		{
			bNavBack.onClick.AddListener(() => { NavBackHandler(bNavBack); } );
			bNavSelect.onClick.AddListener(() => { NavSelectHandler(bNavBack); } );
		}
		
		private void NavBackHandler(Button target)
		{
			NavBack();
		}
		
		private void NavSelectHandler(Button target)
		{
			NavSelect();
		}
		
		private void NavBack()
		{
			AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
			
			// Returns to whichever absolute menu state came before this one, not to a fixed
			// screen.
			MenuManager.AbsStateSwitcher(MenuManager.absStatePrevious);
		}
		
		private void NavSelect()
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
			// Confirming a map hands over to the game-state flow, which moves on to PreMatch.
			GameManager.instance.SetGameState(GameState.PreMatch);
		}
		#endregion
		
		#region ButtonHandlers
		/// <summary>
		/// Clicking the centre image confirms the shown map, the same as pressing Select.
		/// </summary>
		private void ButtonSelectionHandler(Button target)
		{
			NavSelect();
		}
		
		private void ButtonLeftHandler(Button target)
		{
			UpdateSelection(-1);
		}
		
		private void ButtonRightHandler(Button target)
		{
			UpdateSelection(1);
		}
		#endregion
	}
}
