/*
 * Builds and owns the grid of Terrain chunks for a map, centred on the origin. The chunks are
 * stored in terrainList in row order (x fastest, then z), matching visibleRect. Team and height
 * limit are kept here, pushed to every chunk when they change and given to new chunks in SetRange.
 * Chunk edits flow out through onChange. Editor edits mark the AutoSaver task dirty, and that task
 * later runs Save, which serialises width, height and every chunk's bytes into onSave.
 * RandomIsland generates a seeded 4x4 chunk island and loads it through SetRange.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// 地图：由Terrain区块（每块16*16方块）组成的网格
public class MapData : MonoBehaviour {
    public static MapData Instance { get; private set; }

    // 地形区块预制体
    public Terrain terrainPrefab;
    public List<Terrain> terrainList = new List<Terrain>();
    // 区块索引范围（idX, idZ），地图以原点为中心
    public IntRect visibleRect = new IntRect(0, -1, 0, -1);
    public AutoSaver.Task saveTask;
    // 保存回调：地图数据（宽、高、各区块数据），是否强制
    public Action<BE, bool> onSave;
    // 任一区块地形改变（战斗中）
    public Action<Terrain, int, int, ChunkData.Data> onChange;

    Vehicle.Team m_Team = Vehicle.Team.Blue;
    int m_HeightLimit = 8;

    void Awake() {
        Instance = this;
    }

    void Start() {
        // Save runs only through this task, and OnChangeDataInEditor sets it dirty.
        saveTask = AutoSaver.Instance.CreateTask(Save);
    }

    public Vehicle.Team team {
        get { return m_Team; }
        set {
            m_Team = value;
            foreach (Terrain t in terrainList)
                t.team = value;
        }
    }

    // 地形可堆叠的最高高度
    public int heightLimit {
        get { return m_HeightLimit; }
        set {
            m_HeightLimit = value;
            foreach (Terrain t in terrainList)
                t.heightLimit = value;
        }
    }

    public void Clear() {
        foreach (Terrain t in terrainList) {
            // Chunks that Unity has already destroyed are skipped.
            if (t)
                Destroy(t.gameObject);
        }
        terrainList.Clear();
        visibleRect = new IntRect(0, -1, 0, -1);
    }

    // 新建width*height个区块，datas按行（先x后z）给出各区块数据，null为空地形
    public void SetRange(int width, int height, List<byte[]> datas) {
        Clear();
        // Width 3 gives x0 = -1 and ids -1..1. Width 4 gives x0 = -2 and ids -2..1.
        int x0 = -width / 2, z0 = -height / 2;
        visibleRect = new IntRect(x0, x0 + width - 1, z0, z0 + height - 1);
        float size = MapParams.Current.blockSize;
        for (int z = 0; z < height; z++) {
            for (int x = 0; x < width; x++) {
                Terrain t = Instantiate(terrainPrefab) as Terrain;
                t.name = "Terrain" + (x0 + x) + "_" + (z0 + z);
                t.idX = x0 + x;
                t.idZ = z0 + z;
                t.trans.parent = transform;
                t.trans.position = new Vector3((t.idX + 0.5f) * size, 0, (t.idZ + 0.5f) * size);
                t.team = m_Team;
                t.heightLimit = m_HeightLimit;
                t.onChangeTerrain = OnChangeTerrain;
                // The index follows row order. Missing or null entries leave the chunk with
                // default data.
                int i = z * width + x;
                if (datas != null && i < datas.Count && datas[i] != null)
                    t.LoadData(datas[i]);
                terrainList.Add(t);
            }
        }
    }

    public Terrain GetTerrainById(int x, int z) {
        if (x < visibleRect.xMin || x > visibleRect.xMax || z < visibleRect.zMin || z > visibleRect.zMax)
            return null;
        // For a rect of x -2..1 and z -2..1 (width 4), chunk (0, -1) maps to 1 * 4 + 2 = 6.
        return terrainList[(z - visibleRect.zMin) * visibleRect.width + x - visibleRect.xMin];
    }

    public List<Device> GetAllDevices() {
        List<Device> list = new List<Device>();
        foreach (Terrain t in terrainList)
            list.AddRange(t.GetDeviceList());
        return list;
    }

    // 按岛屿坐标生成的随机岛屿（同一岛屿总是相同）
    public void RandomIsland(IslandBase island) {
        const int num = 4;
        // Seeding from the position makes the same island produce the same map every time. The
        // offsets shift where Perlin noise is sampled.
        System.Random rd = new System.Random(island.pos.x * 73856093 ^ island.pos.z * 19349663);
        float ox = rd.Next(1000), oz = rd.Next(1000);
        // If Chunk.size is 16, the radius is 4 * 16 / 2 - 3 = 29 blocks from the centre.
        float radius = num * Chunk.size / 2 - 3;
        List<byte[]> datas = new List<byte[]>();
        for (int cz = 0; cz < num; cz++) {
            for (int cx = 0; cx < num; cx++) {
                ChunkData cd = new ChunkData();
                for (int ix = 0; ix < Chunk.size; ix++) {
                    for (int iz = 0; iz < Chunk.size; iz++) {
                        float bx = cx * Chunk.size + ix + 0.5f - num * Chunk.size / 2;
                        float bz = cz * Chunk.size + iz + 0.5f - num * Chunk.size / 2;
                        float r = Mathf.Sqrt(bx * bx + bz * bz) / radius;
                        float noise = Mathf.PerlinNoise((bx + ox) * 0.08f, (bz + oz) * 0.08f);
                        // At the centre, r = 0 gives 3 plus noise in ±1.5. At r = 1 only the noise
                        // remains, and beyond that the value falls below 0.
                        int h = Mathf.RoundToInt((1 - r * r) * 3f + (noise - 0.5f) * 3f);
                        // Heights are clamped to 0..3, with no device on any block.
                        cd.Set(ix, iz, new ChunkData.Data((byte)Mathf.Clamp(h, 0, 3), Device.noneDevice, 0));
                    }
                }
                datas.Add(cd.bytes);
            }
        }
        SetRange(num, num, datas);
    }

    public void OnChangeDataInEditor() {
        saveTask.boolDirty = true;
    }

    void OnChangeTerrain(Terrain t, int ix, int iz, ChunkData.Data d) {
        if (onChange != null)
            onChange(t, ix, iz, d);
    }

    // 地图数据：width、height，及按行的各区块数据chunk（与舰船相同的区块字节）
    void Save() {
        if (onSave == null)
            return;
        // Width and height come first, then one chunk entry per Terrain in terrainList order,
        // which is the row order SetRange reads back.
        BE be = BE.New("map").A("width", visibleRect.width).A("height", visibleRect.height);
        foreach (Terrain t in terrainList)
            be.A("chunk", t.chunk.GetDatas().bytes);
        // Save always passes force as true.
        onSave(be, true);
    }
}
