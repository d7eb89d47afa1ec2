/*
 * Builds the in-match form of a networked PvP participant. LoadData spawns a new Ship from
 * serialized data, ties it to this player's team and Steam account ID, and registers it with
 * BattleManager. It can also attach a floating name and avatar label to that ship. LoadAvatar
 * fills avatarTex from the image bytes it is given, or from Steam's small friend avatar. The label
 * reads avatarTex when LoadData builds it, so LoadAvatar has to run first for the picture to show.
 */
using UnityEngine;
using Steamworks;
using System;

[Serializable]
public class PvPPlayer
{
    public CSteamID steamID;
    public Ship ship;

    public string nickName;
    public byte team;
    public Texture2D avatarTex;

    public Vector3 pos;
    public float rotY = 0;

    public int kill;
    public int die;
    //PING值
    public int delay;
    //当前飞机使用次数
    public int usedShip;

    /// <summary>
    /// Each load is counted in usedShip, and any ship this player already owns is destroyed first,
    /// so only the newest ship remains.
    /// </summary>
    public void LoadData(byte[] data, bool bNamePad)
    {
        usedShip++;
        if (ship)
        {
            GameObject.Destroy(ship.gameObject);
        }

        ship = GameObject.Instantiate(CommonPrefab.Instance.Ship_prefab) as Ship;
        ship.player = this;
        ship.team = (Vehicle.Team)team;
        // The network ID is the 32-bit Steam account ID cast to int.
        ship.netID = (int)steamID.GetAccountID().m_AccountID;
        ship.LoadData(data);
        BattleManager.Instance.AddShip(ship);

        if (bNamePad)
        {
            //姓名版
            var p = GameObject.Find("/UIRoot/PVP").GetComponent<dfControl>().AddPrefab(BattlePrefab.Instance.playerNamePrefab);

            var lable = p.transform.Find("label").GetComponent<dfRichTextLabel>();
            lable.Text = nickName;
            // Team 0 gets blue text and any other team gets red.
            lable.Color = team == 0 ? Color.blue : Color.red;
            p.transform.Find("avatar").GetComponent<dfTextureSprite>().Texture = avatarTex;

            var follow3dui = p.GetComponent<Follow3DUI>();
            // The label is set to follow the ship's transform with autoDestory on, and SendToBack
            // places it behind its sibling PVP controls.
            follow3dui.attach = ship.trans;
            follow3dui.autoDestory = true;
            p.SendToBack();
        }
    }

    public void LoadAvatar(byte[] avatar)
    {
        // Avatars are always 32x32 and point-filtered, so pixels stay sharp when they are scaled
        // up.
        int w = 32;
        avatarTex = new Texture2D(w, w, TextureFormat.ARGB32, false);
        avatarTex.filterMode = FilterMode.Point;

        if (avatar == null)
        {
            // Steam returns RGBA rows from top to bottom at 4 bytes per pixel. A failed read is
            // only logged, and the loop still copies the buffer.
            int iImage = SteamFriends.GetSmallFriendAvatar(steamID);
            int imageSizeInBytes = 4 * w * w;
            byte[] imageBuffer = new byte[imageSizeInBytes];
            bool success = SteamUtils.GetImageRGBA(iImage, imageBuffer,
                                                    imageSizeInBytes);
            if (!success)
            {
                Debug.LogError("GetImageRGBA fail");
            }

            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < w; y++)
                {
                    int offset = y * w * 4 + x * 4;
                    Color color = new Color(imageBuffer[offset] / 255.0f,
                                          imageBuffer[offset + 1] / 255.0f,
                                          imageBuffer[offset + 2] / 255.0f,
                                          imageBuffer[offset + 3] / 255.0f);
                    // Rows are flipped because Texture2D rows start at the bottom. With w = 32,
                    // source row y = 0 lands on row 31, and pixel (1, 2) is read from offset 2*128
                    // + 4 = 260.
                    avatarTex.SetPixel(x, w - y - 1, color);
                }
            }
            avatarTex.Apply();
        }
        else
        {
            // Bytes that are passed in are decoded by LoadImage as an encoded image, which may
            // resize the texture to the image's own size.
            avatarTex.LoadImage(avatar);
        }
    }
}

public class LocalPlayer : PvPPlayer
{
    public LocalPlayer()
    {
    }
}

public class RemotePlayer : PvPPlayer
{

}
