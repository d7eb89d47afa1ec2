// Stand-in/replacement for Lidgren.Network: the configuration and the enums the game and the server stand-in use.
namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        public NetPeerConfiguration(string appIdentifier) { }
        public int Port { get; set; }
    }

    public enum NetIncomingMessageType { StatusChanged, Data }

    public enum NetConnectionStatus : byte { None, InitiatedConnect, Connected, Disconnected }

    // Delivered reliably and in order: the transport is TCP.
    public enum NetDeliveryMethod { ReliableOrdered }

    public enum NetSendResult { FailedNotConnected, Sent }
}
