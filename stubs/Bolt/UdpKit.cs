// Stand-in for Photon Bolt's UdpKit: the packet that tokens read and write (a real growing byte buffer)
// and the session type of the session list, which stays empty: joining another host finds no session.
using System;
using System.Text;

namespace UdpKit
{
    public class UdpPacket
    {
        public byte[] Data;
        /// <summary>
        /// Position counts bytes in this stub. In UdpKit the packet is a bit stream and Position
        /// counts bits.
        /// </summary>
        public int Position;

        public UdpPacket() : this(new byte[64]) { }

        public UdpPacket(byte[] data) { Data = data; }

        byte[] Take(int count)
        {
            var bytes = new byte[count];
            Array.Copy(Data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        void Put(byte[] bytes)
        {
            if (Position + bytes.Length > Data.Length) Array.Resize(ref Data, Math.Max(Data.Length * 2, Position + bytes.Length));
            Array.Copy(bytes, 0, Data, Position, bytes.Length);
            Position += bytes.Length;
        }

        public void WriteInt(int value) { Put(BitConverter.GetBytes(value)); }

        public int ReadInt() { return BitConverter.ToInt32(Take(4), 0); }

        public void WriteULong(ulong value) { Put(BitConverter.GetBytes(value)); }

        public ulong ReadULong() { return BitConverter.ToUInt64(Take(8), 0); }

        public void WriteFloat(float value) { Put(BitConverter.GetBytes(value)); }

        public float ReadFloat() { return BitConverter.ToSingle(Take(4), 0); }

        public void WriteBool(bool value) { Put(new[] { value ? (byte)1 : (byte)0 }); }

        public bool ReadBool() { return Take(1)[0] != 0; }

        // Length-prefixed UTF-8; null is written as length -1 and read back as null.
        public void WriteString(string value)
        {
            if (value == null) { WriteInt(-1); return; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt(bytes.Length);
            Put(bytes);
        }

        public string ReadString()
        {
            int length = ReadInt();
            return length < 0 ? null : Encoding.UTF8.GetString(Take(length));
        }
    }

    public class UdpSession
    {
        public Guid Id;
        public string HostName;
    }
}
