/*
 * Dispatches incoming server messages by the root BE node name to handlers added with AddHandler.
 * The lookup is linear and stops at the first match, so a later registration for the same root
 * never runs. Unmatched roots fall back to the switch: "error" is logged as a server error and
 * anything else as unknown.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

//处理网络消息  c#
public class NetMsgHandler : MonoBehaviour {

    class MessageHandler {
        public string root;
        public Action<BE> func;
    }

    List<MessageHandler> funcList = new List<MessageHandler>();

    public static NetMsgHandler Instance { get; private set; }
    void Awake() {
        Instance = this;
    }
    void Start() {
    }
    public void AddHandler(string root, Action<BE> func) {
        MessageHandler mh = new MessageHandler();
        mh.root = root;
        mh.func = func;
        funcList.Add(mh);
    }




    public void ResolveNetMessage(BE be, NetIncomingMessage im) {
        string rootNodeName = be.NodeName;
        foreach (var mh in funcList) {
            if (mh.root == rootNodeName) {
                mh.func(be);
                return;
            }
        }

        switch (rootNodeName) {
            case "error":
                OnMsg_Error(be);
                break;

            default:
                Debug.LogError("未知协议 " + rootNodeName);
                break;
        }
    }





    void OnMsg_Error(BE be) {
        string error;
        be.Read(out error);
        Debug.LogError("Server Error:" + error);
    }
}
