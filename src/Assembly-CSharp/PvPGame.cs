/*
 * Runs a Steam-lobby PvP match whose players exchange packets directly over Steam P2P. JoinRoom
 * starts a session: it loads the map, starts the SyncNet position loop and asks the peers for
 * their players. Close ends the session and returns to the world map. playerList holds every known
 * player, including the local one. remotePeers holds the other lobby members and is the target
 * list for every send; it is rebuilt whenever lobby membership changes. Each packet starts with a
 * CustomMessageIDTypes byte. BE packets add a uint length and the serialized tree, while edit,
 * position and talk packets write raw fields. The local player's life cycle runs JoinTeam, then
 * the ship editor, then SelectLocalShip, then death, which reopens the editor two seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using System.Runtime.InteropServices;
using System.IO;

public class PvPGame : MonoBehaviour, EscapeHandler {
    /// <summary>
    /// The component stays disabled until JoinRoom. Steam callbacks are only created when Steam is
    /// initialized, and OnDestroy checks the same flag, so UnRegister is only called on callbacks
    /// that exist.
    /// </summary>
    void Awake()
    {
        Instance = this;
        enabled = false;
        if (SteamManager.Initialized)
        {
            m_SteamCallBackLobbyDataUpdate = new Callback<LobbyDataUpdate_t>(OnLobbyDataUpdate);
            m_SteamCallBackLobbyChatMsg_t = new Callback<LobbyChatMsg_t>(OnLobbyChatMsg_t);
            m_SteamCallBackLobbyChatUpdate_t = new Callback<LobbyChatUpdate_t>(OnLobbyChatUpdate_t);
            m_SteamCallBackP2PSessionRequest_t = new Callback<P2PSessionRequest_t>(OnP2PSessionRequest_t);
            m_SteamCallBackP2PSessionConnectFail_t = new Callback<P2PSessionConnectFail_t>(OnP2PSessionConnectFail_t);
        }
    }

    void OnDestroy()
    {
        if (SteamManager.Initialized)
        {
            m_SteamCallBackLobbyDataUpdate.UnRegister();
            m_SteamCallBackLobbyChatMsg_t.UnRegister();
            m_SteamCallBackLobbyChatUpdate_t.UnRegister();
            m_SteamCallBackP2PSessionRequest_t.UnRegister();
            m_SteamCallBackP2PSessionConnectFail_t.UnRegister();
        }
    }

    public static PvPGame Instance
    {
        get;
        private set;
    }
    public LocalPlayer localPlayer
    {
        get;
        private set;
    }

    /// <summary>
    /// The lobby passed to JoinRoom. It is used to list members, read chat entries and leave the
    /// lobby in Close.
    /// </summary>
    CSteamID steamIDLobby;

    Callback<P2PSessionRequest_t> m_SteamCallBackP2PSessionRequest_t;
    Callback<P2PSessionConnectFail_t> m_SteamCallBackP2PSessionConnectFail_t;
    Callback<LobbyDataUpdate_t> m_SteamCallBackLobbyDataUpdate;
    Callback<LobbyChatMsg_t> m_SteamCallBackLobbyChatMsg_t;
    Callback<LobbyChatUpdate_t> m_SteamCallBackLobbyChatUpdate_t;

    /// <summary>
    /// Holds the local player and every remote player. _Add rejects a second entry with the same
    /// steamID.
    /// </summary>
    public List<PvPPlayer> playerList = new List<PvPPlayer>();
    /// <summary>
    /// Lobby members other than this user. Every BroadCast sends to exactly this list.
    /// </summary>
    List<CSteamID> remotePeers = new List<CSteamID>();

    /// <summary>
    /// The list is rebuilt from scratch on each call. For example, a lobby of three members that
    /// includes this user yields two peers.
    /// </summary>
    void RefreshRemotePeers()
    {
        remotePeers.Clear();
        int num = SteamMatchmaking.GetNumLobbyMembers(steamIDLobby);
        for (int i = 0; i < num; i++)
        {
            CSteamID friendSteamId = SteamMatchmaking.GetLobbyMemberByIndex(steamIDLobby, i);
            if (friendSteamId == SteamUser.GetSteamID())
            {
                continue;
            }
            remotePeers.Add(friendSteamId);
        }

        RefreshTeamUI();
    }

    /// <summary>
    /// RefreshRemotePeers must run before the "GetPlayerList" broadcast, because BroadCast only
    /// reaches remotePeers; with an empty list the request would reach no one. The SyncNet loop
    /// started here runs until StopAllCoroutines in Close.
    /// </summary>
    public void JoinRoom(byte[] mapBytes, CSteamID steamIDLobby)
    {
        P2P.Instance.enabled = true;
        this.enabled = true;
        this.steamIDLobby = steamIDLobby;
        SteamMatchmaking.RequestLobbyData(steamIDLobby);
        ActionModeManager.Instance.mode = ActionModeType.combat;
        MapData.Instance.onChange = Instance.OnChangeTerrainData;
        LevelData.Instance.LoadBytes(mapBytes, false);
        TalkPanel.Instance.Open();
        GameUI.Instance.onFight = null;
        GameUI.Instance.Open();
        StartCoroutine(SyncNet());
        TeamPanel.Instance.Open();
        RefreshRemotePeers();
        Instance.BroadCast(BE.New("GetPlayerList"));
        TouchManager.focusUI = this;
        TalkPanel.Instance.OnInput = OnInputWord;
    }

    /// <summary>
    /// A talk packet is the type byte followed by a BinaryWriter length-prefixed string. BroadCast
    /// does not reach this user, so the line is also added to the local history. It is colored blue
    /// for team 0 and red for any other team. Before the local player exists, the text is still
    /// sent but not shown locally.
    /// </summary>
    void OnInputWord(string msg)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)NetCommon.CustomMessageIDTypes.talk);
                writer.Write(msg);
                BroadCast(stream.ToArray(), EP2PSend.k_EP2PSendReliable);
            }
        }
        PvPPlayer player = GetPlayer((ulong)SteamUser.GetSteamID());
        if (player == null)
            return;
        string playerColor = player.team == 0 ? "blue" : "red";
        TalkPanel.Instance.AddHistory("[color " + playerColor + "]" + player.nickName + ":[/color]" + msg);
    }

    public bool OnEscape()
    {
        // Close only runs if the popup is confirmed.
        PopPanel.Show(Translator.Instance.Translate("wanttoquittomenu"), () =>
        {
            Screen.lockCursor = false;
            Close();
        });
        return false;
    }

    public void OnEscapeTo()
    {
    }

    /// <summary>
    /// myTeam is set on every call. The first call creates the local player, announces it with
    /// "NewPlayer" (the team plus an optional avatar) and opens the ship editor. Later calls kill a
    /// living ship with its attacker cleared, so the death carries no killer; with no ship, the
    /// editor opens directly. Either way the team change is broadcast.
    /// </summary>
    public void JoinTeam(byte t)
    {
        Debug.Log("jointeam " + t);
        TeamPanel.Instance.Close();
        TeamPanel.Instance.tipsLabel.IsVisible = true;
        myTeam = t;
        if (localPlayer == null)
        {
            localPlayer = new LocalPlayer();
            localPlayer.steamID = SteamUser.GetSteamID();
            localPlayer.LoadAvatar(AvatarPanel.Instance.GetFileBytes());
            _Add(localPlayer, SteamUser.GetSteamID(), t);
            BE be = BE.New("NewPlayer", t);
            var avatarBytes = AvatarPanel.Instance.GetFileBytes();
            if (avatarBytes != null)
                be.A("avatar", avatarBytes);
            Instance.BroadCast(be);
            ChangeLocalShip();
        }
        else
        {
            if (localShip)
            {
                localShip.attacker = null;
                localShip.Die();
            }
            else
            {
                ChangeLocalShip();
            }
            localPlayer.team = t;
            Instance.BroadCast(BE.New("ChangeTeam", t));
        }

        RefreshTeamUI();
    }

    /// <summary>
    /// Destroys all battle ships and clears the session state. StopAllCoroutines ends SyncNet and
    /// any pending respawn. The P2P session with each peer is closed before the peer list is
    /// cleared, and then the lobby is left and the world map scene loaded.
    /// </summary>
    private void Close()
    {
        MapAnchor.Instance.ControlCamera();
        foreach (var s in BattleManager.Instance.ships)
        {
            Destroy(s.gameObject);
        }
        playerList.Clear();
        enabled = false;
        StopAllCoroutines();
        localPlayer = null;
        localShip = null;
        TeamPanel.Instance.Close();
        for (int i = 0; i < remotePeers.Count; i++)
        {
            SteamNetworking.CloseP2PSessionWithUser(remotePeers[i]);
        }
        remotePeers.Clear();
        ActionModeManager.Instance.mode = ActionModeType.home;
        TalkPanel.Instance.Close();
        GameUI.Instance.Close();
        SteamMatchmaking.LeaveLobby(steamIDLobby);
        Application.LoadLevel("worldmap");
    }


    void OnP2PSessionRequest_t(P2PSessionRequest_t response)
    {
        // Sessions are only accepted while this component is alive and enabled, which is between
        // JoinRoom and Close.
        if (this && enabled)
        {
            Debug.Log("OnP2PSessionRequest_t from" + response.m_steamIDRemote);
            SteamNetworking.AcceptP2PSessionWithUser(response.m_steamIDRemote);
        }
    }

    void OnP2PSessionConnectFail_t(P2PSessionConnectFail_t response)
    {
        EP2PSessionError status = (EP2PSessionError)response.m_eP2PSessionError;
        Debug.LogError("OnP2PSessionConnectFail_t " + status);
        // After a failed connection, a "GetPlayerListRetry" request is sent to that user through
        // the same P2P send path.
        Send(response.m_steamIDRemote, BE.New("GetPlayerListRetry"));
    }

    void OnLobbyDataUpdate(LobbyDataUpdate_t response)
    {
        // Member names are only logged when the update concerns a member rather than the lobby
        // itself.
        if (response.m_ulSteamIDMember != response.m_ulSteamIDLobby)
        {
            Debug.Log("OnLobbyDataUpdate member:" + SteamFriends.GetFriendPersonaName((CSteamID)response.m_ulSteamIDMember));
        }
        if (response.m_bSuccess == 0)
        {
            return;
        }
    }

    void OnLobbyChatMsg_t(LobbyChatMsg_t response)
    {
        CSteamID chatter = new CSteamID();
        EChatEntryType type = EChatEntryType.k_EChatEntryTypeInvalid;
        System.IntPtr data = System.IntPtr.Zero;
        int len = 0;
        SteamMatchmaking.GetLobbyChatEntry(steamIDLobby, (int)response.m_iChatID, out chatter, data, len, out type);
        byte[] bytes = new byte[len];
        Marshal.Copy(data, bytes, 0, len);
        Debug.Log("OnLobbyChatMsg_t len=" + bytes.Length);
    }

    void OnLobbyChatUpdate_t(LobbyChatUpdate_t response)
    {
        EChatMemberStateChange change = (EChatMemberStateChange)response.m_rgfChatMemberStateChange;
        Debug.Log("OnLobbyChatUpdate_t m_ulSteamIDUserChanged:" + response.m_ulSteamIDUserChanged + " state:" + change);
        // A newcomer gets a "hi" message. When a member leaves or disconnects, its ship is killed
        // if present, the player is removed and its P2P session is closed. The peer list is
        // rebuilt after every state change, including changes that have no case here.
        switch (change)
        {
            case EChatMemberStateChange.k_EChatMemberStateChangeEntered:
                Send((CSteamID)response.m_ulSteamIDUserChanged, BE.New("hi"));
                break;
            case EChatMemberStateChange.k_EChatMemberStateChangeLeft:
            case EChatMemberStateChange.k_EChatMemberStateChangeDisconnected:
                {
                    PvPPlayer player = GetPlayer(response.m_ulSteamIDUserChanged);
                    if (player != null)
                    {
                        if (player.ship)
                        {
                            player.ship.Die();
                        }
                        else
                        {
                            if (player.usedShip > 0)
                            {
                                Debug.LogError("usedship:" + player.usedShip);
                            }
                        }
                        if (!playerList.Remove(player))
                        {
                            Debug.LogError("can't remove player:" + response.m_ulSteamIDUserChanged);
                        }
                    }
                    SteamNetworking.CloseP2PSessionWithUser((CSteamID)response.m_ulSteamIDUserChanged);
                    break;
                }
        }
        RefreshRemotePeers();
    }

    /// <summary>
    /// Answers one requester with "PlayerInfor": the team, kill and die counts, plus ship data and
    /// avatar when they exist. Before JoinTeam there is no local player, so nothing is sent; other
    /// players learn of this one later from "NewPlayer".
    /// </summary>
    public void OnGetPlayerList(CSteamID steamID)
    {
        if (localPlayer == null)
        {
            return;
        }

        BE msg = BE.New("PlayerInfor", myTeam).A("kill", localPlayer.kill).A("die", localPlayer.die);
        if (localPlayer.ship)
        {
            msg.A("shipdata", localPlayer.ship.chunk.GetDatas().bytes);
        }

        var fileBytes = AvatarPanel.Instance.GetFileBytes();
        if (fileBytes != null)
            msg.A("avatar", fileBytes);
        Send(steamID, msg);
    }

    /// <summary>
    /// Packet layout: the BE type byte, then a uint32 length, then the BE bytes. For example, a
    /// 20-byte BE becomes a 25-byte packet, sent reliably on channel 0 to a single user.
    /// </summary>
    void Send(CSteamID steamID, BE be)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)NetCommon.CustomMessageIDTypes.BE);
                byte[] bytes = be.SaveBytes();
                writer.Write((uint)bytes.Length);
                writer.Write(bytes);
                byte[] packet = stream.ToArray();
                SteamNetworking.SendP2PPacket(steamID, packet, (uint)packet.Length, EP2PSend.k_EP2PSendReliable, 0);
            }
        }
    }
    public void OnChangeTeam(byte team, CSteamID steamID)
    {
        PvPPlayer player = GetPlayer((ulong)steamID);
        player.team = team;
        RefreshTeamUI();
    }

    /// <summary>
    /// A RemotePlayer is created only for an unknown steamID. For a known ID the existing player is
    /// returned unchanged and the avatar argument is ignored.
    /// </summary>
    public PvPPlayer AddPlayer(byte team, CSteamID steamID, byte[] avatar)
    {
        PvPPlayer player = GetPlayer((ulong)steamID);
        if (player == null)
        {
            player = new RemotePlayer();
            _Add(player, steamID, team);
            player.LoadAvatar(avatar);
        }
        else
        {
            Debug.LogWarning("player重复，不添加");
        }
        return player;
    }

    /// <summary>
    /// The nickname always comes from the Steam persona name, not from message data. On a duplicate
    /// steamID the player is not added and its fields are left unset.
    /// </summary>
    void _Add(PvPPlayer player, CSteamID steamID, byte team)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].steamID == steamID)
            {
                Debug.LogError("重复添加steamID=" + steamID);
                return;
            }
        }

        player.steamID = steamID;
        player.team = team;
        player.nickName = SteamFriends.GetFriendPersonaName(steamID);
        playerList.Add(player);

        Debug.Log("Add player:" + player.nickName + " team:" + team);
    }

    public void RefreshTeamUI()
    {
        // The panel is cleared and refilled from playerList, so its order follows the list.
        TeamPanel.Instance.Clear();
        for (int i = 0; i < playerList.Count; i++)
        {
            PvPPlayer p = playerList[i];
            TeamPanel.Instance.AddPlayer(p);
        }
    }

    public void ChangeShip(PvPPlayer player, byte[] shipdata)
    {
        if (player == null)
        {
            return;
        }
        // The second argument is true for every player except the local one. Each ship that gets
        // data here forwards its block edits through OnChangeShipData.
        player.LoadData(shipdata, (player is LocalPlayer) == false);
        player.ship.onChangeData += OnChangeShipData;
    }

    /// <summary>
    /// The ship editor is set up so that both its play action and a double-click lead to
    /// SelectLocalShip.
    /// </summary>
    void ChangeLocalShip()
    {
        ShipEditor.Instance.boolEnemy = false;
        ShipEditor.Instance.onPlay = () =>
        {
            SelectLocalShip();
        };
        ShipEditor.Instance.shipPosition = new Vector3(0, 20, 0);
        ShipEditor.Instance.onDBClick = ShipEditor.Instance.OnPlay;
        ShipEditor.Instance.fightButton.IsVisible = true;
        ShipEditor.Instance.Open();
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound. With four birth points for the team, the
    /// index is 0 to 3. The spawn height is then replaced by the default ship height.
    /// </summary>
    void SelectLocalShip()
    {
        Screen.lockCursor = true;
        byte[] bytes = ShipEditor.Instance.GetLocalShipBytes();
        ChangeShip(localPlayer, bytes);

        List<PlayerBirth> birthList = LevelData.Instance.teamPlayerList[localPlayer.team];

        Vector3 birthPos = birthList[UnityEngine.Random.Range(0, birthList.Count)].trans.position;
        birthPos.y = BattlePrefab.Instance.defaultShipHeight;
        localPlayer.ship.position = birthPos;
        localShip = localPlayer.ship;
        localShip.IsRemoteControl = false;
        localShip.onDie += OnLocalShipDie;
        BattleManager.Instance.controlShip = Instance.localPlayer.ship;
        // Peers receive the same bytes the local ship was built from.
        BroadCast(BE.New("ChangeShip", bytes));
    }

    /// <summary>
    /// Uses the same framing as Send, but goes to every remote peer.
    /// </summary>
    public void BroadCast(BE be)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)NetCommon.CustomMessageIDTypes.BE);
                byte[] bytes = be.SaveBytes();
                writer.Write((uint)bytes.Length);
                writer.Write(bytes);
                BroadCast(stream.ToArray());
            }
        }
    }
    /// <summary>
    /// Sends one packet per peer, reliable unless told otherwise. Nothing is sent when there are no
    /// peers.
    /// </summary>
    public void BroadCast(byte[] bytes, EP2PSend eP2PSendType = EP2PSend.k_EP2PSendReliable)
    {
        for (int i = 0; i < remotePeers.Count; i++)
        {
            SteamNetworking.SendP2PPacket(remotePeers[i], bytes, (uint)bytes.Length, eP2PSendType, 0);
        }
    }

    /// <summary>
    /// The death count is raised and sent. If the attacker's vehicle is a Ship, the killer's
    /// steamID and its kill count, raised here on this client, are added. The editor reopens after
    /// 2 seconds.
    /// </summary>
    void OnLocalShipDie()
    {
        localPlayer.die++;
        BE be = BE.New("killed", localPlayer.die);

        if (localShip.attacker != null && localShip.attacker.vehicle is Ship)
        {
            Ship shooter = localShip.attacker.vehicle as Ship;
            be.A("killer", (ulong)shooter.player.steamID);
            be.A("kill", ++shooter.player.kill);
        }
        BroadCast(be);
        RefreshTeamUI();
        StartCoroutine(LaterChangeShip(2f));
    }

    IEnumerator LaterChangeShip(float time)
    {
        yield return new WaitForSeconds(time);
        ChangeLocalShip();
    }

    /// <summary>
    /// A linear search by steamID that returns null when no player matches.
    /// </summary>
    public PvPPlayer GetPlayer(ulong steamID)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].steamID == (CSteamID)steamID)
            {
                return playerList[i];
            }
        }
        return null;
    }

    #region net sync
    /// <summary>
    /// editShip packet layout: the type byte, the owner's 8-byte steamID, ix and iz as one byte
    /// each, then the block bytes with no length prefix. ix and iz only round-trip for 0 to 255.
    /// </summary>
    void OnChangeShipData(Ship ship, int ix, int iz, ChunkData.Data d)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)NetCommon.CustomMessageIDTypes.editShip);
                writer.Write((ulong)ship.player.steamID);
                writer.Write((byte)ix);
                writer.Write((byte)iz);
                writer.Write(d.GetBytes());
                BroadCast(stream.ToArray());
            }
        }
    }

    /// <summary>
    /// editTerrain packet layout: the terrain grid IDs as signed bytes (-128 to 127), the chunk
    /// coordinates as bytes (0 to 255), then the block bytes.
    /// </summary>
    public void OnChangeTerrainData(Terrain terrain, int ix, int iz, ChunkData.Data d)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)NetCommon.CustomMessageIDTypes.editTerrain);
                writer.Write((sbyte)terrain.idX);
                writer.Write((sbyte)terrain.idZ);
                writer.Write((byte)ix);
                writer.Write((byte)iz);
                writer.Write(d.GetBytes());
                BroadCast(stream.ToArray());
            }
        }
    }

    public void OnSuper(Ship ship, int typeIndex)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // The super packet carries only the type byte and a 4-byte typeIndex.
                writer.Write((byte)NetCommon.CustomMessageIDTypes.super);
                writer.Write(typeIndex);
                BroadCast(stream.ToArray());
            }
        }
    }

    /// <summary>
    /// Every GSet.syncElapse seconds, if the local ship is alive, a pos packet goes out. It holds
    /// the type byte, the frame counter (the value before the post-increment), the fire flag, x, y,
    /// z and the Y rotation. The packet is sent unreliably, so a lost update is not resent and the
    /// next tick carries a newer state. Each run starts the next run, so the loop only ends through
    /// StopAllCoroutines.
    /// </summary>
    IEnumerator SyncNet()
    {
        yield return new WaitForSeconds(GSet.syncElapse);
        if (localShip && !localShip.boolDead)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    localShip.NetFire = TouchManager.Instance.boolHold;
                    localShip.NetUpdate();
                    writer.Write((byte)NetCommon.CustomMessageIDTypes.pos);
                    writer.Write(localShip.NetFrame++);
                    writer.Write(localShip.NetFire);
                    writer.Write(localShip.position.x);
                    writer.Write(localShip.position.y);
                    writer.Write(localShip.position.z);
                    writer.Write(localShip.rotationY);
                    BroadCast(stream.ToArray(), EP2PSend.k_EP2PSendUnreliableNoDelay);
                }
            }
        }
        StartCoroutine(SyncNet());
    }
    #endregion


    /// <summary>
    /// Each fixed step moves a remote ship halfway toward its last received position. For example,
    /// x goes 0, 4, 6, 7 toward a target of 8. LerpAngle takes the short way across the 0/360 wrap.
    /// The local player is skipped because its ship is driven locally.
    /// </summary>
    void FixedUpdate()
    {
        for (int i = 0; i < playerList.Count; ++i)
        {
            PvPPlayer p = playerList[i];
            if (p == localPlayer)
                continue;
            if (p == null)
                continue;
            if (p.ship == null)
                continue;
            p.ship.position = Vector3.Lerp(p.ship.position, p.pos, 0.5f);
            p.ship.rotationY = Mathf.LerpAngle(p.ship.rotationY, p.rotY, 0.5f);
        }
    }

    /// <summary>
    /// The team last chosen in JoinTeam, reported to others in "PlayerInfor".
    /// </summary>
    public byte myTeam;
    /// <summary>
    /// Set in SelectLocalShip and cleared in Close. It is not cleared on death, which is why
    /// SyncNet also checks boolDead.
    /// </summary>
    Ship localShip;
}
