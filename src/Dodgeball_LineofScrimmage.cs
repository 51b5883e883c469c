/*
 * Moves this object to the world origin in Awake, so it sits at (0, 0, 0) wherever it was placed
 * or spawned.
 */
namespace balmy 
{
  /////////////////////
  //--- Libraries ---//
  /////////////////////
  using UnityEngine;

  public class Dodgeball_LineofScrimmage : MonoBehaviour
  {
    /////////////////////
    //--- Variables ---//
    /////////////////////

    ////////////////////
    //--- Built-ins---//
    ////////////////////
    #region
    void Awake()
    {
      transform.position = new Vector3(0,0,0);
    }
    #endregion
  }
}
