using UnityEngine;
using System;

/// <summary>
/// 舰船的物理部分：像Terrain一样为每个方块生成碰撞体，碰到地形时通知onCollideTerrain
/// </summary>
public class AirShipPhysX : MonoBehaviour
{
    public event Action onCollideTerrain;

    CapsuleCollider[,] capsules;
    Vehicle vehicle;
    Vector3 lastPos;
    bool boolTouchTerrain;

    void Awake()
    {
        vehicle = GetComponent<Vehicle>();
        capsules = new CapsuleCollider[Chunk.size, Chunk.size];
        vehicle.chunk.onAddCube += v =>
        {
            // a reload (Chunk.Clear) drops the cubes without a word: their colliders go with them
            for (int x = 0; x < Chunk.size; x++)
                for (int z = 0; z < Chunk.size; z++)
                    if (capsules[x, z] != null && vehicle.chunk.cubes[x, z] == null)
                    {
                        Destroy(capsules[x, z]);
                        capsules[x, z] = null;
                    }
            var c = capsules[v.x, v.z] ?? gameObject.AddComponent<CapsuleCollider>();
            c.radius = 0.5f;
            capsules[v.x, v.z] = c;
            SetHeight(c, v);
        };
        vehicle.chunk.onChangeHeight += v =>
        {
            if (v.y == 0) return;
            SetHeight(capsules[v.x, v.z], v);
        };
        vehicle.chunk.onRemoveCube += (x, z) =>
        {
            Destroy(capsules[x, z]);
            capsules[x, z] = null;
        };
    }

    static void SetHeight(CapsuleCollider c, Vector3Int v)
    {
        c.center = new Vector3(v.x - Chunk.size / 2, v.y / 2f - 1f, v.z - Chunk.size / 2);
        c.height = v.y;
    }

    /// <summary>
    /// 地形是实心的：撞上时退回上一个位置，并通知一次
    /// </summary>
    void FixedUpdate()
    {
        bool touch = false;
        int mask = 1 << SPhyxManager.Instance.terrainLayer;
        foreach (var c in capsules)
        {
            if (c != null && Physics.OverlapSphere(transform.TransformPoint(c.center), 0.45f, mask).Length > 0)
            {
                touch = true;
                break;
            }
        }
        if (touch)
        {
            transform.position = lastPos;
            if (vehicle.rigid)
                vehicle.rigid.velocity = Vector3.zero;
            if (!boolTouchTerrain && onCollideTerrain != null)
                onCollideTerrain();
        }
        else
        {
            lastPos = transform.position;
        }
        boolTouchTerrain = touch;
    }
}
