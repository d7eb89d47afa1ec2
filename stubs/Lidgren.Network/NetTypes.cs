// Stand-in/replacement for Lidgren.Network: the configuration and the enums the game and the server stand-in use.
namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        public NetPeerConfiguration(string appIdentifier) { AppIdentifier = appIdentifier; }
        public string AppIdentifier { get; private set; }
        public int Port { get; set; }
    }

    public enum NetIncomingMessageType { StatusChanged, Data }

    public enum NetConnectionStatus : byte { None, InitiatedConnect, Connected, Disconnected }

    // Every method is delivered reliably and in order: the transport is TCP.
    public enum NetDeliveryMethod { Unreliable, UnreliableSequenced, ReliableUnordered, ReliableSequenced, ReliableOrdered }

    public enum NetSendResult { FailedNotConnected, Sent }
}
