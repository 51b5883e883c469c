/*
 * Acts as a trigger volume: any entering collider with an IDeathlineable component gets
 * HitDeathline called, and other colliders are ignored.
 */
namespace balmy 
{
    /////////////////////
    //--- Libraries ---//
    /////////////////////
    using UnityEngine;

    public class Environment_Deathline : MonoBehaviour
    {
        private void OnTriggerEnter(Collider col) 
        {
            IDeathlineable deathlineable = col.GetComponent<IDeathlineable>();
            if(deathlineable != null) { deathlineable.HitDeathline(); }
        }
    }
}
