/*
 * Base class for block-built vehicles: it owns a Chunk of cubes, a BlockHull and the list of
 * Devices that sit on top of cubes. LoadData rebuilds everything from ChunkData bytes.
 * DynamicChangeDataAt applies one cell change, either in edit mode (instant removal) or in play
 * mode (devices die, cubes are blown). Both only set dirty flags, which FixedUpdate consumes by
 * recalculating device effects and then rebuilding geometry at most once per physics step.
 * NetUpdate passes the network frame to each enabled device and logs each device's exception
 * separately, so one failure does not stop the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class Vehicle : MonoBehaviour
{
    public enum Team
    {
        Blue,
        Red,
        Monster,
    }
    public Team team;

    [DatasourceAttribute]
    public int heightLimit {
		// Write-only; the value is passed straight to the chunk.
		set{chunk.heightLimit=value;}
	}

    public int NetFrame {get;set;}
    public bool NetFire {get;set;}

    public bool IsRemoteControl;

    /// <summary>
    /// 方块外壳
    /// </summary>
    public BlockHull blockHull;
    /// <summary>
    /// 场景对象
    /// </summary>
    public Transform trans;
    /// <summary>
    /// 坐标变换对象
    /// </summary>
    public Chunk chunk;
    public Rigidbody rigid;
    /// <summary>
    /// 载具对象管理列表
    /// </summary>
    protected List<Device> deviceList = new List<Device>();
    /// <summary>
    /// 攻击者？附带伤害的一方
    /// </summary>
    public Target attacker;
    public virtual Vector3 velocity
    {
        get
        {
            return Vector3.zero;
        }
    }
    public bool boolDead
    {
        get;
        protected set;
    }
    public bool boolMeshCollider;

    protected virtual void Awake()
    {
        trans = transform;
        // chunk must already be assigned before Awake, because it receives a back-reference here.
        chunk.vehicle = this;
        NetFire = true;
    }

    /// <summary>
    /// 刷新部件对舰船的影响系数
    /// </summary>
    protected virtual void RefreshDeviceAffect()
    {
        needRefreshDeviceAffect = false;
        for (int i = 0; i < deviceList.Count; i++)
        {
            deviceList[i].CaculateEffectToVehicle();
        }
    }

    /// <summary>
    /// 是否允许该舰船改写其他交通工具类型？与玩家是否操控有关？？
    /// </summary>
    public virtual bool CanChangeOtherData(Vehicle v)
    {
        return true;
    }
    /// <summary>
    /// 计算质量等参数？
    /// </summary>
    protected virtual void RefreshMass()
    {

    }
    protected virtual void Start()
    {
    }
    protected virtual void OnDestroy()
    {
    }
    #region Vehicle对方法过程的响应链(代理链)
    /// <summary>
    /// 该船上安装的部件与该船断开连接
    /// </summary>
    /// <param name="p"></param>
    public void RemoveParts(Device p)
    {
        // Only detaches the device; destroying its GameObject is left to the caller.
        deviceList.Remove(p);
        p.OnRemoveFromVehible();
        p.cube.topDevice = null;
    }
    /// <summary>
    /// 用于CoreVisualManager和BaseDesign的，为BaseDesign在界面中显示DeviceIcon方便
    /// </summary>
    /// <returns></returns>
    public List<Device> GetDeviceList()
    {
        return deviceList;
    }
    public virtual void Clear()
    {
        // Every device is detached and destroyed before the list, the chunk and the hull are
        // emptied.
        foreach (Device p in deviceList)
        {
            p.OnRemoveFromVehible();
            //删除部件游戏对象
            Destroy(p.gameObject);
        }
        deviceList.Clear();
        chunk.Clear();
        blockHull.Clear();
    }
    /// <summary>
    /// 载具加载方块数据信息（二进制流字节数组信息）
    /// </summary>
    /// <param name="bytes"></param>
    public void LoadData(byte[] bytes)
    {
        // Clearing first makes a reload replace the previous layout instead of merging with it.
        Clear();
        ChunkData cd = new ChunkData();
        cd.bytes = bytes;
        Vector3Int v;
        for (int x = 0; x < Chunk.size; x++)
        {
            for (int z = 0; z < Chunk.size; z++)
            {
                ChunkData.Data d = cd.Get(x, z);
                // Height 0 marks an empty cell, so devices are placed only on cubes that exist.
                if (d.height == 0)
                {
                    continue;
                }
                v.x = x;
                v.y = d.height;
                v.z = z;
                Cube c = chunk.AddInternal(v);
                if (d.device == Device.noneDevice)
                {
                    continue;
                }
                _AddDevice(x, z, d, c);
            }
        }
        // Called once after every cell is placed; subclasses hook in here.
        FinishLoad();
    }
    /// <summary>
    /// 添加新方块时，加入该方块对应可能存在的部件
    /// </summary>
    /// <param name="ix"></param>
    /// <param name="iz"></param>
    /// <param name="d"></param>
    /// <param name="cube"></param>
    void _AddDevice(int ix, int iz, ChunkData.Data d, Cube cube)
    {
        // An unknown device id leaves the cube without a device.
        Device deviceModel = PartsManager.Instance.Get(d.device);
        if (!deviceModel)
            return;
        Device newDevice = Instantiate(deviceModel) as Device;
        // Strips Unity's clone suffix, so "Cannon(Clone)" becomes "Cannon".
        newDevice.name = newDevice.name.Remove(newDevice.name.LastIndexOf("(Clone)"));
        newDevice.vehicle = this;
        newDevice.typeIndex = d.device;
        newDevice.trans.parent = trans;
        // Device positions are centred on the chunk: index minus half the size.
        newDevice.posX = ix - Chunk.size / 2;
        newDevice.posZ = iz - Chunk.size / 2;
        newDevice.rotation = d.rotation;
        newDevice.OnAddToVehicle();
        deviceList.Add(newDevice);
        cube.topDevice = newDevice;
    }

    public void DynamicChangeDataAt(int ix, int iz, ChunkData.Data d, bool isEdit = false)
    {
        // An emptied cell can never keep a device.
        if (d.height == 0)
        {
            d.device = Device.noneDevice;
        }
        Cube c = chunk.GetAtIndex(ix, iz);
        RefreshMass();
        // An existing device of a different type is removed: in play mode its body dies, in edit
        // mode it is destroyed and detached at once.
        if (c != null && c.topDevice && c.topDevice.typeIndex != d.device)
        {
            /// 删除（脱离载体）
            if (!isEdit)
            {
                c.topDevice.body.Die(null);
            }
            else
            {
                Destroy(c.topDevice.gameObject);
                RemoveParts(c.topDevice);
            }
        }
        if (c != null)
        {
            // A lower height in play mode blows the cube by the difference and removes it at 0. In
            // edit mode a nonzero target lowers it by one step, so height 3 set to 1 becomes 2.
            if (c.height > d.height)
            {
                /// 方块被替换成低等级
                if (!isEdit)
                {
                    c.Blow(c.height - d.height);

                    if (d.height == 0)
                    {
                        chunk.Remove(c);
                    }
                }
                else
                {
                    if (d.height == 0)
                    {
                        chunk.Remove(c);
                    }
                    else
                    {
                        //单纯删除方块
                        c.height -= 1;
                    }
                }
            }
            else if (c.height < d.height)
            {
                // Raising sets the new height directly.
                c.height = d.height;
            }
        }
        // 如果该方块的高 > 0
		// 添加方块，激活新方块处渲染组件
        if (d.height > 0)
        {
            // A missing cube is created at the target height.
            if (c == null)
            {
                c = chunk.AddInternal(new Vector3Int(ix, d.height, iz));
            }
			// 新方块中有部件，则
            if (d.device != Device.noneDevice)
            {
				// 若该方块处原先没有部件
                if (!c.topDevice)
                {
					// 给该方块加入新部件
                    _AddDevice(ix, iz, d, c);
                }
				// 更新该方块中附件的角度
                if (c.topDevice)
                    c.topDevice.rotation = d.rotation;
            }
        }
        //水平高度限制
        chunk.maxHeight = Mathf.Max(d.height, chunk.maxHeight);
        // The geometry rebuild is deferred to FixedUpdate, so several changes in one step are
        // combined into one rebuild.
        needRefreshGeometry = true;
    }
    /// <summary>
    /// 方块添加结束时，响应？服务器端使用
    /// </summary>
    /// <param name="ix"></param>
    /// <param name="iz"></param>
    /// <param name="d"></param>
    public virtual void NotifyChangeData(int ix, int iz, ChunkData.Data d) { }
    /// <summary>
    /// 服务器和客户端都可以用的方法
    /// </summary>
    public virtual void FinishLoad()
    {
        // A load marks both device effects and geometry for the next physics step.
        needRefreshGeometry = true;
        needRefreshDeviceAffect = true;
    }
    public bool needRefreshDeviceAffect;
    public virtual void RefreshGeometry()
    {
        needRefreshGeometry = false;
        //生成预览？？
        blockHull.GeneratePreview();
        // DestroyImmediate removes the old CombineChildren before a new one is added, so the hull
        // is recombined from scratch.
        if (GetComponent<CombineChildren>())
        {
            DestroyImmediate(GetComponent<CombineChildren>());
        }
        gameObject.AddComponent<CombineChildren>();
    }
    private bool needRefreshGeometry;
    protected bool hasMeshCollider;
    /// <summary>
    /// 清除物理材料
    /// </summary>
    protected void ClearMeshCollider()
    {
        if (hasMeshCollider)
        {
            MeshRenderer[] randerers = blockHull.GetComponentsInChildren<MeshRenderer>(false);
            foreach (MeshRenderer r in randerers)
            {
                MeshCollider c = r.GetComponent<MeshCollider>();
                if (c)
                {
                    Destroy(c);
                }
            }
            hasMeshCollider = false;
        }
    }
    #endregion
    /// <summary>
    /// BaseDesign编辑界面中重新绘制场景
    /// </summary>
    protected virtual void FixedUpdate()
    {
        // Device effects are refreshed before the geometry each step.
        if (needRefreshDeviceAffect)
        {
            RefreshDeviceAffect();
        }
        if (needRefreshGeometry)
        {
            RefreshGeometry();
        }
    }
    public void NetUpdate()
    {
        for (int i = 0; i < deviceList.Count; i++)
        {
            try
            {
                // Disabled devices are skipped and receive no network frame.
                if (deviceList[i].enabled)
                    deviceList[i].NetUpdate(NetFrame);
            }
            catch (System.Exception ec)
            {
                Debug.LogError("e:"+ec.Message+":"+ec.StackTrace);
            }
        }
    }
}
