using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 物理对象的种类，部件、方块、子弹组合成掩码
/// </summary>
[Flags]
public enum SPhyxType
{
    None = 0,
    Device = 1,
    Cube1 = 2,
    CubeX = 4,
    Deco = 8,
}

public class SPhyxManager : MonoBehaviour
{
    public static SPhyxManager Instance { get; private set; }
    public int terrainLayer;

    void Awake()
    {
        Instance = this;
        terrainLayer = LayerMask.NameToLayer("Terrain");
    }

    /// <summary>
    /// 范围内其他队伍的、种类在掩码中的目标
    /// </summary>
    public void OverlapEnemyDevices(Vehicle self, Vector3 pos, float range, SPhyxType mask, ref List<Target> targets)
    {
        foreach (Collider c in Physics.OverlapSphere(pos, range))
        {
            Target target = null;
            SPhyxType type = SPhyxType.None;
            Device device = c.GetComponent<Device>();
            if (device != null)
            {
                target = device.body;
                type = device.GetSPhysxType();
            }
            else if (!c.isTrigger && c.GetComponent<Vehicle>() != null)
            {
                Vector3 center = c is CapsuleCollider ? (c as CapsuleCollider).center : (c as BoxCollider).center;
                Cube cube = c.GetComponent<Vehicle>().chunk.GetLocalPos(Mathf.RoundToInt(center.x), Mathf.RoundToInt(center.z));
                if (cube != null)
                {
                    target = cube;
                    type = cube.GetSPhysxType();
                }
            }
            if (target == null || (type & mask) == 0 || target.vehicle == null || target.vehicle.team == self.team
                || !target.IsAvailable() || targets.Contains(target))
                continue;
            targets.Add(target);
        }
    }
}
