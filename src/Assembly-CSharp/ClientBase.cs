using System;
using UnityEngine;
using Lidgren.Network;

// A connection to the game's server: messages go out as BE trees, messages coming in are resolved by the subclass every frame.
public abstract class ClientBase : MonoBehaviour
{
    const string appIdentifier = "BlockShips";

    public Action onConnect;

    NetClient client;

    public bool Connected
    {
        get;
        private set;
    }

    public void Connect(string ip, int port, NetOutgoingMessage hail)
    {
        if (client == null)
        {
            client = new NetClient(new NetPeerConfiguration(appIdentifier));
            client.Start();
        }
        Debug.Log("connect " + ip + ":" + port);
        client.Connect(ip, port, hail);
    }

    // [type BE][uint length][the tree's bytes], as PvPMsgHandler._BE reads it.
    public void Send(BE be, NetDeliveryMethod method)
    {
        if (client == null)
            return;
        byte[] bytes = be.SaveBytes();
        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte)NetCommon.CustomMessageIDTypes.BE);
        om.Write((uint)bytes.Length);
        om.Write(bytes);
        client.SendMessage(om, method);
    }

    protected virtual void Update()
    {
        if (client == null)
            return;
        NetIncomingMessage im;
        while ((im = client.ReadMessage()) != null)
        {
            switch (im.MessageType)
            {
                case NetIncomingMessageType.StatusChanged:
                    NetConnectionStatus status = (NetConnectionStatus)im.ReadByte();
                    string reason = im.ReadString();
                    if (im.SenderConnection != client.ServerConnection)
                        break;
                    if (status == NetConnectionStatus.Connected)
                    {
                        Debug.Log("connected to " + im.SenderConnection.RemoteEndPoint);
                        Connected = true;
                        if (onConnect != null)
                            onConnect();
                    }
                    else if (status == NetConnectionStatus.Disconnected)
                    {
                        Debug.LogWarning("disconnected: " + reason);
                        Connected = false;
                    }
                    break;
                case NetIncomingMessageType.Data:
                    Resolve(im);
                    break;
            }
        }
    }

    protected abstract void Resolve(NetIncomingMessage im);

    protected virtual void OnDestroy()
    {
        if (client != null)
            client.Shutdown("bye");
        Connected = false;
    }
}
