// Stand-in/replacement for Lidgren.Network.NetConnection: one TCP connection; frames are an int32 length and the message bytes.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public sealed class NetConnection
    {
        readonly object sync = new object();
        TcpClient tcp;
        NetworkStream stream;

        readonly NetPeer peer;

        internal NetConnection(NetPeer peer) { this.peer = peer; }

        public NetConnectionStatus Status { get; private set; }
        public IPEndPoint RemoteEndPoint { get; private set; }
        public object Tag { get; set; }

        // accepted == null: connect to host:port and send the hail; else read the hail first. Then receive until closed.
        internal void Start(TcpClient accepted, string host, int port, NetOutgoingMessage hail)
        {
            Status = NetConnectionStatus.InitiatedConnect;
            new Thread(() => Run(accepted, host, port, hail)) { IsBackground = true }.Start();
        }

        void Run(TcpClient accepted, string host, int port, NetOutgoingMessage hail)
        {
            string reason = "closed by remote";
            try
            {
                TcpClient c = accepted ?? new TcpClient(host, port);
                lock (sync)
                {
                    if (Status == NetConnectionStatus.Disconnected) { c.Close(); return; }
                    tcp = c;
                    tcp.NoDelay = true;
                    stream = tcp.GetStream();
                    RemoteEndPoint = (IPEndPoint)tcp.Client.RemoteEndPoint;
                }
                if (accepted == null) Send(hail == null ? new byte[0] : hail.ToArray());
                else ReadFrame(); // the hail
                lock (sync)
                {
                    if (Status == NetConnectionStatus.Disconnected) return;
                    Status = NetConnectionStatus.Connected;
                    peer.Added(this);
                }
                while (true) peer.Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, this, ReadFrame()));
            }
            catch (Exception e)
            {
                if (!(e is EndOfStreamException)) reason = e.Message;
            }
            Drop(reason);
        }

        byte[] ReadFrame()
        {
            byte[] head = new byte[4];
            stream.ReadExactly(head);
            byte[] data = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
            stream.ReadExactly(data);
            return data;
        }

        void Send(byte[] payload)
        {
            byte[] frame = new byte[4 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length);
            payload.CopyTo(frame, 4);
            lock (sync) stream.Write(frame);
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            if (Status != NetConnectionStatus.Connected) return NetSendResult.FailedNotConnected;
            try { Send(msg.ToArray()); }
            catch (Exception e) { Drop(e.Message); return NetSendResult.FailedNotConnected; }
            return NetSendResult.Sent;
        }

        public void Disconnect(string byeMessage) { Drop(byeMessage); }

        void Drop(string reason)
        {
            lock (sync)
            {
                if (Status == NetConnectionStatus.Disconnected) return;
                Status = NetConnectionStatus.Disconnected;
                if (tcp != null) tcp.Close();
            }
            peer.Removed(this, reason);
        }
    }
}
