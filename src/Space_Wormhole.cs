namespace balmy 
{
    /////////////////////
    //--- Libraries ---//
    /////////////////////
    using UnityEngine;

    // One end of a wormhole pair: a trigger that sends whatever enters it (IWormholeable) to the other end, exit.
    public class Space_Wormhole : MonoBehaviour
    {
        [SerializeField] Transform exit;

        private void OnTriggerEnter(Collider _col) 
        {
            IWormholeable _wormholeable = _col.GetComponent<IWormholeable>();
            if(_wormholeable != null) { _wormholeable.EnterWormhole(transform.position, exit.position); }
        }
    }
}
