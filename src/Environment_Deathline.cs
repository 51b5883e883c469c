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
            IDeathlineable components = col.GetComponent<IDeathlineable>();
            if(components != null) { components.HitDeathline(); }
        }
    }
}
