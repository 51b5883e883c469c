/*
 * Awards round medals to teams at round end and adds them to each team's total. No score is given
 * once the time limit has run out. When only AI players remain, one random team among those with a
 * living AI gets the point. Otherwise each team with at least one living player gets one point,
 * kept within the medals still needed. Totals are then updated for six teams, and gameFinished is
 * set once any team reaches medalsForVictory.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace balmy
{
    public class GameManagerScore : MonoBehaviour
    {
        /// <summary>
        /// Reads and writes the shared GameManager state. scoreRound must be cleared with
        /// ResetScoreRound before each round, because it is added to, not assigned.
        /// </summary>
        public static void CalculateScore()
        {
            // scores are only calculated if the timelimit hasn't been reached
            if (!GameManagerTimer.timelimitOver)
            {
                //A list of scored teams
                List<int> teams = new List<int>();

                // Check players
                if (GameManagerPlayers.roundEndedWithJustAI)
                {
                    // Distinct team ids of living AI players. A team with several living AIs is
                    // listed once, so every such team has the same chance of winning.
                    List<int> teamIds = new List<int>();

                    for (int p = 0; p < GameManager.maxPlayers; p++)
                    {
                        if(LobbyPlayerRegistry.instance.state.lobbyPlayers[p].slotFilled)
                        {
                            if (LobbyPlayerRegistry.instance.state.lobbyPlayers[p].isAlive)
                            {
                                if (LobbyPlayerRegistry.instance.state.lobbyPlayers[p].entity.GetComponent<LobbyPlayer>().token.isAI)
                                {
                                    int _teamId = LobbyPlayerRegistry.lobbyPlayers[p].state.teamId;
                                    if(!teamIds.Contains(_teamId))
                                    {
                                        teamIds.Add(_teamId);
                                    }
                                }
                            }
                        }
                    }

                    // The integer overload of Random.Range excludes its maximum, so with 3 teams
                    // it picks index 0, 1 or 2.
                    int teamWon = Random.Range(0, teamIds.Count);
                    GameManager.instance.state.teamScore[teamIds[teamWon]].scoreRound += 1;
                }
                else
                {
                    for (int p = 0; p < GameManager.maxPlayers; p++)
                    {
                        // If slot is filled
                        if (LobbyPlayerRegistry.instance.state.lobbyPlayers[p].slotFilled)
                        {
                            // Check for player victory
                            // if the player is alive
                            if (LobbyPlayerRegistry.instance.state.lobbyPlayers[p].isAlive)
                            {
                                // get his team
                                int teamId = LobbyPlayerRegistry.lobbyPlayers[p].state.teamId;

                                // check if that team has been awarded already
                                if (!teams.Contains(teamId))
                                {
                                    // The teams list makes sure a team with several survivors
                                    // scores only once per round.
                                    GameManager.instance.state.teamScore[teamId].scoreRound += 1;
                                    teams.Add(teamId);

                                    // clamp round score so that the team got max score - 1
                                    int medalsForVictory = GameManager.instance.state.medalsForVictory;
                            
                                    int scoreTotalTeam = GameManager.instance.state.teamScore[teamId].scoreTotal;
                                    int scoreRoundTeam = GameManager.instance.state.teamScore[teamId].scoreRound;
                                    int scoreMinLeft = medalsForVictory - (scoreTotalTeam + scoreRoundTeam);
                                    // With medalsForVictory 5, scoreTotal 3 and scoreRound 1,
                                    // scoreMinLeft is 1, so the round score stays 1. scoreMin is
                                    // at least 1, so a team close to the target still gets a
                                    // point.
                                    int scoreMin = Mathf.Clamp(scoreMinLeft, 1, medalsForVictory);

                                    int scoreTeamRoundClamp = Mathf.Clamp(GameManager.instance.state.teamScore[teamId].scoreRound, 0, scoreMin);
                                    GameManager.instance.state.teamScore[teamId].scoreRound = scoreTeamRoundClamp;

                                    // Called once per scoring team, with the index of the first
                                    // living player found for that team and the elapsed round
                                    // time.
                                    StatsTracker.instance.AchLickitySplitDetection(GameManagerTimer.timer, p);
                                }
                            }
                        }
                    }
                }

                // Update total score
                for(int t = 0; t < 6; t++)
                {
                    // Adds the round score to the total for six teams, so teamScore needs at least
                    // six entries.
                    GameManager.instance.state.teamScore[t].scoreTotal += GameManager.instance.state.teamScore[t].scoreRound;
                }

                //Check if any team has scored enough to win the game
                for(int t = 0; t < 6; t++)
                {
                    // Only sets gameFinished to true and never clears it.
                    if (GameManager.instance.state.teamScore[t].scoreTotal >= GameManager.instance.state.medalsForVictory)
                    {
                        BomsyData.gameFinished = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the round score of all six teams; CalculateScore adds to these values.
        /// </summary>
        public static void ResetScoreRound()
        {
            for(int t = 0; t < 6; t++)
            {
                GameManager.instance.state.teamScore[t].scoreRound = 0;
            }
        }
    }
}
