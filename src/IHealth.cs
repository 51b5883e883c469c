/*
 * Health changes come in a local form that returns a bool and a global form; both carry the
 * attacker's ids and a force.
 */
using UnityEngine;

namespace balmy
{
    public interface IHealth
    {
        bool AdjustHealthLocal(int _healthDelta, int _attackerMatchId, int _attackerTeamId, Vector3 _force);
        void AdjustHealthGlobal(int _healthDelta, int _attackerMatchId, int _attackerTeamId, Vector3 _force);
        Vector3 GetPosition();
        BoltEntity GetEntity();
    }
}
