/*
 * Holds what the client knows about an island player: identity, map position, ship list, and two
 * resources that grow over time and are brought up to date through ArmyBase on each read. Avatars
 * are fetched lazily. Callers register with AddAvatarListener and wait until the server's reply
 * reaches SetAvatar. At most five requests are in flight across all players, and the rest are
 * queued in a shared static queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[System.Serializable]
public class IslandPlayer
{
    public string nickname;
    public int playerID;

    Texture2D avatarTex;
    Material avatarMat;

    public int king;

    public int islandNum;
    public Vector2Int pos;

    private float m_Battery;
    DateTime batteryTime; // the battery's own clock: a read of one doesn't eat the time the other counts
    public float battery {
        get
        {
            // Each read applies the growth since the last read or write and then restarts the
            // clock.
            m_Battery = ArmyBase.GetBattery(m_Battery, batteryTime);
            batteryTime = DateTime.UtcNow;
            return m_Battery;
        }
        set {
            // Writes are clamped to the range 0 to ArmyBase.maxBattery.
            m_Battery = Mathf.Clamp(value, 0, ArmyBase.maxBattery); 
            batteryTime = DateTime.UtcNow; 
        }
    }
    private int m_ArmyPts;
    public int armyPts {
        get
        {
            // The growth rate is the island count, with a minimum of 1.
            float rate = Mathf.Max(1, islandNum);
            // For example, with m_ArmyPts at 10, a rate of 2 and GetPts returning 13,
            // calculateTime moves forward by 1.5 seconds.
            int pts = ArmyBase.GetPts(m_ArmyPts, rate, calculateTime);
            calculateTime = calculateTime.AddSeconds((pts - m_ArmyPts) / rate); // the part of a point not made yet goes on counting
            m_ArmyPts = pts;
            return m_ArmyPts;
        }
        set
        {
            // Writes are clamped between 0 and the current point capacity, and they restart the
            // clock.
            m_ArmyPts = Mathf.Clamp(value, 0, ArmyBase.GetPtsCapacity());
            calculateTime = DateTime.UtcNow;
        }
    }
    public DateTime calculateTime;

    bool boolDownloading = false;

    public List<ArmyBase.ShipInfor> shipInfors = new List<ArmyBase.ShipInfor>();

    private List<Action<Material>> listeners = new List<Action<Material>>();

    /// <summary>
    /// 供存储当前正在下载头像的玩家数量不超过 5 个
    /// </summary>
    static int downloadingRequestNum = 0;
    static Queue<BE> cachedRequests = new Queue<BE>();

    /// <summary>
    /// An avatar that is already loaded is delivered at once. Otherwise the listener waits, and
    /// only the first waiting call sends or queues a getAvatar request.
    /// </summary>
    public void AddAvatarListener(Action<Material> listener)
    {
        if (avatarMat)
        {
            listener.Invoke(avatarMat);
        }
        else
        {
            listeners.Add(listener);
            if (!boolDownloading)
            {
                var be = BE.New("getAvatar", playerID);
                if (downloadingRequestNum < 5)
                {
                    downloadingRequestNum++;
                    Net.TrySend(be);
                }
                else
                {
                    cachedRequests.Enqueue(be);
                }
                boolDownloading = true;
            }
        }
    }

    public void SetAvatar(byte[] data)
    {
        // Each reply frees a slot. Either a queued request takes the slot over and the count stays
        // the same, or the count drops by one.
        if (cachedRequests.Count > 0)
        {
            Net.TrySend(cachedRequests.Dequeue());
        }
        else if (downloadingRequestNum > 0)
        {
            downloadingRequestNum--;
        }

        // An Unlit/Texture material wraps the decoded image. Waiting listeners are called once and
        // then removed.
        avatarMat = new Material(Shader.Find("Unlit/Texture"));
        avatarTex = new Texture2D(32, 32, TextureFormat.ARGB32, false);
        avatarTex.filterMode = FilterMode.Point;
        avatarTex.LoadImage(data);
        avatarMat.mainTexture = avatarTex;

        foreach (var listener in listeners)
        {
            listener.Invoke(avatarMat);
        }
        listeners.Clear();
    }
}
