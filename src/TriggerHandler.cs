/*
 * Passes this object's trigger enter and exit callbacks on to whatever listeners are attached to
 * the two delegates.
 */
using UnityEngine;

namespace balmy
{
    public class TriggerHandler : MonoBehaviour
    {
        public delegate void TriggerDelegate(Collider _col);
        /// <summary>
        /// Starting from an empty delegate lets the calls skip a null check. Assigning with =
        /// instead of += removes that default.
        /// </summary>
        public TriggerDelegate TriggerEnter = delegate { };
        public TriggerDelegate TriggerExit = delegate { };

        private void OnTriggerEnter(Collider _col)
        {
            TriggerEnter(_col);
        }

        private void OnTriggerExit(Collider _col)
        {
            TriggerExit(_col);
        }
    }
}
