/*
 * Awake builds the six entries of the static indicators array and hides their arrows. Other code
 * fills in each entry's camera, target, player and permission. LateUpdate projects each target
 * through its camera and shows the arrow only when the target falls outside the screen. An entry
 * that is not allowed, or lacks a camera or target, hides its arrow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    // One arrow per player (children Arrow0..Arrow5): while a player is allowed an indicator and is off its
    // camera's screen, the arrow sits at the nearest screen edge, points at the player and takes the team colour.
    public class UI_OffScreenIndicatorManager : MonoBehaviour
    {
        public class Indicator
        {
            public bool allowIndicator;
            public Camera cam;
            public Transform targetTransform;
            public IPlayer targetIPlayer;
            public Image arrow;
        }

        /// <summary>
        /// Static and rebuilt in Awake, so entries set before a new manager wakes are replaced.
        /// </summary>
        [System.NonSerialized]
        public static Indicator[] indicators;

        private const float edgeMargin = 40f;

        private void Awake()
        {
            indicators = new Indicator[6];
            for (int i = 0; i < indicators.Length; i++)
            {
                indicators[i] = new Indicator();
                indicators[i].arrow = transform.Find("Arrow" + i).GetComponent<Image>();
                indicators[i].arrow.gameObject.SetActive(false);
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < indicators.Length; i++)
            {
                Indicator _indicator = indicators[i];
                bool _show = false;

                if (_indicator.allowIndicator && _indicator.cam != null && _indicator.targetTransform != null)
                {
                    Vector3 _screen = _indicator.cam.WorldToScreenPoint(_indicator.targetTransform.position);
                    // Compares screen pixels against the screen bounds, so a target exactly on an
                    // edge counts as on screen.
                    _show = _screen.x < 0f || _screen.x > Screen.width || _screen.y < 0f || _screen.y > Screen.height;

                    if (_show)
                    {
                        // Angle of the target from the screen centre: a target straight above the
                        // centre gives 90 degrees, one straight to the right gives 0.
                        float _angle = Mathf.Atan2(_screen.y - Screen.height * 0.5f, _screen.x - Screen.width * 0.5f) * Mathf.Rad2Deg;

                        // Clamped into a 40-pixel margin. On a 1920x1080 screen, a target at
                        // (2500,500) puts the arrow at (1880,500).
                        _indicator.arrow.transform.position = new Vector3(Mathf.Clamp(_screen.x, edgeMargin, Screen.width - edgeMargin), Mathf.Clamp(_screen.y, edgeMargin, Screen.height - edgeMargin), 0f);
                        _indicator.arrow.transform.rotation = Quaternion.Euler(0f, 0f, _angle);
                        // targetIPlayer must be set whenever the arrow is shown; its team id
                        // indexes the colour table.
                        _indicator.arrow.color = BomsyData.teamData[_indicator.targetIPlayer.GetTeamId()].teamColor;
                    }
                }

                _indicator.arrow.gameObject.SetActive(_show);
            }
        }
    }
}
