/*
 * Finds groups of adjacent devices of the same type and merges each group that fills a complete
 * square into one enlarged device. StyleManager.Validate clears every device's style state, then
 * repeatedly takes the first unassigned device and grows a group from it through four-way
 * neighbours on the same layer. Each group of two or more is passed to the first device's
 * SquareStyle. That style measures the group's bounding rectangle with Style.GetRect and combines
 * the group only when it is square and fully occupied. Each successful combination is reported
 * through onCombine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SquareStyle : Style
{
    /// <summary>
    /// Shared by every device of one combined square; the core holds the merged position, and the
    /// rectangle supplies scale and centre.
    /// </summary>
    public class SqureInfor
    {
        public IntRect rect;
        public int posX;
        public int posY;
        public int posZ;
        public Device core;
        public List<Device> deviceList = new List<Device>();
    }

    /// <summary>
    /// Returns null unless the devices fill their bounding rectangle exactly, the rectangle is
    /// square, and there are at least two devices. For example, a width and height of 2 need
    /// exactly four devices; three devices in that rectangle fail.
    /// </summary>
    public SqureInfor Validate(List<Device> connectList)
    {
        SqureInfor sinfor = new SqureInfor();
        sinfor.deviceList = connectList;
        GetRect(connectList, out sinfor.rect);
        int width = sinfor.rect.width;
        int height = sinfor.rect.height;
        int count = width * height;
        if (connectList.Count == count && count > 1 && width == height)
        {
            // Combining changes the devices in place, so it happens only after the shape check has
            // passed.
            Combine(sinfor);
            return sinfor;
        }
        return null;
    }

    //合併
    protected void Combine(SqureInfor sinfor)
    {
        //找出核心組件
        sinfor.core = sinfor.deviceList[0];
        //組件之間互相連結狀態
        CubeCombine cubeCombine = new CubeCombine();
        // Every member, the core included, points at the same SqureInfor; only the first device
        // stays active and enabled.
        for (int i = 0; i < sinfor.deviceList.Count; i++)
        {
            Device device = sinfor.deviceList[i];
            device.combineInfor = sinfor;
            cubeCombine += device.cube;
            if (i != 0)
            {
                device.gameObject.SetActive(false);
                device.enabled = false;
            }
        }

        int max = sinfor.rect.width;
        // The core's combineInfor is cleared while its grid position is copied and then set back.
        sinfor.core.combineInfor = null;
        sinfor.posX = sinfor.core.posX;
        sinfor.posY = sinfor.core.posY;
        sinfor.posZ = sinfor.core.posZ;
        sinfor.core.combineInfor = sinfor;
        //放大初試組件
        sinfor.core.trans.localScale = Vector3.one * max;

        // Ship devices are placed in the ship's local grid space; other devices are offset by the
        // vehicle's world position so the rectangle centre becomes local.
        if (sinfor.core.vehicle is Ship)
        {
            // The rectangle's y axis holds grid z, so center.y goes into the z component.
            sinfor.core.trans.localPosition = new Vector3(sinfor.rect.center.x, sinfor.posY, sinfor.rect.center.y);
        }
        else
        {
            sinfor.core.trans.localPosition = new Vector3(sinfor.rect.center.x - sinfor.core.vehicle.trans.position.x, sinfor.posY, sinfor.rect.center.y - sinfor.core.vehicle.trans.position.z);
        }
        // The core's stats are recalculated last, after combineInfor, scale and position are all
        // in place.
        sinfor.core.CaculateState();
        sinfor.core.cube.CaculateState();
    }
}
public class Style
{
    /// <summary>
    /// Expects at least one device, because connectList[0] decides the coordinate source. The min
    /// and max start at opposite int extremes, so the first device sets all four bounds.
    /// </summary>
    protected void GetRect(List<Device> connectList, out IntRect rect)
    {
        rect = new IntRect();
        rect.xMin = int.MaxValue;
        rect.xMax = int.MinValue;
        rect.zMin = int.MaxValue;
        rect.zMax = int.MinValue;
        int i, k;
        if (connectList[0].vehicle is Ship)
        {
            foreach (Device device in connectList)
            {
                i = device.posX;
                k = device.posZ;

                if (i < rect.xMin)
                {
                    rect.xMin = i;
                }
                if (i > rect.xMax)
                {
                    rect.xMax = i;
                }
                if (k < rect.zMin)
                {
                    rect.zMin = k;
                }
                if (k > rect.zMax)
                {
                    rect.zMax = k;
                }
            }
        }
        else
        {
            foreach (Device device in connectList)
            {
                // Non-ship devices round their world position to the nearest cell; for example 2.5
                // gives 3 and 2.4 gives 2.
                i = CommonUtility.FloorToInt(device.trans.position.x + 0.5f);
                k = CommonUtility.FloorToInt(device.trans.position.z + 0.5f);

                if (i < rect.xMin)
                {
                    rect.xMin = i;
                }
                if (i > rect.xMax)
                {
                    rect.xMax = i;
                }
                if (k < rect.zMin)
                {
                    rect.zMin = k;
                }
                if (k > rect.zMax)
                {
                    rect.zMax = k;
                }
            }
        }
    }
}
public static class StyleManager
{
    /// <summary>
    /// Invoked once for each square that combines, and only when a handler is attached.
    /// </summary>
    public static Action<SquareStyle.SqureInfor> onCombine;
    public static void Validate(List<Device> deviceList)
    {
        // Works on a copy so that grouping can remove entries without changing the caller's list.
        List<Device> devicesLeft = new List<Device>();
        devicesLeft.AddRange(deviceList);

        foreach (Device device in devicesLeft)
        {
            device.ClearStyleState();
        }

        // Each pass removes at least the seed device, so the loop ends once every device has been
        // placed in a group.
        while (devicesLeft.Count > 0)
        {
            Device p1 = devicesLeft[0];
            List<Device> group = GetGroup(p1, ref devicesLeft);
            if (group.Count > 1)
            {
                SquareStyle style = p1.GetStyle();
                if (style != null)
                {
                    SquareStyle.SqureInfor sinfor = style.Validate(group);
                    if (sinfor != null && onCombine != null)
                    {
                        onCombine(sinfor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ships supply their own device list; in other cases the devices are taken from the whole map.
    /// </summary>
    public static void ValidateOnEdit()
    {
        List<Device> deviceList;

        if (BaseDesign.Instance.vehicle is Ship)
        {
            deviceList = BaseDesign.Instance.vehicle.GetDeviceList();
        }
        else
        {
            deviceList = MapData.Instance.GetAllDevices();
        }

        Validate(deviceList);
    }

    //把剩下的元件分群
    private static List<Device> GetGroup(Device d, ref List<Device> leftList)
    {
        List<Device> connectList = new List<Device>();
        connectList.Add(d);
        leftList.Remove(d);
        FindConnectSameParts(ref connectList, ref leftList, d);
        return connectList;
    }
    //尋找相鄰的同類型零件
    private static void FindConnectSameParts(ref List<Device> connectList, ref List<Device> leftList, Device device)
    {
        List<Device> foundList = new List<Device>();
        // Matches are removed as they are found, and i is stepped back so the element that shifts
        // into the gap is not skipped.
        for (int i = 0; i < leftList.Count; i++)
        {
            if (leftList[i].typeIndex == device.typeIndex)
            {
                if (IsNeighbor(device, leftList[i]))
                {
                    foundList.Add(leftList[i]);
                    connectList.Add(leftList[i]);
                    leftList.RemoveAt(i);
                    i--;
                }
            }
        }

        // The recursion runs after the scan, once the new members are already gone from leftList,
        // so no device is added twice.
        foreach (var found in foundList)
        {
            FindConnectSameParts(ref connectList, ref leftList, found);
        }
    }
    //判斷是否相鄰
    private static bool IsNeighbor(Device p1, Device p2)
    {
        if (p1.posY != p2.posY)
        {
            return false;
        }

        int x1, x2, z1, z2;
        if (p1.vehicle is Ship)
        {
            x1 = p1.posX;
            z1 = p1.posZ;
            x2 = p2.posX;
            z2 = p2.posZ;
        }
        else
        {
            x1 = CommonUtility.FloorToInt(p1.trans.position.x + 0.5f);
            z1 = CommonUtility.FloorToInt(p1.trans.position.z + 0.5f);
            x2 = CommonUtility.FloorToInt(p2.trans.position.x + 0.5f);
            z2 = CommonUtility.FloorToInt(p2.trans.position.z + 0.5f);
        }
        if ((x1 - 1 == x2 && z1 == z2)
        || (x1 + 1 == x2 && z1 == z2)
        || (x1 == x2 && z1 - 1 == z2)
        || (x1 == x2 && z1 + 1 == z2))
        {
            return true;
        }
        return false;
    }
}
