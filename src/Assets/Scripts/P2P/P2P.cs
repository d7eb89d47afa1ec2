/*
 * Polls Steam peer-to-peer packets every frame and routes each one by its leading type byte to a
 * table of eight handlers. The BE type carries a length-prefixed BE message, which is routed again
 * by root node name, first match winning. Handlers apply remote players' joins, team and ship
 * changes, kills, positions, ship and terrain edits, super moves and chat to PvPGame, MapData and
 * TalkPanel. Handlers that look up the sending player drop the message when it is unknown.
 */
using Lidgren.Network;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class P2P : MonoBehaviour {
    class MessageHandler {
        public string root;
        public Action<CSteamID, BE> func;
    }

    static public P2P Instance { get; private set; }

    byte[] packet;
    Action<CSteamID, BinaryReader>[] funcList;

    List<MessageHandler> beFuncs = new List<MessageHandler>();

    void Start() {
        Instance = this;
        // Update does not run until something enables this component.
        this.enabled = false;
        // A 1 MB buffer is reused for every incoming packet.
        packet = new byte[1024 * 1024];


        // With eight slots, type bytes 0..7 are routable. AddHandler uses the enum value as the
        // index.
        funcList = new Action<CSteamID, BinaryReader>[8];
        AddHandler(NetCommon.CustomMessageIDTypes.BE, _BE);



        AddHandler(NetCommon.CustomMessageIDTypes.pos, ResolvePosMessage);
        AddHandler(NetCommon.CustomMessageIDTypes.editShip, OnEditShipMessage);
        AddHandler(NetCommon.CustomMessageIDTypes.editTerrain, OnEditTerrainMessage);
        AddHandler(NetCommon.CustomMessageIDTypes.super, OnSuperMessage);
        AddHandler(NetCommon.CustomMessageIDTypes.talk, _Talk);
        AddHandler("hi", _hi);
        AddHandler("GetPlayerList", _GetPlayerList);
        AddHandler("GetPlayerListRetry", _GetPlayerListRetry);
        AddHandler("NewPlayer", _NewPlayer);
        AddHandler("PlayerInfor", _PlayerInfor);
        AddHandler("ChangeTeam", _ChangeTeam);
        AddHandler("ChangeShip", _ChangeShip);
        AddHandler("killed", _killed);

    }
    void Update() {
        // No packets are read until Steam is initialised.
        if (!SteamManager.Initialized) { return; }

        uint msgSize = 0;
        CSteamID steamID = new CSteamID();
        // All pending packets are drained in one frame.
        while (SteamNetworking.IsP2PPacketAvailable(out msgSize)) {
            uint bytesRead = 0;
            if (SteamNetworking.ReadP2PPacket(packet, msgSize, out bytesRead, out steamID)) {

                // The stream is limited to bytesRead, so leftover bytes from an earlier, larger
                // packet are not read.
                using (var ms = new MemoryStream(packet, 0, (int)bytesRead)) {
                    using (var br = new BinaryReader(ms)) {
                        byte type = br.ReadByte();
                        // A type byte outside the table is logged and that packet is skipped.
                        if (type >= funcList.Length) {
                            Debug.LogError("未知消息:" + type);
                            continue;
                        }

                        funcList[type](steamID, br);
                    }
                }
            }
        }
    }


    public void AddHandler(NetCommon.CustomMessageIDTypes type, Action<CSteamID, BinaryReader> func) {
        funcList[(byte)type] = func;
    }
    public void AddHandler(string root, Action<CSteamID, BE> func) {
        MessageHandler mh = new MessageHandler();
        mh.root = root;
        mh.func = func;
        beFuncs.Add(mh);
    }

    void _BE(CSteamID steamID, BinaryReader im) {
        // The payload is a uint32 length followed by that many BE bytes.
        int length = (int)im.ReadUInt32();
        byte[] bytes = im.ReadBytes(length);

        BE be = new BE(bytes);

        ResolveBE(steamID, be, im);

    }




    void ResolveBE(CSteamID steamID, BE be, BinaryReader im) {
        string rootNodeName = be.NodeName;
        foreach (var mh in beFuncs) {
            if (mh.root == rootNodeName) {
                mh.func(steamID, be);
                return;
            }
        }

        switch (rootNodeName) {
            case "error":
                OnMsg_Error(steamID, be);
                break;

            default:
                Debug.LogError("未知协议 " + rootNodeName);
                break;
        }
    }





    void OnMsg_Error(CSteamID steamID, BE be) {
        string error;
        be.Read(out error);
        Debug.LogError("P2P Error:" + error + " from:" + steamID);
    }

    void _hi(CSteamID steamid, BE be) {
        Debug.Log("recive hi");
    }

    void _GetPlayerList(CSteamID steamid, BE be) {
        Debug.Log("_GetPlayerList " + SteamFriends.GetFriendPersonaName(steamid));
        PvPGame.Instance.OnGetPlayerList(steamid);
    }

    void _GetPlayerListRetry(CSteamID steamid, BE be) {
        Debug.Log("_GetPlayerListRetry " + SteamFriends.GetFriendPersonaName(steamid));
        PvPGame.Instance.OnGetPlayerList(steamid);
    }

    void _NewPlayer(CSteamID steamID, BE be) {
        Debug.Log("_NewPlayer " + SteamFriends.GetFriendPersonaName(steamID));
        byte team;
        be.Read(out team);
        byte[] avatar = null;
        be.ReadSon("avatar", ref avatar, false);

        PvPGame.Instance.AddPlayer(team, steamID, avatar);
        PvPGame.Instance.RefreshTeamUI();
    }

    void _PlayerInfor(CSteamID steamID, BE be) {
        Debug.Log("_PlayerInfor " + SteamFriends.GetFriendPersonaName(steamID));
        if (!PvPGame.Instance)
            return;

        byte team;
        be.Read(out team);
        byte[] avatar = null;
        be.ReadSon("avatar", ref avatar, false);
        PvPPlayer newp = PvPGame.Instance.AddPlayer(team, steamID, avatar);


        // kill and die are required. When shipdata is present, the ship is built and marked
        // remote-controlled, so position messages drive it.
        be.ReadSon("kill", ref newp.kill, true);
        be.ReadSon("die", ref newp.die, true);
        byte[] shipdata = null;
        if (be.ReadSon("shipdata", ref shipdata, false))        //检查是否开始了
        {
            PvPGame.Instance.ChangeShip(newp, shipdata);
            newp.ship.IsRemoteControl = true;
        }


        PvPGame.Instance.RefreshTeamUI();

    }
    void _ChangeTeam(CSteamID steamID, BE be) {
        byte team;
        be.Read(out team);
        Debug.Log("ChangeTeam " + steamID + " team:" + team);
        PvPGame.Instance.OnChangeTeam(team, steamID);
    }

    void _ChangeShip(CSteamID steamID, BE be) {
        byte[] shipdata;
        be.Read(out shipdata);

        // The Steam ID cast to ulong is the player key.
        PvPPlayer player = PvPGame.Instance.GetPlayer((ulong)steamID);
        if (player != null) {
            PvPGame.Instance.ChangeShip(player, shipdata);
            player.ship.IsRemoteControl = true;
        }
    }

    void _killed(CSteamID steamID, BE be) {
        PvPPlayer player = PvPGame.Instance.GetPlayer((ulong)steamID);
        if (player == null)
            return;

        player.ship.Die();
        // The victim's die count is the root value. The killer's kill count comes from the "kill"
        // child, and only when the killer is known.
        be.Read(out player.die);

        ulong killerid = 0;
        if (be.ReadSon("killer", ref killerid, false)) {
            PvPPlayer killer = PvPGame.Instance.GetPlayer(killerid);
            if (killer != null)
                be.ReadSon("kill", ref killer.kill, true);
        }
        PvPGame.Instance.RefreshTeamUI();
    }

    void ResolvePosMessage(CSteamID steamID, BinaryReader im) {
        if (!PvPGame.Instance)
            return;
        PvPPlayer player = PvPGame.Instance.GetPlayer((ulong)steamID);
        if (player == null) return;
        Ship ship = player.ship;

        // The layout is int32 frame, bool fire, three floats for position, then a float for rotY.
        // The order must match the sender.
        int NetFrame = im.ReadInt32();
        bool NetFire = im.ReadBoolean();

        player.pos.x = im.ReadSingle();
        player.pos.y = im.ReadSingle();
        player.pos.z = im.ReadSingle();
        player.rotY = im.ReadSingle();
        if (ship && ship.IsRemoteControl) {
            // player.pos is always updated, but the ship snaps only when off by more than 10 on x
            // or z, or 0.1 on y. For example, a ship at x = 100 reported at 105 stays, while 111
            // snaps.
            if (Mathf.Abs(ship.trans.position.x - player.pos.x) > 10
                || Mathf.Abs(ship.trans.position.z - player.pos.z) > 10
                || Mathf.Abs(ship.trans.position.y - player.pos.y) > 0.1f) {
                ship.position = player.pos;
                ship.rotationY = player.rotY;
            }

            ship.NetFrame = NetFrame;
            ship.NetFire = NetFire;
            ship.NetUpdate();
        }
    }
    void OnEditShipMessage(CSteamID steamID, BinaryReader im) {
        // The layout is the uint64 target Steam ID, ix, iz, then ChunkData.DataSize bytes of block
        // data.
        ulong toSteamID = im.ReadUInt64();
        byte ix = im.ReadByte();
        byte iz = im.ReadByte();
        byte[] data = im.ReadBytes(ChunkData.DataSize);

        ChunkData.Data cData = new ChunkData.Data(data, 0);
        PvPPlayer toP = PvPGame.Instance.GetPlayer(toSteamID);
        PvPPlayer fromP = PvPGame.Instance.GetPlayer((ulong)steamID);
        if (toP == null)
            return;

        // The sender's ship core body is recorded as the attacker, or null when the sender is
        // unknown.
        toP.ship.attacker = fromP != null ? fromP.ship.core.body : null;
        toP.ship.DynamicChangeDataAt(ix, iz, cData, false);

        // Only edits that set height 0 trigger Validate, and only while the target ship still has
        // a core.
        if (cData.height == 0 && toP.ship.core != null)
            toP.ship.Validate(false);
    }

    void OnEditTerrainMessage(CSteamID steamID, BinaryReader im) {
        // Chunk ids are signed bytes, which fits the negative ids of MapData's origin-centred
        // grid. Edits to a chunk id that is not present are ignored.
        sbyte x = im.ReadSByte();
        sbyte z = im.ReadSByte();
        byte ix = im.ReadByte();
        byte iz = im.ReadByte();
        byte[] data = im.ReadBytes(ChunkData.DataSize);
        ChunkData.Data cData = new ChunkData.Data(data, 0);
        Terrain terrain = MapData.Instance.GetTerrainById(x, z);
        if (terrain)
            terrain.DynamicChangeDataAt(ix, iz, cData, false);
    }
    void OnSuperMessage(CSteamID steamID, BinaryReader im) {
        int typeIndex = im.ReadInt32();
        PvPPlayer player = PvPGame.Instance.GetPlayer((ulong)steamID);
        if (player == null)
            return;
        player.ship.Super(typeIndex);
    }

    void _Talk(CSteamID steamID, BinaryReader im) {
        // ReadString reads a length-prefixed string.
        string talk = im.ReadString();
        PvPPlayer player = PvPGame.Instance.GetPlayer((ulong)steamID);
        if (player == null)
            return;

        // Team 0 is shown in blue and any other team in red, using inline colour tags around the
        // nickname.
        string color = player.team == 0 ? "blue" : "red";
        TalkPanel.Instance.AddHistory("[color " + color + "]" + player.nickName + ":[/color]" + talk);
    }
}
