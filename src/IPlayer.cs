/*
 * A player as other code sees it: its entity, ids, object and position, local item pickups, and
 * death with a ragdoll force.
 */
using UnityEngine;

namespace balmy
{
    public interface IPlayer
    {
        BoltEntity GetEntity();
        int GetPlayerMatchId();
        int GetTeamId();
        GameObject GetGameObject();
        Vector3 GetPosition();
        void ItemPickupLocal(int _itemId);
        bool ItemPickupDodgeballLocal();
        void Death(Vector3 _ragdollForce);
    }
}
