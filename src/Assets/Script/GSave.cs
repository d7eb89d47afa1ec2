/*
 * Keeps island and army state that changes with elapsed UTC time. ArmyBase regenerates points and
 * battery from a stored value and its timestamp, up to a cap. IslandBase's capture point is
 * recalculated each time it is read.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ArmyBase {

    public const int maxBattery = 10;

    [Serializable]
    public class ShipInfor {
        public string name;
        public byte[] data;
    }

    public static int GetPts(int oldValue, float rate, DateTime calculateTime) {
        // Elapsed seconds times rate, truncated, are added to the old value. For example, 10
        // points at rate 0.5 after 60 s gives 40, then it is capped by GetPtsCapacity.
        int newPts = oldValue + (int)((DateTime.UtcNow - calculateTime).TotalSeconds * rate);
        newPts = Math.Min(newPts, GetPtsCapacity());
        return newPts;
    }
    public static float GetBattery(float oldValue, DateTime calculateTime) {
        // The rate is maxBattery * 2 per 86400 s, so an empty battery refills in 43200 s. Each
        // gain is truncated to whole units and capped at maxBattery.
        float newpts = oldValue + (int)((DateTime.UtcNow - calculateTime).TotalSeconds * maxBattery * 2.0 / 86400);
        newpts = Math.Min(newpts, maxBattery);
        return newpts;
    }
    public static int GetPtsCapacity() {
        return GSet.islandShipPtCapacity * 2;
    }
}

[Serializable]
public class IslandBase {
    public string name = string.Empty;
    public Vector2Int pos;
    public List<int> armyList = new List<int>();
    public int playerID;
    float m_CapturePoint = 0;
    public DateTime calTime;
    public bool boolInvade = false;

    public override string ToString() {
        return base.ToString() + pos;
    }
    public float capturePoint {
        set {
            m_CapturePoint = value;
            calTime = DateTime.UtcNow;
        }
        // An invaded island gains elapsed seconds times army count (3 armies over 2 s gives +6).
        // Otherwise the point decays by 0.5 per second, floored at 0. calTime is reset so that the
        // next read counts only new time.
        get {
            if (boolInvade) {
                m_CapturePoint += (float)(DateTime.UtcNow - calTime).TotalSeconds * armyList.Count;
            }
            else {
                m_CapturePoint -= (float)(DateTime.UtcNow - calTime).TotalSeconds * 0.5f;
                m_CapturePoint = Math.Max(m_CapturePoint, 0);
            }
            calTime = DateTime.UtcNow;
            return m_CapturePoint;
        }
    }

    public void RefreshCapturePoint() {
        // Reading the property folds the elapsed time into the stored value.
        float t = capturePoint;
    }

}
