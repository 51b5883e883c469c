/*
 * Passes a deathline hit on to HitDeathlineEvent's subscribers; its empty default delegate lets it
 * fire when none are attached.
 */
using UnityEngine;

namespace balmy
{
    public class Deathlineable : MonoBehaviour, IDeathlineable
    {
        public delegate void HitDeathlineDelegate();
        public HitDeathlineDelegate HitDeathlineEvent = delegate { };

        public void HitDeathline()
        {
            HitDeathlineEvent();
        }
    }
}
