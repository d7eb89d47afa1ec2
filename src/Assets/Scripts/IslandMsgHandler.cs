/*
 * Turns island-world server messages into UI and game-mode changes, through handlers registered on
 * the NetMsgHandler on the same GameObject. Every island message is parsed by ReadIsland into a
 * new IslandBase. _editIsland switches to island play mode and loads the saved map or generates
 * one. It then hooks MapData.onSave so each save sends compressed map bytes back, keyed by the
 * focused island's position.
 */
using UnityEngine;

public class IslandMsgHandler : MonoBehaviour {
    bool firstOpenIslands = true;

    static System.Action taskAfterLogin;

    void Awake () {

        // A NetMsgHandler must be on this GameObject, and handlers are registered in Awake so they
        // exist before any message is dispatched.
        NetMsgHandler nm = GetComponent<NetMsgHandler>();
        nm.AddHandler("worldState", _worldState);
        nm.AddHandler("Islands", _Islands);
        nm.AddHandler("islandinfor", _islandinfor);
        nm.AddHandler("attackIsland", _attackIsland);
        nm.AddHandler("editIsland", _editIsland);
    }
    void Start() {
    }
    void _worldState(BE be) {
        int num;
        be.Read(out num);
        IslandWorldPanel.Instance.playersNumLabel.Text = num + " Online";
    }
    void _Islands(BE be) {
        IslandPlayerManager.Instance.Request(Account.Instance.playerID);
        int num = be.GetSonNum();
        // Each child node is one island. GetSon enters it and ToParent must follow, so that the
        // next index is read from the list node.
        for (int i = 0; i < num; i++) {
            be.GetSon(i);
            IslandBase island = ReadIsland(be);
            IslandPlayerManager.Instance.Request(island.playerID);
            be.ToParent();

            IslandWorldPanel.Instance.Add(island);
        }
        // The owners of all islands are requested in bulk only on the first list received.
        if (firstOpenIslands) {
            IslandPlayerManager.Instance.RequestAll();
            firstOpenIslands = false;
        }
    }
    void _islandinfor(BE be) {
        IslandBase island = ReadIsland(be);
        IslandWorldPanel.Instance.Refresh(island);
    }

    void _attackIsland(BE be) {
        IslandBase island = ReadIsland(be);
        byte[] data = null;
        be.ReadSon("data", ref data, false);
        IslandWorldPanel.Instance.Attack(island, data);
    }
    void _editIsland(BE be) {
        byte[] bytes = null;
        be.ReadSon("data", ref bytes, false);

        IslandWorldPanel.Instance.Close();
        IslandUI.Instance.Close();
        PlayMode.currentMode = IslandPlayMode.Instance;
        // Null bytes mean the island has no saved map, so a map is generated from its position.
        if (bytes != null) {
            LevelData.Instance.LoadBytes(bytes, true);
        }
        //NO DATA
        else {
            MapData.Instance.RandomIsland(IslandWorldPanel.Instance.focusIsland.island);
        }
        // The closure reads focusIsland when the save runs, not when editing starts.
        MapData.Instance.onSave = (be_, force) => {
            Debug.Log("onsave " + IslandWorldPanel.Instance.focusIsland.island.pos);
            LevelData.Instance.SaveInformation(be_);
            byte[] compress_bytes = CommonUtility.Compress(be_.SaveBytes());
            Net.TrySend(
                BE.New("saveIslandMap", IslandWorldPanel.Instance.focusIsland.island.pos)
                .A("data", compress_bytes),
                Lidgren.Network.NetDeliveryMethod.ReliableOrdered
                );
        };

        // City islands get 6000 design points and other islands 1800.
        BaseDesign.Instance.designPoints = IslandWorldPanel.Instance.focusIsland.boolCity ? 6000 : 1800;
        TerrainEdit.Instance.Open();
    }

    IslandBase ReadIsland(BE be) {
        IslandBase island = new IslandBase();
        island.calTime = System.DateTime.UtcNow;
        be.ReadSon("name", ref island.name, true);
        be.ReadSon("pos", ref island.pos, true);
        be.ReadSon("player", ref island.playerID, true);
        float capturePoint = 0;
        // capturePoint is optional and defaults to 0. Assigning it through the property also
        // resets calTime.
        be.ReadSon("capturePoint", ref capturePoint , false);
        island.capturePoint = capturePoint;
        //import ships
        be.FindNode("army", true);
        int armyNum = be.GetSonNum();
        for(int i= 0; i< armyNum; i++) {
            be.GetSon(i);
            int playerID;
            be.Read(out playerID);
            island.armyList.Add(playerID);
            be.ToParent();
        }
        be.ToParent();
        return island;
    }
}
