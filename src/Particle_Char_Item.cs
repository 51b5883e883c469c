/*
 * Tints every renderer under this object, including inactive ones, by setting the tint color
 * property on each renderer's material.
 */
using UnityEngine;

namespace balmy
{
    public class Particle_Char_Item : MonoBehaviour
    {
        private Renderer[] renderers;

        private void Awake()
        {
            renderers = GetComponentsInChildren<Renderer>(true);
        }

        public void SetColor(Color _color)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                // Renderer.material hands out a per-renderer material instance, so the tint
                // changes only this object.
                renderers[i].material.SetColor(HashManager.hash_TintColor, _color);
            }
        }
    }
}
