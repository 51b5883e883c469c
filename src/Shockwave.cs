/*
 * Grows this object's uniform scale from zero to twice _radius over _expandTime while fading its
 * material colour's alpha to zero, then deactivates the object. Init starts one coroutine per
 * call, which drives both the scale and the colour.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
    public class Shockwave : MonoBehaviour
    {
        private Material mat;

        private void Awake()
        {
            // Renderer.material gives this object its own material instance, so the colour changes
            // affect only this shockwave.
            mat = GetComponent<Renderer>().material;
        }

        // isWave: the ring expands first and fades after; otherwise it fades while it expands
        public void Init(float _radius, float _expandTime, float _fadeTime, bool isWave, Color _color)
        {
            StartCoroutine(ShockwaveRoutine(_radius, _expandTime, _fadeTime, isWave, _color));
        }

        private IEnumerator ShockwaveRoutine(float _radius, float _expandTime, float _fadeTime, bool _isWave, Color _color)
        {
            // In wave mode the fade starts once expansion ends; otherwise it starts at time zero.
            float _fadeStart = _isWave ? _expandTime : 0f;
            float _alpha = _color.a;
            float _time = 0f;
            // The loop runs until both the expansion and the fade have finished. For example, wave
            // mode with expand 0.5 and fade 0.3 runs until 0.8; otherwise it runs until the larger
            // of the two times.
            while (_time < _fadeStart + _fadeTime || _time < _expandTime)
            {
                float _scale = Mathf.Lerp(0f, _radius * 2f, _time / _expandTime);
                transform.localScale = new Vector3(_scale, _scale, _scale);
                // Mathf.Lerp clamps its factor to the range 0 to 1. Before _fadeStart the factor
                // is negative, so the alpha stays at its original value.
                _color.a = Mathf.Lerp(_alpha, 0f, (_time - _fadeStart) / _fadeTime);
                mat.SetColor(HashManager.hash_Color, _color);
                _time += Time.deltaTime;
                yield return null;
            }
            RePool();
        }

        private void RePool()
        {
            gameObject.SetActive(false);
        }
    }
}
