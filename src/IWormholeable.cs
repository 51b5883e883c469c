/*
 * Takes the entry and exit positions when an object goes through a wormhole.
 */
using UnityEngine;

namespace balmy
{
    public interface IWormholeable
    {
        void EnterWormhole(Vector3 _wormholeEnter, Vector3 _wormholeExit);
    }
}
