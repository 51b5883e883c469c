/*
 * Runs the team selection page of the local lobby, where each of up to six lobby players moves a
 * selector between a red column, a blue column and a middle random column. When the page is
 * enabled, a selector is built under the random slot of every filled lobby slot, and a teamId
 * callback is registered on each lobby player's networked state. Players this peer owns are then
 * reset to the random team. Every teamId change re-parents and recolours the selectors and
 * recounts team sizes. SetPlayerTeam uses those counts to cap red and blue at three players.
 * Moving forward first deals the random-team players out to red and blue through network events,
 * then switches the menu state.
 */
using Bolt;

using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

namespace balmy
{
    public class UI_GameModeTeamSelection : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it refers to the most recently awoken page.
        /// </summary>
        public static UI_GameModeTeamSelection instance;

        // these transforms are for the selection of slot by the people controlling the characters
        private UnityEngine.Transform[] rSlots = new UnityEngine.Transform[6];
        /// <summary>
        /// The three slot arrays are indexed by player match index, so player i always sits in row
        /// i of whichever column its team maps to.
        /// </summary>
        private UnityEngine.Transform[] bSlots = new UnityEngine.Transform[6];
        /// <summary>
        /// Row i of the middle column, where a player's selector is parked while its team is the
        /// random one.
        /// </summary>
        private UnityEngine.Transform[] randomSlots = new UnityEngine.Transform[6];
        /// <summary>
        /// Team ids are compared against the networked teamId, and they index BomsyData.teamData
        /// for the colours of red (0) and blue (3).
        /// </summary>
        private const int rTeamId = 0;
        private const int bTeamId = 3;
        private const int randomTeamId = 5;

        [UnityEngine.SerializeField]
        private UnityEngine.Color randomColor;

        /// <summary>
        /// Starts as an empty lambda so it can be invoked without a null check.
        /// </summary>
        public SetTeamDelegate SetTeamEvent = (a, b) => { };
        public delegate void SetTeamDelegate(int _playerMatchId, int _teamId);

        private UI_Button bNavBack;
        private UI_Button bNavNext;

        private UnityEngine.UI.Image[] rIndicator = new UnityEngine.UI.Image[teamLimitMax];
        private UnityEngine.UI.Image[] bIndicator = new UnityEngine.UI.Image[teamLimitMax];
        private const int teamLimitMax = 3;
        /// <summary>
        /// Static so that the static SetPlayerTeam can read them. They are only as fresh as the
        /// last IndicatorRefresh or RandomizeTeams pass.
        /// </summary>
        private static int rSlotsFilled;
        private static int bSlotsFilled;

        [UnityEngine.SerializeField]
        private UnityEngine.Color rIndicatorColor;

        [UnityEngine.SerializeField]
        private UnityEngine.Color bIndicatorColor;

        private UnityEngine.GameObject[] selectorObjects = new UnityEngine.GameObject[6];
        private UI_PlayerTeamSelector[] selectorScripts = new UI_PlayerTeamSelector[6];

        private void Awake()
        {
            // Every lookup below uses fixed child paths, so renaming objects in the page hierarchy
            // makes Find return null here.
            instance = this;

            // navbuttons
            NavigationAwake();

            for (int i = 0; i < 6; i++)
            {
                // populate the transform array of the assoiciated team slots for each characters control block
                rSlots[i] = transform.Find("Panel_Main/Panel_Content/Panel_Left/SlotContainer/Slot" + i);
                bSlots[i] = transform.Find("Panel_Main/Panel_Content/Panel_Right/SlotContainer/Slot" + i);
                randomSlots[i] = transform.Find("Panel_Main/Panel_Content/Panel_Mid/SlotContainer/Slot" + i);
            }

            // awakens the indicators on start of the teamselection page
            IndicatorAwake();
        }

