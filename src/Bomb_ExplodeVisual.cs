/*
 * A pooled explosion visual. Init scales it to the diameter and sets its colour. Each enable
 * restarts a coroutine that drives the material's "_Progress" from a curve for 0.2 s and then
 * deactivates the object to return it to the pool.
 */
namespace balmy
{
    using System.Collections;
    using UnityEngine;

    public class Bomb_ExplodeVisual : MonoBehaviour
    {
        public Renderer rend;
        private Material mat;
        public AnimationCurve expandInnerRadiusCurve;
        private Coroutine expandInnerRadius;
        private bool isInExpandInnerRadius;

        private void Awake()
        {
            this.mat = this.rend.material;
        }

        public void Init(float _radius, Color _color)
        {
            base.transform.localScale = new Vector3(_radius * 2f, _radius * 2f, _radius * 2f);
            this.mat.SetColor("_Colour", _color);
        }

        private IEnumerator ExpandInnerRadius()
        {
            this.isInExpandInnerRadius = true;
            float _timer = 0f;
            float _lerpTime = 0.2f;
            while (_timer < _lerpTime)
            {
                // The curve is sampled at elapsed seconds, so only its 0 to 0.2 range is used.
                float _curveValue = this.expandInnerRadiusCurve.Evaluate(_timer);
                this.mat.SetFloat("_Progress", _curveValue);
                _timer += Time.deltaTime;
                yield return null;
            }
            this.isInExpandInnerRadius = false;
            this.RePool();
        }

        private void OnEnable()
        {
            // Stops any unfinished run so a re-enabled object plays from the start.
            if (this.isInExpandInnerRadius)
            {
                base.StopCoroutine(this.expandInnerRadius);
            }
            this.expandInnerRadius = base.StartCoroutine(this.ExpandInnerRadius());
        }

        private void RePool()
        {
            base.gameObject.SetActive(false);
        }
    }
}
