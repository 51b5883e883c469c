/*
 * Lets one lobby player step between team 0, a random choice (5) and team 3, using either
 * on-screen arrow buttons or controller slider inputs. Both input paths call Left and Right. These
 * read the player's current team from their LobbyPlayer state and pass the next choice to
 * UI_GameModeTeamSelection.SetPlayerTeam. Init must supply the match id and local controller index
 * before the first fixed step reads input. SetTag and SetColor only restyle the row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

namespace balmy
{
    public class UI_PlayerTeamSelector : MonoBehaviour
    {
        private Text tTag;

        private Image panel;

        private Button bLeft;

        private Button bRight;

        /// <summary>
        /// From left to right, the three choices run 0, 5, 3. Because the ids are not adjacent,
        /// stepping uses a switch rather than arithmetic.
        /// </summary>
        private const int rTeamId = 0;
        
        private const int bTeamId = 3;

        private const int randomTeamId = 5;

        /// <summary>
        /// Index into the lobby player list; this row changes that player's team.
        /// </summary>
        private int playerMatchId;

        /// <summary>
        /// Index into ControllerManager.rewiredPlayers; that controller's slider input moves this
        /// selector.
        /// </summary>
        private int playerLocalId;

        #region Init
        private void Awake()
        {
            tTag = this.transform.Find( "T_Tag" ).GetComponent<Text>();
            panel = this.GetComponent<Image>();

            this.InputAwake();
        }

        private void Start()
        {
            this.InputStart();
        }


        private void FixedUpdate()
        {
            this.InputFixedUpdate();
        }


        public void Init( int _playerMatchId, int _playerLocalId )
        {
            playerMatchId = _playerMatchId;
            playerLocalId = _playerLocalId;
        }

        private void InputAwake()
        {
            bLeft = this.transform.Find( "B_Left" ).GetComponent<Button>();
            bRight = this.transform.Find( "B_Right" ).GetComponent<Button>();
        }

        /// <summary>
        /// Listeners are added in Start, after Awake has found both buttons.
        /// </summary>
        private void InputStart()
        {
            bLeft.onClick.AddListener( () => { BLeftHandler( bLeft ); } );
            bRight.onClick.AddListener( () => { BRightHandler( bRight ); } );
        }

        private void InputFixedUpdate()
        {
            // Polled on the fixed step. A controller press takes the same path as a button click.
            if (ControllerManager.rewiredPlayers[playerLocalId].GetButtonDown( "SliderLeft" ))
            { Left(); }

            if (ControllerManager.rewiredPlayers[playerLocalId].GetButtonDown( "SliderRight" ))
            { Right(); }
        }
        #endregion

        #region Action Handlers
        private void BLeftHandler( Button target )
        {
            Left();
        }

        private void BRightHandler( Button target )
        {
            Right();
        }

        private void Left()
        {
            // The team is read fresh from lobby state on every press, so the row follows changes
            // made elsewhere.
            switch (LobbyPlayerRegistry.instance.state.lobbyPlayers[playerMatchId].entity.GetComponent<LobbyPlayer>().state.teamId)
            {
                // Already at the left end, so nothing happens and no sound plays.
                case UI_PlayerTeamSelector.rTeamId:
                    break;
                case UI_PlayerTeamSelector.randomTeamId:
                    AudioManager.instance.PlaySFX( "sfx/UI_Scroll", this.gameObject );
                    UI_GameModeTeamSelection.SetPlayerTeam( playerMatchId, UI_PlayerTeamSelector.rTeamId );

                    break;
                case UI_PlayerTeamSelector.bTeamId:
                    AudioManager.instance.PlaySFX( "sfx/UI_Scroll", this.gameObject );
                    // A left step from team 3 lands on the random choice, not on team 0.
                    UI_GameModeTeamSelection.SetPlayerTeam( playerMatchId, UI_PlayerTeamSelector.randomTeamId );

                    break;
            }
        }

        private void Right()
        {
            // Any team id other than 0, 5 or 3 matches no case and is left unchanged.
            switch (LobbyPlayerRegistry.instance.state.lobbyPlayers[playerMatchId].entity.GetComponent<LobbyPlayer>().state.teamId)
            {
                case UI_PlayerTeamSelector.rTeamId:
                    AudioManager.instance.PlaySFX( "sfx/UI_Scroll", this.gameObject );
                    UI_GameModeTeamSelection.SetPlayerTeam( playerMatchId, UI_PlayerTeamSelector.randomTeamId );

                    break;
                case UI_PlayerTeamSelector.randomTeamId:
                    AudioManager.instance.PlaySFX( "sfx/UI_Scroll", this.gameObject );
                    UI_GameModeTeamSelection.SetPlayerTeam( playerMatchId, UI_PlayerTeamSelector.bTeamId );
                    
                    break;
                // Already at the right end, so a further step does nothing.
                case UI_PlayerTeamSelector.bTeamId:
                    break;
            }
        }
        #endregion

        public void SetTag( string _text )
        {
            this.tTag.text = _text;
        }

        public void SetColor( Color _color )
        {
            this.panel.color = _color;
        }
    }
}
