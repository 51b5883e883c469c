namespace balmy 
{
    /////////////////////
    //--- Libraries ---//
    /////////////////////
    using UnityEngine;

    // An icy surface: a trigger over the ice that makes whatever slips (ISlipable) slide while it stands in it.
    public class Ice_Slippery : MonoBehaviour
    {
        private void OnTriggerEnter(Collider _col) 
        {
            ISlipable _slipable = _col.GetComponent<ISlipable>();
            if(_slipable != null) { _slipable.EnterSlippery(); }
        }

        private void OnTriggerExit(Collider _col) 
        {
            ISlipable _slipable = _col.GetComponent<ISlipable>();
            if(_slipable != null) { _slipable.LeaveSlippery(); }
        }
    }
}
