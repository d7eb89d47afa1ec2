/*
 * Keeps one BoxCollider per column in a Chunk.size by Chunk.size grid. The colliders are created,
 * resized and destroyed as the chunk reports cube changes. Data edits are forwarded to
 * onChangeTerrain, and remote-controlled vehicles may not change terrain.
 */
using UnityEngine;
using System;

/// <summary>
/// 基础设计地形和巡洋舰总部、通道
/// </summary>
public class Terrain : Vehicle
{
    /// <summary>
    /// 该地形区块在MapData的terrainDatasources索引
    /// </summary>
    public int idX;
    public int idZ;
    protected override void Awake()
    {
        base.Awake();
        boxes = new BoxCollider[Chunk.size, Chunk.size];
        chunk.onAddCube += v =>
        {
            var b = gameObject.AddComponent<BoxCollider>();
            // Subtracting size/2 centres the grid on the transform. The y centre v.y/2 - 1 makes a
            // box of height v.y span from -1 to v.y - 1; for example, v.y = 4 gives centre 1 and
            // spans -1 to 3.
            b.center = new Vector3(v.x - Chunk.size / 2, v.y / 2f - 1f, v.z - Chunk.size / 2);
            b.size = new Vector3(1f, v.y, 1f);
            boxes[v.x, v.z] = b;
        };
        chunk.onChangeHeight += v =>
        {
            // A zero height leaves the existing box untouched.
            if (v.y == 0) return;
            var b = boxes[v.x, v.z];

            b.center = new Vector3(v.x - Chunk.size / 2, v.y / 2f - 1f, v.z - Chunk.size / 2);
            b.size = new Vector3(1f, v.y, 1f);
        };
        chunk.onRemoveCube += (x, z) =>
        {
            Destroy(boxes[x, z]);
            boxes[x, z] = null;
        };
    }
    public override bool CanChangeOtherData(Vehicle v)
    {
        return !v.IsRemoteControl;
    }
    /// <summary>
    /// 改变某个区块（terrainDatasource）中的地形方块
    /// </summary>
    public override void NotifyChangeData(int ix, int iz, ChunkData.Data d)
    {
        // With no subscriber, the change is dropped.
        if (onChangeTerrain == null)
        {
            return;
        }
        onChangeTerrain(this, ix, iz, d);
    }
    /// <summary>
    /// 地形修改消息回调 网络服务器使用
    /// </summary>
    public Action<Terrain, int, int, ChunkData.Data> onChangeTerrain;
    
    BoxCollider[,] boxes;
    public override void RefreshGeometry()
    {
        // The flag is set before the base rebuild so that the rebuild sees it.
        boolMeshCollider = true;
        base.RefreshGeometry();
    }
    public override void Clear()
    {
        base.Clear();
        ClearMeshCollider();
    }
}
