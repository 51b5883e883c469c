/*
 * Contract for objects that can be pushed, either at once or over a timed span around a position
 * with a radius, tagged with who caused it; they also expose their position and Bolt entity.
 */
using UnityEngine;

namespace balmy
{
    public interface IForceable
    {
        void AddForce(Vector2 _force, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState);
        void AddForceTimed(Vector3 _position, float _forceStrength, int _duration, float _radius, bool _reset, ForcerId _forcerId, int _forcerMatchId, bool _jump, bool _resetState);
        Vector3 GetPosition();
        BoltEntity GetEntity();
    }
}
