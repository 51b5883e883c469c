using Bolt;
using UdpKit;

namespace balmy
{
	// Attach token of LobbyPlayer: a local human or a CPU slot.
	public class LobbyPlayerToken : IProtocolToken
	{
		public bool isLocalGamePlayer;
		public bool isAI;
		public int playerLocalId;

		public void Write(UdpPacket _packet)
		{
			_packet.WriteBool(isLocalGamePlayer);
			_packet.WriteBool(isAI);
			_packet.WriteInt(playerLocalId);
		}

		public void Read(UdpPacket _packet)
		{
			isLocalGamePlayer = _packet.ReadBool();
			isAI = _packet.ReadBool();
			playerLocalId = _packet.ReadInt();
		}
	}
}
