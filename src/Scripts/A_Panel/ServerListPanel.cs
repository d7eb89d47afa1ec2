/*
 * Browses and creates Steam matchmaking lobbies. Creating goes through MapSelectPanel to
 * OnCreateRoom, which makes a public lobby and, once Steam confirms, publishes the map title,
 * workshop file handle and update time as lobby data. Joining reads these back and either reuses a
 * cached map whose write time matches or downloads it. Both paths end in EnterRoom. Each Steam
 * request finishes through a CallResult kept in a field, and boolWaitLobbyCall blocks joins while
 * a create or join is pending.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;
using System.IO;
using System;

public class ServerListPanel : Panel,EscapeHandler
{
    public static ServerListPanel Instance
    {
        get;
        private set;
    }

    public Transform serverInforPrefab;
    public Transform scroll;
    public dfControl refreshButton;
    public dfControl createButton;
    public dfControl waitIcon;
    int maxPlayer;
    /// <summary>
    /// Map file contents for EnterRoom: they come from map selection when creating, or from the
    /// cache or a download when joining.
    /// </summary>
    byte[] mapBytes;
    SteamUGCDetails_t ugcDetail;
    int betCoins;

    // Use this for initialization
    void Start ()
    {
        Instance = this;
        this.refreshButton.Click += (x, y) =>
        {
            GetLobbies();
        };
        this.createButton.Click += (x, y) =>
        {
            this.OnCreate();
        };
    }

    /// <summary>
    /// True while a create or join request awaits its callback; Join refuses while it is set.
    /// </summary>
    bool boolWaitLobbyCall;

    public bool OnEscape()
    {
        Close();
        return true;
    }

    public void OnEscapeTo()
    {
        Open();
    }

    void OnCreate()
    {
        Debug.Log("OnCreate");
        this.Close();
        MapSelectPanel.Instance.onOK = OnCreateRoom;
        MapSelectPanel.Instance.Open();
    }

    /// <summary>
    /// Callback from MapSelectPanel. The lobby limit is twice playerNum, so 3 gives 6 members.
    /// </summary>
    void OnCreateRoom(SteamUGCDetails_t detail, byte[] bytes,byte playerNum)
    {
        this.ugcDetail = detail;
        this.maxPlayer = playerNum*2;
        this.mapBytes = bytes;
        Debug.Log("OnCreateRoom "+detail.m_rgchTitle);

        var handle = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, this.maxPlayer);
        this.m_SteamCallResultLobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        this.m_SteamCallResultLobbyCreated.Set(handle);
        // Our Handler will be called when the Call Result Handle is `finally` finished.
        boolWaitLobbyCall = true;
    }

    CallResult<LobbyCreated_t> m_SteamCallResultLobbyCreated;
    CSteamID m_SteamIDLobby;

    /// <summary>
    /// The "map" key set here is what GetLobbies filters on, and ugchandle and ugctime are what
    /// joiners parse in OnLobbyEnter. A failed result reopens map selection.
    /// </summary>
    void OnLobbyCreated(LobbyCreated_t response, bool bIOFailure)
    {
        Debug.Log("OnLobbyCreated");
        boolWaitLobbyCall = false;
        if(bIOFailure)
        {
            Debug.LogError("bIOFailure");
            return;
        }
        if(response.m_eResult == EResult.k_EResultOK)
        {
            m_SteamIDLobby = new CSteamID(response.m_ulSteamIDLobby);
            SteamMatchmaking.SetLobbyData(m_SteamIDLobby, "map", ugcDetail.m_rgchTitle);
            SteamMatchmaking.SetLobbyData(m_SteamIDLobby, "ugchandle", ugcDetail.m_hFile.ToString());
            SteamMatchmaking.SetLobbyData(m_SteamIDLobby, "ugctime", ugcDetail.m_rtimeUpdated.ToString());
            //进入这个Lobby内做同步数据等事情
            EnterRoom();
        }
        else
        {
            Debug.LogError(response.m_eResult);
            MapSelectPanel.Instance.Open();
        }
    }

    public override void Open()
    {
        base.Open();
        PlayMode.currentMode = MultiPlayMode.Instance;
        ServerListPanel.Instance.GetLobbies();
        TouchManager.focusUI = this;
    }
    List<CSteamID> lobbies = new List<CSteamID>();
    /// <summary>
    /// Clears the stored IDs and rows before requesting, so rows from the last list don't linger.
    /// Only lobbies whose "map" value isn't empty are requested, with the default distance filter.
    /// </summary>
    public void GetLobbies()
    {
        lobbies.Clear();
        foreach (Transform item in scroll)
        {
            Destroy(item.gameObject);
        }
        SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault);
        SteamMatchmaking.AddRequestLobbyListStringFilter("map", string.Empty, ELobbyComparison.k_ELobbyComparisonNotEqual);

        var handle = SteamMatchmaking.RequestLobbyList();
        this.m_SteamCallResultLobbyMatchList = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList);
        this.m_SteamCallResultLobbyMatchList.Set(handle);
        waitIcon.IsVisible = true;
    }
    // 因为这里是网络异步回调，所以必须要声明为函数回调的类型CallResult;而非;
    CallResult<LobbyMatchList_t> m_SteamCallResultLobbyMatchList;
    // 大厅回调的函数
    void OnLobbyMatchList(LobbyMatchList_t response, bool bIOFailure)
    {
        // Adds one row per matching lobby, with its map title and member count such as "2/6".
        waitIcon.IsVisible = false;
        Debug.Log("OnLobbyMatchList " + response.m_nLobbiesMatching);
        if (bIOFailure)
        {
            Debug.LogError("bIOFailure");
            return;
        }
        for (int i = 0; i < response.m_nLobbiesMatching; i++)
        {
            var id = SteamMatchmaking.GetLobbyByIndex(i);
            var info = SteamMatchmaking.GetLobbyData(id, "map");
            var num = SteamMatchmaking.GetNumLobbyMembers(id);
            var maxNum = SteamMatchmaking.GetLobbyMemberLimit(id);
            lobbies.Add(id);
            var t = Instantiate(this.serverInforPrefab) as Transform;
            t.parent = scroll;
            t.transform.Find("name").GetComponent<dfLabel>().Text = info;
            t.transform.Find("players").GetComponent<dfLabel>().Text = num.ToString() + "/" + maxNum.ToString();
            t.GetComponent<dfControl>().ResetLayout();
            t.GetComponent<dfControl>().PerformLayout();
            // A copy of i is needed here, because the lambda would otherwise capture the loop
            // variable and see its final value.
            var index = i;
            t.GetComponent<dfControl>().Click += (x,y)=>{Join(lobbies[index]);};
        }
    }
    //加入LOBBY
    void Join(CSteamID id)
    {
        // Ignores clicks while another request is pending. The lobby ID is remembered so that the
        // failure paths can leave it.
        if(boolWaitLobbyCall)
        {
            Debug.LogWarning("wait for join Lobby callback");
            return;
        }
        this.m_SteamIDLobby = id;
        var handle=SteamMatchmaking.JoinLobby(id);
        this.m_SteamCallResultLobbyEnter = CallResult<LobbyEnter_t>.Create(OnLobbyEnter);
        this.m_SteamCallResultLobbyEnter.Set(handle);
        // Our Handler will be called when the Call Result Handle is `finally` finished.
        boolWaitLobbyCall = true;
    }
    CallResult<LobbyEnter_t> m_SteamCallResultLobbyEnter;
    DateTime ugcUpdateTime;
    /// <summary>
    /// Any IO failure, an unsuccessful enter response, or a missing or unparsable ugctime or
    /// ugchandle makes the client leave the lobby and refresh the list.
    /// </summary>
    void OnLobbyEnter(LobbyEnter_t response, bool bIOFailure)
    {
        Debug.Log("OnLobbyEnter");
        boolWaitLobbyCall = false;
        var id = new CSteamID(response.m_ulSteamIDLobby);
        var ugcString = SteamMatchmaking.GetLobbyData(id, "ugchandle");
        var ugcTime = SteamMatchmaking.GetLobbyData(id,"ugctime");
        uint time;
        ulong ugcID;
        if (bIOFailure || response.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess
            || !uint.TryParse(ugcTime, out time) || !ulong.TryParse(ugcString, out ugcID))
        {
            SteamMatchmaking.LeaveLobby(m_SteamIDLobby);
            GetLobbies();
            return;
        }
        // The update time is kept in a field because the download callback later stamps it on the
        // file.
        ugcUpdateTime = CommonUtility.UnixTime2DataTime(time);
        var ugc = new UGCHandle_t(ugcID);
        var tmpFileName = CommonUtility.GetTmpFileName(ugc);

        if (File.Exists(tmpFileName))
        {
            var fileInfo = new FileInfo(tmpFileName);
            // A cached file counts as current only when its UTC write time exactly equals the
            // lobby's update time.
            if (fileInfo.LastWriteTimeUtc == ugcUpdateTime)
            {
                Debug.Log("直接使用已有地图");
                this.mapBytes = File.ReadAllBytes(tmpFileName);
                EnterRoom();
                return;
            }
            else
            {
                Debug.Log("重新下载过期地图");
            }
        }
        else
        {
            Debug.Log("本地无地图");
        }
        var handle = SteamRemoteStorage.UGCDownloadToLocation(ugc, tmpFileName, 0);
        this.m_SteamCallResultRemoteStorageDownloadUGCResult_t = CallResult<RemoteStorageDownloadUGCResult_t>.Create(OnRemoteStorageDownloadUGCResult_t);
        m_SteamCallResultRemoteStorageDownloadUGCResult_t.Set(handle);
    }
    CallResult<RemoteStorageDownloadUGCResult_t> m_SteamCallResultRemoteStorageDownloadUGCResult_t;
    /// <summary>
    /// On success, this sets the file's write time to the lobby's update time so the next join uses
    /// the cache. On failure, it leaves the lobby and refreshes the list.
    /// </summary>
    void OnRemoteStorageDownloadUGCResult_t(RemoteStorageDownloadUGCResult_t response, bool bIOFailure)
    {
        if (response.m_eResult == EResult.k_EResultOK)
        {
            var tmpFileName = CommonUtility.GetTmpFileName(response.m_hFile);

            var fileInfo = new FileInfo(tmpFileName);
            fileInfo.LastWriteTimeUtc = ugcUpdateTime;
            var tmpData = File.ReadAllBytes(tmpFileName);
            Debug.Log("地图下载完成");
            this.mapBytes = tmpData;
            EnterRoom();
        }
        else
        {
            Debug.LogError("OnRemoteStorageDownloadUGCResult_t " + response.m_eResult + ":" + response.m_pchFileName);
            SteamMatchmaking.LeaveLobby(m_SteamIDLobby);
            GetLobbies();
        }
    }

    /// <summary>
    /// The create and join paths both end here: the browser closes before PvPGame starts with the
    /// stored map bytes and lobby ID.
    /// </summary>
    void EnterRoom()
    {
        Debug.Log("EnterRoom");
        this.Close();
        PvPGame.Instance.JoinRoom(this.mapBytes,this.m_SteamIDLobby);
    }
}
