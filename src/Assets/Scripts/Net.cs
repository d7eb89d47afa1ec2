/*
 * Sends BE messages to the server through PvPClient, queuing them while disconnected. TrySend
 * sends at once when connected. Otherwise it queues the message and calls Connect, which makes at
 * most one attempt per connectElapse seconds. OnConnect flushes the queue in order, all with
 * ReliableOrdered.
 */
using UnityEngine;
using Lidgren.Network;
using System.Net.NetworkInformation;
using System.Collections.Generic;

public class Net : MonoBehaviour {

    public string ip;
    public int port;

    public bool testLocal;
    public bool testPort;

    bool boolFinishConnect;
    public float connectElapse = 10;
    /// <summary>
    /// MinValue ensures the first Connect is never throttled.
    /// </summary>
    float lastConnectTime = float.MinValue;

    static public Net Instance { get; private set; }

    static LinkedList<BE> msgToSend = new LinkedList<BE>();

    public static bool Connected {
        get {
            return PvPClient.Instance.Connected;
        }
    }

    void Awake() {
        Instance = this;
    }
    void Start() {

    }
    public void Connect() {
        if (UnityEngine.Time.time - lastConnectTime < connectElapse) {
            return; 
        }

        lastConnectTime = UnityEngine.Time.time;
        // testPort connects to port + 1.
        Connect(ip, testPort ? port + 1 : port);
    }
    void Connect(string ip, int port) {
        PvPClient.Instance.Connect(ip, port, null);
        PvPClient.Instance.onConnect = OnConnect;
    }
    void OnConnect() {
        foreach (var be in msgToSend) {
            _Send(be, NetDeliveryMethod.ReliableOrdered);
        }
        msgToSend.Clear();
    }
    public static void TrySend(BE be, NetDeliveryMethod method = NetDeliveryMethod.ReliableOrdered) {
        if (Connected) {
            Instance._Send(be, method);
        }
        else {
            // A BE that Find already locates in the queue is not added again.
            if (msgToSend.Find(be) == null)
                msgToSend.AddLast(be);
            Instance.Connect();
        }
    }
    void _Send(BE be, NetDeliveryMethod method = NetDeliveryMethod.ReliableOrdered) {
        PvPClient.Instance.Send(be, method);
    }

}
