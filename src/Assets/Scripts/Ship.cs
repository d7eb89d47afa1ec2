/*
 * Extends Vehicle into a rigidbody-driven ship: it keeps its yaw in rotationY and caps linear and
 * turning acceleration using force totals that RefreshDeviceAffect resets before the devices apply
 * their effects. Loading reads chunk bytes and a camera distance from a BE record. FinishLoad
 * recomputes mass and, when no devices were loaded, kills the ship at the end of the frame. A cell
 * cleared to height zero while a core is set triggers Validate, which clears cubes the validator
 * reports as separated. Death frees the rigidbody's constraints, spins the ship and destroys it
 * after three seconds; listeners can hook onDie, onDestroy and onChangeData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// 玩家乘坐的交通工具
/// 1、为BaseDesign中编辑和巡洋舰共享
/// </summary>
public class Ship : Vehicle
{
    public PvPPlayer player;

    public const float cliffHurtElapse = 2f;

    public Vector3 massCenter;

    public float rotateSpeed;

    /// <summary>
    /// Yaw in degrees; Start writes it back through rotationY so the transform matches it.
    /// </summary>
    float mRotY;

    public event System.Action onDie;
    public event System.Action onDestroy;

    public Transform massCenterTrans;

    [DatasourceAttribute]
    public float force = 200f;
    [DatasourceAttribute]
    public float rotForce = 800f;
    public AirShipPhysX shipPhysx;
    [UnityEngine.SerializeField]
    [DatasourceAttribute]
    public float maxAcc = 50f;
    [UnityEngine.SerializeField]
    [DatasourceAttribute]
    public float maxRotAcc = 600f;
    [DatasourceAttribute]
    [UnityEngine.SerializeField]
    public float damping = 2f;
    [UnityEngine.SerializeField]
    [DatasourceAttribute]
    public float rotDamping = 3f;
    [DatasourceAttribute]
    public float hitForce = 10f;
    [DatasourceAttribute]
    public float hitRotForce = 1f;
    public float torque = 1f;
    /// <summary>
    /// 该字段影响玩家在基础编辑界面中的摄像头距离
    /// </summary>
    public float bestDistance = 0.5f;

    public float cliffHurtTimer = float.MaxValue;

    public override Vector3 velocity
    {
        get
        {
            return rigid.velocity;
        }
    }

    public float mass = 1f;

	// Yaw角
    public float rotationY
    {
        get
        {
            return mRotY;
        }
        set
        {
            mRotY = value;
            // Replaces the whole rotation with a yaw about world up, which drops any pitch or
            // roll.
            trans.rotation = Quaternion.AngleAxis(mRotY, Vector3.up);
        }
    }

    public float GetAcc()
    {
        // For example, finalForce 200 on mass 2 gives 100, which is capped to maxAcc 50.
        return Mathf.Min(maxAcc,finalForce / rigid.mass);
    }
    public float GetRotAcc()
    {
        // Uses the y component of the inertia tensor, the yaw axis. For example, 800 / 2 = 400
        // stays under maxRotAcc 600.
        return Mathf.Min(maxRotAcc,finalRotForce / rigid.inertiaTensor.y);
    }
    public int netID;
    protected override void Awake()
    {
        base.Awake();
        // The instance ID differs for each live object, so it can tell ships apart during one
        // session.
        netID = GetInstanceID();
    }
    protected override void Start()
    {
        base.Start();

        rotationY = mRotY;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (onDestroy != null)
        {
            onDestroy();
        }
    }
    public void LoadData(BE be)
    {
        byte[] bytes;
        // The raw chunk bytes come first, then the optional "distance" entry for the editor
        // camera.
        be.Read(out bytes);
        LoadData(bytes);
        be.ReadSon("distance", ref bestDistance, false);
    }

    public CoreDevice core;

    public float finalForce;

    public float finalRotForce;

    protected override void RefreshDeviceAffect()
    {
        // Both totals are reset to their base values before the devices recalculate, so each
        // refresh starts from force and rotForce.
        finalForce = force;
        finalRotForce = rotForce;
        base.RefreshDeviceAffect();
    }
    public Vector3 position
    {
        get
        {
            return trans.position;
        }
        set
        {
            trans.position = value;
        }
    }
    /// <summary>
    /// 使布局为typeIndex的部件暂时超频
    /// </summary>
    /// <param name="typeIndex"></param>
    public void Super(int typeIndex)
    {
        // Overclocks every installed device whose typeIndex matches, not only the first one.
        for (int i = 0; i < deviceList.Count; i++)
        {
            if (deviceList[i].typeIndex == typeIndex)
            {
                deviceList[i].Super();
            }
        }
    }
    public override bool CanChangeOtherData(Vehicle v)
    {
        return !IsRemoteControl;
    }
    public override void NotifyChangeData(int ix, int iz, ChunkData.Data d)
    {
        // Connectivity is rechecked only when a cell is emptied and a core exists.
        if (d.height == 0 && core != null)
        {
            Validate();
        }
        if (onChangeData != null)
        {
            onChangeData(this, ix, iz, d);
        }
    }
    public Action<Ship, int, int, ChunkData.Data> onChangeData;
    public void Die()
    {
        // The guard makes Die run once, so onDie fires at most once.
        if (boolDead)
            return;
        boolDead = true;
        // Gravity and free rotation plus a spin about the forward axis make the wreck tumble
        // before it is destroyed.
        rigid.useGravity = true;
        rigid.constraints = RigidbodyConstraints.None;
        rigid.AddTorque(trans.forward * 10f, ForceMode.VelocityChange);
        Destroy(gameObject, 3f);
        if (onDie != null)
        {
            onDie();
        }
    }
    protected override void FixedUpdate()
    {
        // A dead ship skips the base refresh of device effects and geometry.
        if (boolDead) return;
        base.FixedUpdate();
    }
    public override void Clear()
    {
        base.Clear();
        core = null;
    }
    public override void FinishLoad()
    {
        base.FinishLoad();
        CaculateMass();
        StyleManager.Validate(deviceList);
        // A ship loaded with no devices dies. The death waits until the end of the frame through
        // the coroutine, not inside FinishLoad.
        if (deviceList.Count == 0)
        {
            StartCoroutine(LaterDie());
        }
    }
    System.Collections.IEnumerator LaterDie()
    {
        yield return new WaitForEndOfFrame();
        Die();
    }

    void CaculateMass()
    {
        rigid.SetDensity(1);
        rigid.mass = rigid.mass;
    }
    #region Physx
    public void AddForce(Vector3 F, Vector3 pos)
    {
        rigid.AddForceAtPosition(F, pos);
    }
    #endregion
    public override void RefreshGeometry()
    {
        // Ship turns off the mesh-collider flag before each geometry rebuild.
        boolMeshCollider = false;
        base.RefreshGeometry();
    }
    /// <summary>
    /// 将舰船角色中从BaseDesign中传递过来的方块中和核心不连通的方块断电
    /// </summary>
    /// <param name="isEdit"></param>
    public void Validate(bool isEdit = false)
    {
        List<Cube> seperatedCubes = ShipChunkValidator.GetSeperateCubes(this);
        foreach (Cube c in seperatedCubes)
        {
            // Cube coordinates are centred; adding half the chunk size turns them into indices, so
            // with a size of 32, x = -3 becomes 13.
            int ix = c.x + Chunk.size / 2;
            int iz = c.z + Chunk.size / 2;
            ChunkData.Data d = chunk.GetData(ix,iz);
            // Height 0 with no device makes DynamicChangeDataAt remove the cube and its device;
            // isEdit chooses between instant removal and blowing the cube up.
            d.height = 0;
            d.device = Device.noneDevice;
            DynamicChangeDataAt(ix, iz, d, isEdit);
            
        }
    }
}
