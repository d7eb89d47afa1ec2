/*
 * Dispatches incoming Lidgren messages by their leading type byte through an eight-slot handler
 * table. Only the BE type is passed on: its payload is unwrapped and handed to NetMsgHandler.
 */
using System;
using Lidgren.Network;

public class PvPMsgHandler
{
    Action<NetIncomingMessage>[] funcList;

    public PvPMsgHandler()
    {
        funcList = new Action<NetIncomingMessage>[8];
        AddHandler(NetCommon.CustomMessageIDTypes.BE, _BE);
    }

    public void AddHandler(NetCommon.CustomMessageIDTypes type, Action<NetIncomingMessage> func)
    {
        funcList[(int)type] = func;
    }

    public void ResolveNetMessage(NetIncomingMessage im)
    {
        byte b = im.ReadByte();
        int type = b;
        // The type is a byte, so only values of 8 or more fall outside the table. Every type other
        // than BE is logged and dropped.
        if (type >= funcList.Length)
        {
            UnityEngine.Debug.LogError("未知消息:" + b);
            return;
        }
        if (type != (int)NetCommon.CustomMessageIDTypes.BE)
        {
            UnityEngine.Debug.LogError("index " + type);
            return;
        }
        funcList[type](im);
    }

    void _BE(NetIncomingMessage im)
    {
        uint len = im.ReadUInt32();
        // The length is checked against the bytes left after the type and length fields. For
        // example, in a 100-byte message at position 5, 95 bytes remain, so a length of 96 is
        // rejected.
        long remaining = (long)im.LengthBytes - im.PositionInBytes;
        if (remaining < 0 || len > remaining)
        {
            UnityEngine.Debug.LogError("invalid message length:" + len);
            return;
        }
        var bytes = im.ReadBytes((int)len);
        BE be = new BE(bytes);
        NetMsgHandler.Instance.ResolveNetMessage(be, im);
    }
}
