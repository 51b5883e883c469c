/*
 * Serializes a bomb's firing data into a UdpPacket and back. Read must consume fields in exactly
 * the order Write emits them: entity id, three ints, velocity x, y and z, radius, then three
 * bools.
 */
using Bolt;
using UdpKit;
using UnityEngine;

namespace balmy
{
	// Attach token of every bomb prefab: who fired it, how, and with which launch velocity and blast radius.
	public class BombToken : IProtocolToken
	{
		public BoltEntity entity;
		public int playerMatchId;
		public int playerLocalId;
		public int teamId;
		public Vector3 velocity;
		public float radiusSize;
		public bool contact;
		public bool fired;
		public bool turretBomb;

		public void Write(UdpPacket _packet)
		{
			// A null entity is written as 0 in place of its packed network id.
			_packet.WriteULong(entity != null ? entity.networkId.PackedValue : 0);
			_packet.WriteInt(playerMatchId);
			_packet.WriteInt(playerLocalId);
			_packet.WriteInt(teamId);
			_packet.WriteFloat(velocity.x);
			_packet.WriteFloat(velocity.y);
			_packet.WriteFloat(velocity.z);
			_packet.WriteFloat(radiusSize);
			_packet.WriteBool(contact);
			_packet.WriteBool(fired);
			_packet.WriteBool(turretBomb);
		}

		public void Read(UdpPacket _packet)
		{
			entity = BoltNetwork.FindEntity(new NetworkId(_packet.ReadULong()));
			playerMatchId = _packet.ReadInt();
			playerLocalId = _packet.ReadInt();
			teamId = _packet.ReadInt();
			// C# evaluates the three ReadFloat arguments left to right, so they fill x, y and z in
			// the order Write wrote them.
			velocity = new Vector3(_packet.ReadFloat(), _packet.ReadFloat(), _packet.ReadFloat());
			radiusSize = _packet.ReadFloat();
			contact = _packet.ReadBool();
			fired = _packet.ReadBool();
			turretBomb = _packet.ReadBool();
		}
	}
}
