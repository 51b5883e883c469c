/*
 * InitScoreboard builds the rows once per match. SetScoreboardEnabled refreshes the medals and
 * player tags each time the board is shown, and starts the timer only on the server. Four parallel
 * lists link rows to data: teamIds[i] is the team of teamScores[i], and teamPlayerIds[j] is the
 * lobby slot of teamPlayers[j]. Hiding the board stops a pending timer, so a board closed early
 * does not change the game state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // The board between rounds: a UI_TeamScore row per team in the match, with its players (UI_TeamPlayer)
    // and a medal per point needed for victory, the ones won so far lit. After scoreboardDuration seconds
    // the server moves the match on: to the Winnerboard once a team has won, else to the next PreRound.
    public class UI_Scoreboard : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_Scoreboard instance;

        private const float scoreboardDuration = 5f;

        /// <summary>
        /// Tints for won and open medals.
        /// </summary>
        private static readonly Color medalWonColor = new Color(1f, 0.8f, 0.2f);
        private static readonly Color medalOpenColor = new Color(0.3f, 0.3f, 0.3f);

        private GameObject panel;
        private Transform teamContainer;

        private List<int> teamIds = new List<int>();
        private List<UI_TeamScore> teamScores = new List<UI_TeamScore>();
        private List<UI_TeamPlayer> teamPlayers = new List<UI_TeamPlayer>();
        private List<int> teamPlayerIds = new List<int>();

        private void Awake()
        {
            instance = this;

            panel = transform.Find("Panel").gameObject;
            teamContainer = transform.Find("Panel/Teams");
        }

        // Builds the rows for the teams of this match (called once the teams are set, at PreMatch).
        public void InitScoreboard()
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the container is fine.
            foreach (Transform _row in teamContainer)
                Destroy(_row.gameObject);

            teamIds.Clear();
            teamScores.Clear();
            teamPlayers.Clear();
            teamPlayerIds.Clear();

            // Loops over every team index in the score array. A team with no filled slot gets no
            // row, so teamIds can skip values.
            for (int t = 0; t < GameManager.instance.state.teamScore.Length; t++)
            {
                UI_TeamScore _teamScore = null;

                for (int p = 0; p < LobbyPlayerRegistry.lobbyPlayers.Length; p++)
                {
                    // A slot counts for team t only if it is filled and its team id equals t.
                    if (!LobbyPlayerRegistry.instance.state.lobbyPlayers[p].slotFilled || LobbyPlayerRegistry.lobbyPlayers[p].state.teamId != t)
                        continue;

                    // The row is created lazily at the team's first player, so each team gets at
                    // most one row.
                    if (_teamScore == null)
                    {
                        _teamScore = ((GameObject)Instantiate(Resources.Load("prefabs/ui/UI_TeamScore"))).GetComponent<UI_TeamScore>();
                        _teamScore.transform.SetParent(teamContainer, false);
                        _teamScore.panelBackground.color = BomsyData.teamData[t].teamColor;

                        // One medal image per point needed; for example, medalsForVictory 3 gives
                        // three medals.
                        for (int m = 0; m < GameManager.instance.state.medalsForVictory; m++)
                            ((GameObject)Instantiate(Resources.Load("prefabs/ui/UI_Medal"))).transform.SetParent(_teamScore.panelMedals.transform, false);

                        teamIds.Add(t);
                        teamScores.Add(_teamScore);
                    }

                    UI_TeamPlayer _teamPlayer = ((GameObject)Instantiate(Resources.Load("prefabs/ui/UI_TeamPlayer"))).GetComponent<UI_TeamPlayer>();
                    _teamPlayer.transform.SetParent(_teamScore.panelTags.transform, false);

                    teamPlayers.Add(_teamPlayer);
                    teamPlayerIds.Add(p);
                }
            }
        }

        public void SetScoreboardEnabled(bool _enabled)
        {
            panel.SetActive(_enabled);

            if (_enabled)
            {
                UpdateScores();

                if (BoltNetwork.isServer)
                    StartCoroutine(ScoreboardRoutine());
            }
            else
            {
                StopAllCoroutines();
            }
        }

        private void UpdateScores()
        {
            for (int i = 0; i < teamScores.Count; i++)
            {
                int _scoreTotal = GameManager.instance.state.teamScore[teamIds[i]].scoreTotal;
                Transform _medals = teamScores[i].panelMedals.transform;

                // Medals with an index below the score are lit. A score of 2 with three medals
                // lights medals 0 and 1, and a score above the medal count lights them all.
                for (int m = 0; m < _medals.childCount; m++)
                    _medals.GetChild(m).GetComponent<Image>().color = m < _scoreTotal ? medalWonColor : medalOpenColor;
            }

            for (int i = 0; i < teamPlayers.Count; i++)
                teamPlayers[i].Init(teamPlayerIds[i]);
        }

        private IEnumerator ScoreboardRoutine()
        {
            yield return new WaitForSeconds(scoreboardDuration);

            // BomsyData.gameFinished alone chooses between the Winnerboard and another PreRound.
            GameManager.instance.SetGameState(BomsyData.gameFinished ? GameState.Winnerboard : GameState.PreRound);
        }
    }
}
