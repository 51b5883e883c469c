/*
 * Freezes an entity for a fixed time and animates its material into and out of the frozen look.
 * StartFreeze runs a timed routine that raises the enter and start-effect hooks, counts down, then
 * raises stop-effect and, unless the entity died, exit; a repeat hit only resets the timer. The
 * client effect methods turn the animator off and lerp the material's freeze progress over half a
 * second, replacing any lerp still running. ClientStopFreeze cancels everything at once and resets
 * the look.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
    public class Freeze : MonoBehaviour, IFreezable
    {
        public delegate void FreezeDelegate();
        public delegate BoltEntity FreezeGetEntityDelegate();
        public FreezeDelegate FreezeEnterEvent = delegate { };
        public FreezeDelegate FreezeExitEvent = delegate { };
        public FreezeDelegate FreezeStartEffectEvent = delegate { };
        public FreezeDelegate FreezeStopEffectEvent = delegate { };
        /// <summary>
        /// Lets an owner supply its entity; with no handler, GetEntity falls back to this object's
        /// own BoltEntity.
        /// </summary>
        public FreezeGetEntityDelegate FreezeGetEntityEvent;

        [System.NonSerialized] public Animator animator;
        [System.NonSerialized] public Material material;
        /// <summary>
        /// Set from outside; when true, the end of a freeze skips FreezeExitEvent, and the thaw
        /// lerp leaves the animator off.
        /// </summary>
        [System.NonSerialized] public bool freezableDied = false;

        private const float freezeDuration = 1.75f; // same window as StatsTracker's frozen-kill check
        /// <summary>
        /// Seconds left; StartFreeze resets it to 1.75, so a second hit 1 second in gives 1.75 more
        /// seconds, 2.75 in all.
        /// </summary>
        private float freezeTimer;
        private bool isInFreezeRoutine = false;
        private const float freezeLerpDuration = 0.5f;
        private Coroutine freezeEffectRoutine;
        private bool isInFreezeEffectRoutine = false;

        public BoltEntity GetEntity()
        {
            return FreezeGetEntityEvent != null ? FreezeGetEntityEvent() : GetComponent<BoltEntity>();
        }

        // run on the owner when IFreezableStartFreezeEvent targets this entity; a new hit restarts the time
        public void StartFreeze()
        {
            freezeTimer = freezeDuration;
            if (!isInFreezeRoutine)
            {
                StartCoroutine(FreezeRoutine());
            }
        }

        private IEnumerator FreezeRoutine()
        {
            isInFreezeRoutine = true;
            FreezeEnterEvent();
            FreezeStartEffectEvent();
            while (freezeTimer > 0f)
            {
                freezeTimer -= Time.deltaTime;
                yield return null;
            }
            FreezeStopEffectEvent();
            if (!freezableDied)
            {
                FreezeExitEvent();
            }
            isInFreezeRoutine = false;
        }

        public void ClientFreezeStartEffect()
        {
            animator.enabled = false;
            if (material != null)
            {
                StartFreezeEffectRoutine(true);
            }
        }

        // the owners that give no material (GamePlayer) run their own shader effect and enable their animator after it
        public void ClientFreezeStopEffect()
        {
            if (material != null)
            {
                StartFreezeEffectRoutine(false);
            }
        }

        private void StartFreezeEffectRoutine(bool _freeze)
        {
            // The running lerp is stopped first so two routines never write the freeze progress at
            // once; the new one starts from 0 or 1, not from where the old one stopped.
            if (isInFreezeEffectRoutine)
            {
                StopCoroutine(freezeEffectRoutine);
            }
            freezeEffectRoutine = StartCoroutine(FreezeEffectRoutine(_freeze));
        }

        private IEnumerator FreezeEffectRoutine(bool _freeze)
        {
            isInFreezeEffectRoutine = true;
            float _time = 0f;
            while (_time < freezeLerpDuration)
            {
                // Progress climbs from 0 to 1 when freezing and falls from 1 to 0 when thawing;
                // 0.25 seconds in, it is 0.5 either way.
                material.SetFloat(HashManager.hash_FreezeProgress, _freeze ? _time / freezeLerpDuration : 1f - _time / freezeLerpDuration);
                _time += Time.deltaTime;
                yield return null;
            }
            material.SetFloat(HashManager.hash_FreezeProgress, _freeze ? 1f : 0f);
            if (!_freeze && !freezableDied)
            {
                animator.enabled = true;
            }
            isInFreezeEffectRoutine = false;
        }

        public void ClientStopFreeze()
        {
            // This also stops the timer routine, so neither FreezeStopEffectEvent nor
            // FreezeExitEvent fires for the freeze it cuts short.
            StopAllCoroutines();
            isInFreezeRoutine = false;
            isInFreezeEffectRoutine = false;
            animator.enabled = true;
            if (material != null)
            {
                material.SetFloat(HashManager.hash_FreezeProgress, 0f);
            }
        }

        // coroutines die with the object
        private void OnDisable()
        {
            isInFreezeRoutine = false;
            isInFreezeEffectRoutine = false;
        }
    }
}
