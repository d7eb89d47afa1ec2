/*
 * A client singleton that hands each incoming Lidgren message to one static PvPMsgHandler shared
 * by all instances.
 */
using UnityEngine;
using Lidgren.Network;

public class PvPClient : ClientBase
{
    public static PvPClient Instance
    {
        get;
        private set;
    }

    static PvPMsgHandler msgHandler = new PvPMsgHandler();

    void Awake()
    {
        Instance = this;
    }

    protected override void Resolve(NetIncomingMessage im)
    {
        msgHandler.ResolveNetMessage(im);
    }
}
