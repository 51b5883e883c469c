/*
 * A lock-on target exposes only its Transform and its team id.
 */
using UnityEngine;

namespace balmy
{
    public interface ILockonable
    {
        Transform GetTransform();
        int GetTeamId();
    }
}