        private void OnEnable()
        {
            // awakens the character selectors on start of team selection page
            SelectorOnEnable();
            // The order matters: selectors must exist before callbacks can move them, and
            // callbacks are registered before the teamId reset below so PlayerTeamChanged can pick
            // up that change.
            SelectorStart();

            for (int i = 0; i < 6; i++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    // Only the owning peer writes its own players' team, so each peer resets only
                    // the players it controls to random.
                    if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().GetComponent<BoltEntity>().isOwner)
                    {
                        LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.teamId = randomTeamId;
                    }
                }
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < 6; i++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    // Unregisters the same callbacks SelectorStart added, checking each filled
                    // slot, so a re-enabled page does not stack duplicate handlers.
                    LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.RemoveCallback("teamId", PlayerTeamChanged);
                }
            }
        }

        private void FixedUpdate()
        {
            InputFixedUpdate();
        }

        private void InputFixedUpdate()
        {
            // Every controller is polled, so any player can advance or go back. A press of both
            // buttons in one tick runs NavNext and then NavBack.
            for (int i = 0; i < ControllerManager.rewiredPlayers.Length; i++)
            {
                if (ControllerManager.rewiredPlayers[i].GetButtonDown("StartMenu"))
                {
                    NavNext();
                }

                if (ControllerManager.rewiredPlayers[i].GetButtonDown("Back"))
                {
                    NavBack();
                }
            }
        }

        private void NavigationAwake()
        {
            // populate and bind function to nav back button
            bNavBack = transform.Find("Navigation/Anchor/Nav_Back").GetComponent<UI_Button>();
            // The anonymous delegates capture the button fields; the handlers ignore the target
            // argument and just forward to the navigation methods.
            bNavBack.onClick.AddListener(delegate { BNavBackHandler(bNavBack); });

            // populate and bind function to nav next button
            bNavNext = transform.Find("Navigation/Anchor/Nav_Next").GetComponent<UI_Button>();
            bNavNext.onClick.AddListener(delegate { BNavNextHandler(bNavNext); });
        }

        private void BNavBackHandler(UnityEngine.UI.Button target)
        {
            NavBack();
        }

        private void BNavNextHandler(UnityEngine.UI.Button target)
        {
            NavNext();
        }

        private void NavBack()
        {
            // play a sfx on navigating backwards
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);

            // changing states via abstract state switcher
            MenuManager.AbsStateSwitcher(MenuAbsState.MatchOptions);

        }

        /// <summary>
        /// Teams are finalized before the state switch, so no player leaves this page still on the
        /// random team, unless the red and blue counts already exceed the checks below.
        /// </summary>
        private void NavNext()
        {
            // randomizes all the teams such that every team_random treatement characters recieves a team
            RandomizeTeams();

            // play a sfx on navigating forwards
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);

            // matching statements in order to determine what state to move to
            switch (GameManager.instance.state.gameMode)
            {
                // classic, treasureisland and drop mode all goes to the same state.
                case (int)GameMode.Classic:
                // Every listed mode currently leads to map selection. A game mode not listed here
                // still randomizes teams and plays the sound, but stays on this page.
                case (int)GameMode.TreasureIsland:
                case (int)GameMode.Drop:
                    MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobbyMapSelection);

                    break;

                // dodgebomb goes to this state
                case (int)GameMode.Dodgebomb:
                    MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobbyMapSelection);
                    break;
            }
        }

        private void IndicatorAwake()
        {
            // seting the indicator boxes at the top of the player selection page
            for (int i = 0; i < teamLimitMax; i++)
            {
                // Indicator i of a column lights up once at least i+1 players are on that team.
                rIndicator[i] = transform.Find("Panel_Main/Panel_Content/Panel_Left/SlotsIndicator/Slot" + i).GetComponent<UnityEngine.UI.Image>();
                bIndicator[i] = transform.Find("Panel_Main/Panel_Content/Panel_Right/SlotsIndicator/Slot" + i).GetComponent<UnityEngine.UI.Image>();
            }
        }

        /// <summary>
        /// Recounts red and blue players from the networked state and redraws the indicators. Its
        /// counts feed both the cap in SetPlayerTeam and the balancing in RandomizeTeams.
        /// </summary>
        private void IndicatorRefresh()
        {
            // resetting the counters
            rSlotsFilled = 0;
            bSlotsFilled = 0;

            int _teamId;

            for (int i = 0; i < 6; i++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    _teamId = LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.teamId;

                    // Players on the random team, or on any other id, count toward neither column.
                    if (_teamId == rTeamId)
                    {
                        rSlotsFilled++;
                    }
                    if (_teamId == bTeamId)
                    {
                        bSlotsFilled++;
                    }
                }
            }
            for (int i = 0; i < teamLimitMax; i++)
            {
                // sets all indicators to the empty color
                rIndicator[i].color = new UnityEngine.Color(rIndicatorColor.r, rIndicatorColor.g, rIndicatorColor.b, 0.2f);
                bIndicator[i].color = new UnityEngine.Color(bIndicatorColor.r, bIndicatorColor.g, bIndicatorColor.b, 0.2f);
            }
            // sets all indixators to the chosen colors
            for (int i = 0; i < UnityEngine.Mathf.Min(rSlotsFilled, teamLimitMax); i++)
            {
                rIndicator[i].color = new UnityEngine.Color(rIndicatorColor.r, rIndicatorColor.g, rIndicatorColor.b, 1f);
            }
            for (int i = 0; i < UnityEngine.Mathf.Min(bSlotsFilled, teamLimitMax); i++)
            {
                bIndicator[i].color = new UnityEngine.Color(bIndicatorColor.r, bIndicatorColor.g, bIndicatorColor.b, 1f);
            }

        }

        private void SelectorStart()
        {
            // add the selector function to each state registers player identifaciton
            for (int i = 0; i < 6; i++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.AddCallback("teamId", PlayerTeamChanged);
                }
            }
        }

        private void SelectorOnEnable()
        {
            // destroy all the objects if there is any when this page gets loaded
            for (int i = 0; i < selectorObjects.Length; i++)
            {
                // Clears selectors left from a previous visit so only one selector per player
                // exists after the rebuild.
                if (selectorObjects[i] != null)
                {
                    UnityEngine.Object.Destroy(selectorObjects[i]);
                }
            }

            for (int i = 0; i < 6; i++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    // instantiate controller selector prototype
                    selectorObjects[i] = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("prefabs/ui/UI_PlayerTeamSelector"), UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);

                    // get controller selector script
                    selectorScripts[i] = selectorObjects[i].GetComponent<UI_PlayerTeamSelector>();

                    // set parent to the random slot transform
                    selectorObjects[i].transform.SetParent(randomSlots[i], false);

                    // initialize the script
                    selectorScripts[i].Init(i, LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.playerLocalId);

                    // update the tag
                    selectorScripts[i].SetTag(LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.tag);

                    // update the color
                    selectorScripts[i].SetColor(randomColor);
                }
            }
        }

        /// <summary>
        /// Called with a match index and a requested team. It only writes state for entities this
        /// peer owns. Red and blue requests are silently dropped when the cached count is already
        /// three, and any other team id is ignored.
        /// </summary>
        public static void SetPlayerTeam(int _playerMatchId, int _teamId)
        {
            if (LobbyPlayerRegistry.instance.state.lobbyPlayers[_playerMatchId].entity.isOwner)
            {
                switch (_teamId)
                {
                    case rTeamId:
                        if (rSlotsFilled < teamLimitMax)
                        {
                            LobbyPlayerRegistry.instance.state.lobbyPlayers[_playerMatchId].entity.GetComponent<LobbyPlayer>().state.teamId = rTeamId;
                        }
                        break;

                    case randomTeamId:
                        LobbyPlayerRegistry.instance.state.lobbyPlayers[_playerMatchId].entity.GetComponent<LobbyPlayer>().state.teamId = randomTeamId;
                        break;

                    case bTeamId:
                        if (bSlotsFilled < teamLimitMax)
                        {
                            LobbyPlayerRegistry.instance.state.lobbyPlayers[_playerMatchId].entity.GetComponent<LobbyPlayer>().state.teamId = bTeamId;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fires on any single player's teamId change, but re-places every filled player's
        /// selector. This keeps all selectors consistent with the networked state, then refreshes
        /// the counts.
        /// </summary>
        private void PlayerTeamChanged()
        {
            for (int i = 0; i < 6; i++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    switch (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.teamId)
                    {
                        case rTeamId:
                            // SetParent with false keeps the prefab's local layout, so the
                            // selector snaps into the slot instead of keeping its old world
                            // position.
                            selectorObjects[i].transform.SetParent(rSlots[i], false);
                            selectorScripts[i].SetColor(BomsyData.teamData[rTeamId].teamColor);
                            break;

                        case randomTeamId:
                            selectorObjects[i].transform.SetParent(randomSlots[i], false);
                            selectorScripts[i].SetColor(randomColor);
                            break;

                        case bTeamId:
                            selectorObjects[i].transform.SetParent(bSlots[i], false);
                            selectorScripts[i].SetColor(BomsyData.teamData[bTeamId].teamColor);
                            break;
                    }
                }
            }

            IndicatorRefresh();
        }

        /// <summary>
        /// Works from fresh counts and increments them locally after each assignment, because
        /// SetLobbyPlayerTeamId only sends an event and does not change state immediately. For
        /// example, with red 1, blue 0 and three random players: the first goes to blue (1-1), the
        /// second is a coin flip, say red (2-1), and the third goes to blue (2-2).
        /// </summary>
        private void RandomizeTeams()
        {
            IndicatorRefresh();

            // list all ids of players in random slots
            List<int> listRandomPlayerId = new List<int>();
            for (int i = 0; i < 6; i++)
            {
                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled)
                {
                    if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].entity.GetComponent<LobbyPlayer>().state.teamId == randomTeamId)
                    {
                        listRandomPlayerId.Add(i);
                    }
                }
            }

            // shuffle the list
            listRandomPlayerId.Shuffle(new System.Random());

            // start filling the teams with players in random slots
            for (int i = 0; i < listRandomPlayerId.Count; i++)
            {
                int _playerMatchId = listRandomPlayerId[i];
                int _teamId = 0;

                // Once one side has three, every remaining random player is sent to the other
                // side.
                if (rSlotsFilled == teamLimitMax || bSlotsFilled == teamLimitMax)
                {
                    if (rSlotsFilled == teamLimitMax)
                    {
                        _teamId = bTeamId;
                        bSlotsFilled++;
                    }
                    else if (bSlotsFilled == teamLimitMax)
                    {
                        _teamId = rTeamId;
                        rSlotsFilled++;
                    }
                    SetLobbyPlayerTeamId(_playerMatchId, _teamId);
                    continue;
                }
                else if (rSlotsFilled != bSlotsFilled)
                {
                    // Unequal but not full: the smaller team gets the player.
                    _teamId = GetSmallestTeamId();

                    if (_teamId == rTeamId)
                    {
                        rSlotsFilled++;
                    }
                    else
                    {
                        bSlotsFilled++;
                    }

                    SetLobbyPlayerTeamId(_playerMatchId, _teamId);

                    continue;
                }
                else
                {
                    // Equal sizes: a coin flip decides, so repeated runs do not always favour one
                    // colour.
                    _teamId = GetRandomTeamId();
                    if (_teamId == rTeamId)
                    {
                        rSlotsFilled++;
                    }
                    else
                    {
                        bSlotsFilled++;
                    }
                    SetLobbyPlayerTeamId(_playerMatchId, _teamId);
                    continue;
                }
            }
        }

        private int GetRandomTeamId()
        {
            // The int overload of Range excludes the upper bound, so this yields 0 or 1 with equal
            // odds.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                return rTeamId;
            }
            else
            {
                return bTeamId;
            }
        }

        private int GetSmallestTeamId()
        {
            // A tie returns red, though RandomizeTeams only calls this when the counts differ.
            if (rSlotsFilled <= bSlotsFilled)
            {
                return rTeamId;
            }
            else
            {
                return bTeamId;
            }
        }

        /// <summary>
        /// Requests the change as a network event instead of writing LobbyPlayer state, so
        /// whichever side handles LobbyPlayerSetTeamEvent performs the actual teamId write.
        /// </summary>
        private void SetLobbyPlayerTeamId(int _playerMatchId, int _teamId)
        {
            LobbyPlayerSetTeamEvent _event = LobbyPlayerSetTeamEvent.Create();
            _event.playerMatchId = _playerMatchId;
            _event.teamId = _teamId;
            _event.Send();
        }
    }

}
