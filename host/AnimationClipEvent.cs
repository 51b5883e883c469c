// Stands in for an animation clip's event (an asset missing from the project): while the object's Animator is
// enabled, the clip loops every `interval` seconds and calls `function` (a method with no argument) on the object's
// scripts at each loop, as Unity's animation events do (e.g. Desert_SandWorm.WormWalkEvent, one worm step a cycle).
using System;
using System.Reflection;
using UnityEngine;

namespace balmy.Host
{
    public class AnimationClipEvent : MonoBehaviour
    {
        public string function;
        public float interval = 1f;

        Animator animator;
        float time;

        void Awake() { animator = GetComponent<Animator>(); }

        void Update()
        {
            if (animator == null || !animator.enabled) return;
            time += Time.deltaTime;
            if (time < interval) return;
            time -= interval;
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = script.GetType().GetMethod(function, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method != null) method.Invoke(script, null);
            }
        }
    }
}
