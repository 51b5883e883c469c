/*
 * Carries a game player's spawn data across the network; Write and Read must handle the fields in
 * the same order and with the same types, or every later field is misread.
 */
using Bolt;
using UdpKit;

namespace balmy
{
	// Attach token of GamePlayer, Drone, GamePlayer_Target and GamePlayer_Bomb. gamePlayerState: 0 player or drone, 1 target, 2 bomb ghost.
	public class GamePlayerToken : IProtocolToken
	{
		public int playerMatchId;
		public int playerLocalId;
		public string playerTag;
		public int teamId;
		public int health;
		public bool comeback;
		/// <summary>
		/// Holds a GamePlayerState value as an int.
		/// </summary>
		public int gamePlayerState;
		public string skinBody;
		public string skinHeadgear;
		public string skinCannon;

		public void Write(UdpPacket _packet)
		{
			_packet.WriteInt(playerMatchId);
			_packet.WriteInt(playerLocalId);
			_packet.WriteString(playerTag);
			_packet.WriteInt(teamId);
			_packet.WriteInt(health);
			_packet.WriteBool(comeback);
			_packet.WriteInt(gamePlayerState);
			_packet.WriteString(skinBody);
			_packet.WriteString(skinHeadgear);
			_packet.WriteString(skinCannon);
		}

		public void Read(UdpPacket _packet)
		{
			// Reads back in Write's exact order; a new field must be added to both methods at the
			// same position.
			playerMatchId = _packet.ReadInt();
			playerLocalId = _packet.ReadInt();
			playerTag = _packet.ReadString();
			teamId = _packet.ReadInt();
			health = _packet.ReadInt();
			comeback = _packet.ReadBool();
			gamePlayerState = _packet.ReadInt();
			skinBody = _packet.ReadString();
			skinHeadgear = _packet.ReadString();
			skinCannon = _packet.ReadString();
		}
	}
}
