/*
 * Fills and times the end-of-match board. Enabling it adds a row and a 3D preview for every player
 * on a team whose total reached the medals needed, and on the server it starts a timed coroutine
 * that sets the game back to the lobby state. Disabling hides the panel and stops that timer but
 * keeps the created objects. Decommission destroys them, so it must run before the board is filled
 * again, or the rows pile up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // The board at the end of the match: the winning team's name and its players (UI_TeamPlayer, with a
    // preview of each rendered at PlayerPreviewPosition.Winnerboard). After winnerboardDuration seconds
    // the server takes everyone back to the lobby.
    public class UI_WinnerBoard : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_WinnerBoard instance;

        private const float winnerboardDuration = 8f;

        private GameObject panel;
        private Text tWinner;
        private Transform winnerContainer;

        private List<GameObject> winnerObjects = new List<GameObject>();

        private void Awake()
        {
            instance = this;

            panel = transform.Find("Panel").gameObject;
            tWinner = transform.Find("Panel/T_Winner").GetComponent<Text>();
            winnerContainer = transform.Find("Panel/Winners");
        }

        public void SetWinnerboardEnabled(bool _enabled)
        {
            panel.SetActive(_enabled);

            if (_enabled)
            {
                ShowWinners();

                // Only the server runs the timer that changes the game state.
                if (BoltNetwork.isServer)
                    StartCoroutine(WinnerboardRoutine());
            }
            else
            {
                // This cancels a pending return to the lobby if the board is hidden before the
                // duration ends.
                StopAllCoroutines();
            }
        }

        // The winners: every team that reached the medals for victory.
        private void ShowWinners()
        {
            List<string> _teamNames = new List<string>();

            for (int p = 0; p < LobbyPlayerRegistry.lobbyPlayers.Length; p++)
            {
                // Whether a slot is filled comes from the registry's networked state, while the
                // player itself comes from the static array at the same index.
                if (!LobbyPlayerRegistry.instance.state.lobbyPlayers[p].slotFilled)
                    continue;

                LobbyPlayer _lobbyPlayer = LobbyPlayerRegistry.lobbyPlayers[p];
                int _teamId = _lobbyPlayer.state.teamId;

                // A team wins when its total is at least medalsForVictory; several teams can reach
                // it, and each of their players gets a row.
                if (GameManager.instance.state.teamScore[_teamId].scoreTotal < GameManager.instance.state.medalsForVictory)
                    continue;

                // Each team name is kept once, however many of its players win, so two winning
                // teams read as "A & B WINS!".
                if (!_teamNames.Contains(BomsyData.teamData[_teamId].teamName))
                    _teamNames.Add(BomsyData.teamData[_teamId].teamName);

                GameObject _row = (GameObject)Instantiate(Resources.Load("prefabs/ui/UI_TeamPlayer"));
                _row.transform.SetParent(winnerContainer, false);
                _row.GetComponent<UI_TeamPlayer>().Init(p);
                winnerObjects.Add(_row);

                // Previews are turned 180 degrees about the vertical axis; AI players get the
                // drone prefab with its default look, and humans get their chosen body, headgear
                // and cannon.
                GameObject _preview = (GameObject)Instantiate(Resources.Load(_lobbyPlayer.token.isAI ? "prefabs/ui/UI_DronePreview" : "prefabs/ui/UI_PlayerPreview"), Vector3.zero, Quaternion.Euler(0, 180, 0));
                IPlayerPreview _previewScript = _preview.GetComponent<IPlayerPreview>();
                _previewScript.Init(PlayerPreviewPosition.Winnerboard, p, false, "idle");
                _previewScript.UpdateTeamColor(BomsyData.teamData[_teamId].teamColor);
                if (!_lobbyPlayer.token.isAI)
                {
                    _previewScript.UpdateSkinBody(_lobbyPlayer.state.skinBodyPath);
                    _previewScript.UpdateSkinHeadgear(_lobbyPlayer.state.skinHeadgearPath);
                    _previewScript.UpdateSkinCannon(true, _lobbyPlayer.state.skinCannonPath);
                }
                winnerObjects.Add(_preview);
            }

            // With no winning team the label reads just " WINS!".
            tWinner.text = string.Join(" & ", _teamNames) + " WINS!";
        }

        // Clears the winners away when the match is over.
        public void Decommission()
        {
            for (int i = 0; i < winnerObjects.Count; i++)
                Destroy(winnerObjects[i]);

            winnerObjects.Clear();
        }

        private IEnumerator WinnerboardRoutine()
        {
            yield return new WaitForSeconds(winnerboardDuration);

            GameManager.instance.SetGameState(GameState.Lobby);
        }
    }
}
