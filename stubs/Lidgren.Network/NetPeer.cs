// Stand-in/replacement for Lidgren.Network's NetPeer, NetClient and NetServer over TCP on loopback: incoming data and status changes queue up for ReadMessage.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetPeer
    {
        readonly ConcurrentQueue<NetIncomingMessage> queue = new ConcurrentQueue<NetIncomingMessage>();
        readonly AutoResetEvent arrived = new AutoResetEvent(false);
        readonly List<NetConnection> connections = new List<NetConnection>();

        public NetPeer(NetPeerConfiguration config) { Configuration = config; }

        public NetPeerConfiguration Configuration { get; private set; }
        public List<NetConnection> Connections { get { lock (connections) return new List<NetConnection>(connections); } }

        public virtual void Start() { }

        public NetIncomingMessage ReadMessage()
        {
            NetIncomingMessage m;
            return queue.TryDequeue(out m) ? m : null;
        }

        public NetIncomingMessage WaitMessage(int maxMillis)
        {
            NetIncomingMessage m = ReadMessage();
            if (m == null && arrived.WaitOne(maxMillis)) m = ReadMessage();
            return m;
        }

        public NetOutgoingMessage CreateMessage() { return new NetOutgoingMessage(); }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            return recipient.SendMessage(msg, method);
        }

        public virtual void Shutdown(string byeMessage)
        {
            foreach (NetConnection c in Connections) c.Disconnect(byeMessage);
        }

        internal void Enqueue(NetIncomingMessage m) { queue.Enqueue(m); arrived.Set(); }

        internal void Added(NetConnection c)
        {
            lock (connections) connections.Add(c);
            Enqueue(NetIncomingMessage.Status(c, NetConnectionStatus.Connected, "connected"));
        }

        internal void Removed(NetConnection c, string reason)
        {
            lock (connections) connections.Remove(c);
            Enqueue(NetIncomingMessage.Status(c, NetConnectionStatus.Disconnected, reason));
        }
    }

    public class NetClient : NetPeer
    {
        public NetClient(NetPeerConfiguration config) : base(config) { }

        public NetConnection ServerConnection { get; private set; }

        public NetConnection Connect(string host, int port, NetOutgoingMessage hailMessage = null)
        {
            Disconnect("reconnecting");
            ServerConnection = new NetConnection(this);
            ServerConnection.Start(null, host, port, hailMessage);
            return ServerConnection;
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            return ServerConnection == null ? NetSendResult.FailedNotConnected : ServerConnection.SendMessage(msg, method);
        }

        public void Disconnect(string byeMessage)
        {
            if (ServerConnection != null) ServerConnection.Disconnect(byeMessage);
        }
    }

    public class NetServer : NetPeer
    {
        TcpListener listener;

        public NetServer(NetPeerConfiguration config) : base(config) { }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public override void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Configuration.Port);
            listener.Start();
            new Thread(() =>
            {
                try { while (true) new NetConnection(this).Start(listener.AcceptTcpClient(), null, 0, null); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public override void Shutdown(string byeMessage)
        {
            if (listener != null) listener.Stop();
            base.Shutdown(byeMessage);
        }
    }
}
