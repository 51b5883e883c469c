using Bolt;
using UdpKit;

namespace balmy
{
	// Sent with BoltConnection.Disconnect: why the connection was closed (e.g. "Kicked").
	public class DisconnectToken : IProtocolToken
	{
		public string data;

		public void Write(UdpPacket _packet)
		{
			_packet.WriteString(data);
		}

		public void Read(UdpPacket _packet)
		{
			data = _packet.ReadString();
		}
	}
}
