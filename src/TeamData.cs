/*
 * Holds a team's colour and name, both set once by the constructor.
 */
using UnityEngine;

namespace balmy
{
    public class TeamData
    {
        public Color teamColor;
        public string teamName;

        public TeamData(Color _teamColor, string _teamName)
        {
            teamColor = _teamColor;
            teamName = _teamName;
        }
    }
}
