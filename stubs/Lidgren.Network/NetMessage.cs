// Stand-in/replacement for Lidgren.Network's messages: byte-aligned little-endian values, strings as a 7-bit length and UTF-8.
using System.IO;

namespace Lidgren.Network
{
    public sealed class NetOutgoingMessage
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        internal NetOutgoingMessage() { w = new BinaryWriter(stream); }

        internal byte[] ToArray() { return stream.ToArray(); }

        public void Write(byte v) { w.Write(v); }
        public void Write(uint v) { w.Write(v); }
        public void Write(string v) { w.Write(v ?? ""); }
        public void Write(byte[] v) { w.Write(v); }
    }

    public sealed class NetIncomingMessage
    {
        readonly BinaryReader r;

        internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] data)
        {
            MessageType = type;
            SenderConnection = sender;
            Data = data;
            r = new BinaryReader(new MemoryStream(data, false));
        }

        internal static NetIncomingMessage Status(NetConnection sender, NetConnectionStatus status, string reason)
        {
            var om = new NetOutgoingMessage();
            om.Write((byte)status);
            om.Write(reason);
            return new NetIncomingMessage(NetIncomingMessageType.StatusChanged, sender, om.ToArray());
        }

        public NetIncomingMessageType MessageType { get; private set; }
        public NetConnection SenderConnection { get; private set; }
        public byte[] Data { get; private set; }
        public int LengthBytes { get { return Data.Length; } }
        public int PositionInBytes { get { return (int)r.BaseStream.Position; } set { r.BaseStream.Position = value; } }

        public byte ReadByte() { return r.ReadByte(); }
        public uint ReadUInt32() { return r.ReadUInt32(); }
        public string ReadString() { return r.ReadString(); }

        public byte[] ReadBytes(int count)
        {
            if (count > LengthBytes - PositionInBytes) throw new EndOfStreamException("Trying to read past the end of the message");
            return r.ReadBytes(count);
        }
    }
}
