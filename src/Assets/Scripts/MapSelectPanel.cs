/*
 * Picks a multiplayer map from a remote file view filtered by the "MPMap" tag and the current play
 * mode, plus a player count that cycles through playerNumList. A single click loads the map into
 * LevelData as a preview. The fight button or a double click passes the map details, bytes and
 * player count to onOK.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class MapSelectPanel : Panel, EscapeHandler
{
    public static MapSelectPanel Instance { get; private set; }
    public dfControl addPlayerNumButton;
    public dfControl reducePlayerNumButton;
    public dfControl fightButton;
    public dfLabel playerNumLabel;
    public dfLabel betLabel;
    public Action<SteamUGCDetails_t, byte[], byte> onOK;
    int playerNumIndex = 0;
    int betNumIndex = 0;
    public int[] playerNumList;
    public int[] betList;
    RemoteFileView remoteView;
    SteamUGCDetails_t mapDetail;
    byte[] mapBytes;
    void Start()
    {
        Instance = this;
        addPlayerNumButton.Click += delegate { ChangePlayerNum(1); };
        reducePlayerNumButton.Click += delegate { ChangePlayerNum(-1); };
        fightButton.Click += delegate
        {
            OnOK();
        };
        // Starting from index 0, the wrap maps this step of 3 to 3 modulo the list length, e.g.
        // index 1 for a two-entry list.
        ChangePlayerNum(3);
    }

    public bool OnEscape()
    {
        Close();
        return true;
    }

    public void OnEscapeTo()
    {
        Open();
    }

    void ChangePlayerNum(int add)
    {
        playerNumIndex += add;
        // Wraps the index in both directions; with four entries, index 0 plus -1 gives (-1 % 4 +
        // 4) % 4 = 3.
        playerNumIndex = (playerNumIndex % playerNumList.Length + playerNumList.Length) % playerNumList.Length;
        playerNumLabel.Text = playerNumList[playerNumIndex] + " vs " + playerNumList[playerNumIndex];
    }

    void ChangeBetNum(int add)
    {
        betNumIndex += add;
        betNumIndex = (betNumIndex % betList.Length + betList.Length) % betList.Length;
        betLabel.Text = betList[betNumIndex].ToString();
    }

    public override void Open()
    {
        base.Open();
        List<string> tag = new List<string>();
        tag.Add("MPMap");
        tag.Add(PlayMode.currentMode.mode.ToString());
        // Open creates a fresh remote view each time, and Close destroys it.
        remoteView = RemoteFileView.CreateInstance(null);
        remoteView.onClick = OnClickItem;
        remoteView.onDbClick = OnDBClickItem;
        remoteView.Show(Translator.Instance.Translate("selectmap"), tag);
        TouchManager.focusUI = this;
    }

    public override void Close()
    {
        base.Close();
        if (remoteView)
            Destroy(remoteView.gameObject);
    }

    void OnClickItem(object details, byte[] bytes)
    {
        mapDetail = (SteamUGCDetails_t)details;
        mapBytes = bytes;
        LevelData.Instance.LoadBytes(bytes, false);
    }

    public void OnDBClickItem(object details, byte[] bytes)
    {
        OnOK();
    }

    void OnOK()
    {
        // Nothing happens until a map has been clicked and its bytes stored.
        if (mapBytes == null)
        {
            return;
        }
        // The panel and its remote view close before onOK runs.
        Close();
        onOK(mapDetail, mapBytes, (byte)playerNumList[playerNumIndex]);
    }
}
