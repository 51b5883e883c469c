/*
 * Caches its tag panel, medal panel and background image in Awake so other code can reach them,
 * while NonSerialized keeps these public fields out of Unity serialization and the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_TeamScore : MonoBehaviour
    {
        [System.NonSerialized]
        public GameObject panelTags;

        [System.NonSerialized]
        public GameObject panelMedals;

        [System.NonSerialized]
        public Image panelBackground;

        private void Awake()
        {
            panelTags = transform.Find("Panel_Tags").gameObject;
            panelMedals = transform.Find("Panel_Medals").gameObject;
            panelBackground = GetComponent<Image>();
        }
    }
}
