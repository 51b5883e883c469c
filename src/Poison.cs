/*
 * Poison counts the poison clouds overlapping this object. The first entry raises PoisonEnterEvent
 * and starts a repeating damage tick, and the last exit stops that tick and raises
 * PoisonExitEvent. While it runs, the tick raises PoisonDamageEvent every damageRate seconds with
 * the latest attacker's id.
 */
using System.Collections;
using UnityEngine;

namespace balmy
{
    public class Poison : MonoBehaviour, IPoisonable
    {
        public delegate void PoisonDelegate();
        public delegate void PoisonDamageDelegate(int _attackerMatchId);
        /// <summary>
        /// The empty delegate defaults let these events be invoked without null checks.
        /// </summary>
        public PoisonDelegate PoisonEnterEvent = delegate { };
        public PoisonDelegate PoisonExitEvent = delegate { };
        public PoisonDamageDelegate PoisonDamageEvent = delegate { };

        [System.NonSerialized] public float damageRate = 1f;

        private int poisonCount = 0; // overlapping poison clouds
        private int attackerMatchId = -1;
        private Coroutine poisonRoutine;

        public void PoisonEnter(int _attackerMatchId)
        {
            // The latest cloud entered sets the attacker for all later ticks, even while older
            // clouds still overlap.
            attackerMatchId = _attackerMatchId;
            poisonCount++;
            if (poisonCount == 1)
            {
                PoisonEnterEvent();
                poisonRoutine = StartCoroutine(PoisonRoutine());
            }
        }

        public void PoisonExit()
        {
            if (poisonCount == 0 || this == null) // this == null: its object is gone (a dead player at round cleanup)
            {
                return;
            }
            poisonCount--;
            if (poisonCount == 0)
            {
                StopCoroutine(poisonRoutine);
                PoisonExitEvent();
            }
        }

        private IEnumerator PoisonRoutine()
        {
            while (true)
            {
                // The first damage comes only after a full wait; because damageRate is read on
                // every loop, a change applies from the next tick on.
                yield return new WaitForSeconds(damageRate);
                PoisonDamageEvent(attackerMatchId);
            }
        }
    }
}
