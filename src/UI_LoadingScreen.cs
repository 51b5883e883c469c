using System.Collections;
using UnityEngine;

namespace balmy
{
    public class UI_LoadingScreen : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_LoadingScreen instance;

        private GameObject panel;

        private void Awake()
        {
            instance = this;
            panel = transform.Find("Panel").gameObject;
        }

        // Shows or hides the loading screen after _delay seconds (at once for 0); a later call overrides a pending one.
        public void DisplayLoadingScreen(bool _show, float _delay)
        {
            StopAllCoroutines();
            StartCoroutine(DisplayLoadingScreenRoutine(_show, _delay));
        }

        private IEnumerator DisplayLoadingScreenRoutine(bool _show, float _delay)
        {
            if (_delay > 0f)
                yield return new WaitForSeconds(_delay);

            panel.SetActive(_show);
        }
    }
}
