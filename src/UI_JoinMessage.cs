/*
 * Pulses the alpha of the first child Text while the object is active: enabling restarts an
 * endless coroutine that samples pulseCurve, and disabling stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace balmy
{
    public class UI_JoinMessage : MonoBehaviour
    {
        private Text textJoin;
        [SerializeField] private AnimationCurve pulseCurve;

        private Coroutine animateTextRoutine;
        private bool isInAnimateTextRoutine;


        private void Awake()
        {
            textJoin = GetComponentInChildren<Text>();
        }

        private void OnEnable()
        {
            // A leftover run is stopped before restarting, so only one loop writes the color.
            if (isInAnimateTextRoutine)
            {
                StopCoroutine(animateTextRoutine);
                isInAnimateTextRoutine = false;
            }

            animateTextRoutine = StartCoroutine(AnimateTextRoutine());
        }

        private void OnDisable()
        {
            if (isInAnimateTextRoutine)
            {
                StopCoroutine(animateTextRoutine);
                isInAnimateTextRoutine = false;
            }
        }


        /// <summary>
        /// The timer wraps to 0 after 2 s, so pulseCurve is sampled only on 0..2 seconds and the
        /// pulse repeats every 2 s; the RGB stays fixed and only alpha follows the curve.
        /// </summary>
        private IEnumerator AnimateTextRoutine()
        {
            isInAnimateTextRoutine = true;

            var _timer = 0f;
            var _curveLength = 2f;
            while (true)
            {
                var _curveValue = pulseCurve.Evaluate(_timer);
                textJoin.color = new Color(1, 0.996f, 0.988f, _curveValue);
                _timer += Time.deltaTime;
                if (_timer >= _curveLength)
                {
                    _timer = 0f;
                }
                yield return null;
            }

        }
    }
}
