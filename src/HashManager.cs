/*
 * Caches integer ids for shader properties and animator parameters, so materials and animators are
 * set by id instead of by string. The values are computed once when the static class is first
 * used, and code such as Freeze passes them to Material.SetFloat.
 */
using UnityEngine;

namespace balmy
{
    public static class HashManager
    {
        // Material properties
        [System.NonSerialized] public static int hash_Color = Shader.PropertyToID("_Color");
        /// <summary>
        /// Each string must match the shader's property name exactly, leading underscore included;
        /// an id for a name the shader lacks has no visible effect when set.
        /// </summary>
        [System.NonSerialized] public static int hash_EmptyColor = Shader.PropertyToID("_EmptyColor");
        [System.NonSerialized] public static int hash_FillColor = Shader.PropertyToID("_FillColor");
        [System.NonSerialized] public static int hash_Progress = Shader.PropertyToID("_Progress");
        [System.NonSerialized] public static int hash_Opacity = Shader.PropertyToID("_Opacity");
        [System.NonSerialized] public static int hash_DamageEffectStrength = Shader.PropertyToID("_DamageEffectStrength");
        [System.NonSerialized] public static int hash_DamageProgress = Shader.PropertyToID("_DamageProgress");
        [System.NonSerialized] public static int hash_DisintegrateProgress = Shader.PropertyToID("_DisintegrateProgress");
        [System.NonSerialized] public static int hash_EffectBandColor = Shader.PropertyToID("_EffectBandColor");
        [System.NonSerialized] public static int hash_EffectBandEmissiveMultiplier = Shader.PropertyToID("_EffectBandEmissiveMultiplier");
        [System.NonSerialized] public static int hash_EffectBandProgress = Shader.PropertyToID("_EffectBandProgress");
        [System.NonSerialized] public static int hash_EffectBaseColor = Shader.PropertyToID("_EffectBaseColor");
        [System.NonSerialized] public static int hash_EffectEmissiveMultiplier = Shader.PropertyToID("_EffectEmissiveMultiplier");
        [System.NonSerialized] public static int hash_EffectFresnelColor = Shader.PropertyToID("_EffectFresnelColor");
        [System.NonSerialized] public static int hash_EffectStrength = Shader.PropertyToID("_EffectStrength");
        /// <summary>
        /// Freeze lerps this between 0 and 1 over half a second.
        /// </summary>
        [System.NonSerialized] public static int hash_FreezeProgress = Shader.PropertyToID("_FreezeProgress");
        [System.NonSerialized] public static int hash_OpacityClip = Shader.PropertyToID("_OpacityClip");
        [System.NonSerialized] public static int hash_OutlineColor = Shader.PropertyToID("_OutlineColor");
        [System.NonSerialized] public static int hash_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        [System.NonSerialized] public static int hash_TintColor = Shader.PropertyToID("_TintColor");

        // Animator triggers (set by GamePlayer.AnimatorAwake)
        [System.NonSerialized] public static int hash_wallSlideStart = Animator.StringToHash("wallSlide");
        /// <summary>
        /// The field above, hash_wallSlideStart, hashes "wallSlide"; these strings, not the field
        /// names, must match the animator's parameters.
        /// </summary>
        [System.NonSerialized] public static int hash_wallSlideEnd = Animator.StringToHash("wallSlideEnd");
        [System.NonSerialized] public static int hash_wormhole = Animator.StringToHash("wormhole");
        [System.NonSerialized] public static int hash_wormholeEnd = Animator.StringToHash("wormholeEnd");
    }
}
