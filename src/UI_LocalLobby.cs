/*
 * Runs the local lobby screen: six slot panels, each with a join prompt, show which seats are
 * taken, and controller input or navigation buttons add human or CPU players. A join spawns a
 * networked lobby player with BoltNetwork.Instantiate and a token. The spawned player is placed in
 * its slot through LobbyPlayerAddedLocal, and the registry's removal event shows the prompt again.
 * Seat state is read from LobbyPlayerRegistry, not kept here. Start wires click listeners onto the
 * buttons that Awake looks up, so Awake must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rewired;
using UnityEngine.Audio;
using Bolt;

namespace balmy
{
	public class UI_LocalLobby : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake so other code can reach the live lobby, for example a spawned lobby player
		/// calling LobbyPlayerAddedLocal.
		/// </summary>
		[System.NonSerialized] public static UI_LocalLobby instance = null;
		
		/// <summary>
		/// These static lists are indexed by match slot id 0 to 5. Awake clears them first because
		/// static fields outlive the component, so a rebuilt lobby would otherwise append after the
		/// destroyed one's entries.
		/// </summary>
		[System.NonSerialized] public static List<GameObject> lobbyPlayerPanels = new List<GameObject>();
		[System.NonSerialized] public static List<GameObject> lobbyPlayerJoinMessage = new List<GameObject>();
		
		private UI_Button bNavBack;
		private UI_Button bNavAddCPU;
		private UI_Button bNavRemoveCPU;
		private UI_Button bNavNext;
		
		#region Awake
		private void Awake()
		{
			instance = this;
			
			lobbyPlayerPanels.Clear();
			lobbyPlayerJoinMessage.Clear();
			for(int i = 0; i < 6; i++)
			{
				// Both paths expect panelLobbyPlayer0 through panelLobbyPlayer5, each with a
				// Panel_Join child. If one is missing, Find returns null and reading .gameObject
				// throws.
				lobbyPlayerPanels.Add(transform.Find("panelLobbyPlayerList/panelLobbyPlayer" + i).gameObject);
				lobbyPlayerJoinMessage.Add(transform.Find("panelLobbyPlayerList/panelLobbyPlayer" + i + "/Panel_Join").gameObject);
			}
			
			NavigationAwake();
			
			//subscribe to our local lobby playerEvent so we can respond to removal
			EventManager.LobbyPlayerRemovedEvent += OnLobbyPlayerRemoved;
		}
		#endregion
		
		#region Start
		private void Start()
		{
			NavigationStart();
		}
		#endregion
		
		#region OnDestroy
		private void OnDestroy()
		{
			// Unsubscribing keeps the static event from calling into this destroyed component.
			EventManager.LobbyPlayerRemovedEvent -= OnLobbyPlayerRemoved;
		}
		#endregion
		
		#region FixedUpdate
		private void FixedUpdate()
		{
			InputFixedUpdate();
		}
		#endregion
		
		#region Update
		/// <summary>
		/// Shows all the join prompts again and plays the back sound.
		/// </summary>
		public void Decommission()
		{
			AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
			
			for(int i = 0; i < lobbyPlayerJoinMessage.Count; i++)
			{
				lobbyPlayerJoinMessage[i].SetActive(true);
			}
		}
		
		private void InputFixedUpdate()
		{
			// All lobby input is ignored while the virtual keyboard, the global menu or any
			// overlay is open.
			if(UI_VirtualKeyboard.isOpen == false && UI_GlobalMenu.isOpen == false && MenuManager.overlayState == MenuOverlayState.None)
			{
				// Starts at 1 because controller 0 uses StartMenu below to advance, not to join.
				// Controller i joins slot i only while that slot is empty, so pressing again after
				// joining does nothing.
				for(int i = 1; i < ControllerManager.rewiredPlayers.Length; i++)
				{
					if(ControllerManager.rewiredPlayers[i].GetButtonDown("StartMenu") && LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled == false)
					{
						AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
												
						LobbyPlayerToken token = new LobbyPlayerToken();
						token.isLocalGamePlayer = true;
						token.playerLocalId = i;
						token.isAI = false;
						BoltNetwork.Instantiate(BoltPrefabs.LobbyPlayer, token);
					}
				}

				if(ControllerManager.rewiredPlayers[0].GetButtonDown("AddCPU"))
				{
					NavAddCPU();
				}
				
				if(ControllerManager.rewiredPlayers[0].GetButtonDown("RemoveCPU"))
				{
					AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
					RemoveCPU();
				}
				
				// Controller 0's StartMenu moves to match options. It is checked after the CPU
				// buttons, so several of them can act in the same step.
				if(ControllerManager.rewiredPlayers[0].GetButtonDown("StartMenu"))
				{
					AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
					MenuManager.AbsStateSwitcher(MenuAbsState.MatchOptions);
				}
			}
		}
		#endregion
		
		#region LobbyPlayers
		private void OnButtonSelected(bool _selected)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
		}
		
		//attached to the lobby player as a child
		public void LobbyPlayerAddedLocal(GameObject _lobbyPlayer, int _playerMatchId)
		{
			// Passing false for worldPositionStays makes the player take its local layout inside
			// the slot panel instead of keeping its world position.
			_lobbyPlayer.transform.SetParent(lobbyPlayerPanels[_playerMatchId].transform, false);
			lobbyPlayerJoinMessage[_playerMatchId].SetActive(false);
		}
		
		private void OnLobbyPlayerRemoved(int _playerMatchId)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
			lobbyPlayerJoinMessage[_playerMatchId].SetActive(true);
		}
		#endregion
		
		#region Navigation
		private void NavigationAwake()
		{
			bNavBack = transform.Find("Navigation/Anchor/Nav_Back").gameObject.GetComponent<UI_Button>();
			bNavBack.SelectedEvent += OnButtonSelected;
			
			bNavAddCPU = transform.Find("Navigation/Anchor/Nav_AddCPU").gameObject.GetComponent<UI_Button>();
			bNavAddCPU.SelectedEvent += OnButtonSelected;
			
			bNavRemoveCPU = transform.Find("Navigation/Anchor/Nav_RemoveCPU").gameObject.GetComponent<UI_Button>();
			bNavRemoveCPU.SelectedEvent += OnButtonSelected;
			
			bNavNext = transform.Find("Navigation/Anchor/Nav_Next").gameObject.GetComponent<UI_Button>();
			bNavNext.SelectedEvent += OnButtonSelected;
		}
		
		private void NavigationStart()
		{
			// Listeners are added here instead of in Awake. Each lambda uses a field that
			// NavigationAwake has already filled.
			bNavBack.onClick.AddListener(() => { NavBackHandler(bNavBack); } );
			bNavAddCPU.onClick.AddListener(() => { NavAddCPUHandler(bNavAddCPU); } );
			bNavRemoveCPU.onClick.AddListener(() => { NavRemoveCPUHandler(bNavRemoveCPU); } );
			bNavNext.onClick.AddListener(() => { ButtonNextHandler(bNavNext); } );
		}
		
		private void NavBackHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
			// Going back shuts networking down instead of switching menu state directly.
			NetworkManager.NetworkingShutdown();
		}
		
		private void NavAddCPUHandler(Button target)
		{
			NavAddCPU();
		}
		
		private void NavRemoveCPUHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
			RemoveCPU();
		}
		
		private void ButtonNextHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
			MenuManager.AbsStateSwitcher(MenuAbsState.MatchOptions);
		}
		
		private void NavAddCPU()
		{
			AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
			AddCPU();
		}
		
		private void AddCPU()
		{
			// Six is the slot limit. At six players the request is dropped, though NavAddCPU has
			// already played the select sound.
			if(LobbyPlayerRegistry.instance.state.lobbyPlayerCount < 6)
			{
				LobbyPlayerToken token = new LobbyPlayerToken();
				token.isLocalGamePlayer = true;
				// CPU players all carry local id 0 and are told apart from humans by isAI.
				token.playerLocalId = 0;
				token.isAI = true;
				BoltNetwork.Instantiate(BoltPrefabs.LobbyPlayer, token);
			}
		}
		
		/// <summary>
		/// Removes only the CPU in the lowest filled slot. For example, with CPUs in slots 2 and 4,
		/// slot 2 is removed and the loop stops.
		/// </summary>
		private void RemoveCPU()
		{
			for(int i = 0; i < 6; i++)
			{
				if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
				{
					if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().token.isAI)
					{
						LobbyPlayerRegistry.RemoveLobbyPlayer(i);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true as soon as any filled slot holds an AI token. Empty slots are skipped
		/// before their entity is read.
		/// </summary>
		public bool DetectAI()
		{
			for(int i = 0; i < 6; i++)
			{
				if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
				{
					if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().token.isAI)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Same scan as RemoveCPU but without the break, so every CPU slot is cleared in one pass.
		/// </summary>
		public void RemoveCPUAll()
		{
			for(int i = 0; i < 6; i++)
			{
				if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
				{
					if(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().token.isAI)
					{
						LobbyPlayerRegistry.RemoveLobbyPlayer(i);
					}
				}
			}
		}
		#endregion
	}
}
