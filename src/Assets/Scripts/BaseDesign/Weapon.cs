/*
 * A turret that fires pooled bullets on network frames, either at an automatically chosen target
 * or straight ahead when the vehicle fires. CaculateState derives range and damage from height,
 * super mode and any combined square. Shoot and CreateBullet then use those values to configure
 * each shot. Target search runs at most once per thinkElapse seconds through Think and
 * BattleUpdate. NetUpdate turns the gun toward the current enemy and fires every frame the
 * cooldown allows.
 */
using System.Collections.Generic;
using UnityEngine;

public class Weapon : Device
{
    [Datasource]
    public float range;
    public Transform gun;
    public Bullet bulletPrefab;
    [Datasource]
    public float superAttackRate = 1;
    [Datasource]
    public float superShootRate = 1;
    [Datasource]
    public float attack;
    [Datasource]
    public float bulletSpeed;
    [Datasource]
    public float shootElapse;
    [Datasource]
    public float gunPitch;
    [Datasource]
    public float gravity;
    public bool boolAutoAim;
    protected Target m_Enemy;

    /// <summary>
    /// Bitwise union of attackTypes, built in Start and used to filter the overlap search for
    /// enemies.
    /// </summary>
    protected SPhyxType enemyTypeMask;

    private Queue<Bullet> bulletCache = new Queue<Bullet>();
    private float lastShootTime;
    private Animation gunAnim;

    private List<Bullet> allBullet = new List<Bullet>();

    public SPhyxType[] attackTypes;

    public AudioClip audioClip;


    [Datasource]
    public float bulletHP = 10;
    [Datasource]
    public int explodeParicleNum = 5;

    protected float finalRange;
    private float finalAttack;
    public int animRepeat = 1;

    private float thinkTime;

    /// <summary>
    /// Target search runs at most once per this many seconds.
    /// </summary>
    private float thinkElapse = 1f;
    protected Quaternion targetRot;

    /// <summary>
    /// Network frame of the last shot; the cooldown in Shoot is measured from this value.
    /// </summary>
    protected int lastShootNetFrame;

    private List<Target> targets = new List<Target>();

    protected virtual Target enemy
    {
        get
        {
            return m_Enemy;
        }
        set
        {
            m_Enemy = value;
        }
    }

    protected override void Start()
    {
        base.Start();
        enemy = null;
        foreach (SPhyxType attackType in attackTypes)
        {
            enemyTypeMask |= attackType;
        }
        gunAnim = GetComponentInChildren<Animation>();
        // Presets the list capacity so the repeated target searches reuse the same storage.
        targets.Capacity = 5;
    }

    public override void OnAddToVehicle()
    {
        base.OnAddToVehicle();
        // Weapons placed on terrain are always set to auto-aim.
        if (vehicle is Terrain)
        {
            boolAutoAim = true;
        }
    }

    public override int posY
    {
        get
        {
            return m_posY;
        }
        set
        {
            m_posY = value;
        }
    }

    public override void CaculateState()
    {
        base.CaculateState();
        // Range grows with the square root of layer plus one. For example, a range of 10 at posY 3
        // gives 10 × √4 = 20.
        finalRange = range * Mathf.Pow(posY + 1, 0.5f);
        finalAttack = IsSuper ? superAttackRate * attack : attack;
        if (combineInfor != null)
        {
            finalRange += combineInfor.rect.width - 1;
            // A square of four devices adds width − 1 to the range and multiplies attack by
            // combineAttackRate × √4 = 2 × combineAttackRate.
            finalAttack *= BattlePrefab.Instance.combineAttackRate * Mathf.Sqrt(combineInfor.deviceList.Count);
        }
    }

    private void Think()
    {
        if (Time.time < thinkTime)
            return;
        thinkTime = Time.time + thinkElapse;

        if (boolAutoAim)
            BattleUpdate();
    }

    /// <summary>
    /// Keeps the current enemy while it is available and in range. Otherwise it takes the first
    /// overlapped target that NeedAttack accepts; the base NeedAttack accepts every target.
    /// </summary>
    protected virtual void BattleUpdate()
    {
        if (enemy != null)
        {
            if (!enemy.IsAvailable() || !InRange(enemy))
            {
                enemy = null;
            }
        }

        if (enemy == null)
        {
            GetEnemys(ref targets);
            for (int i = 0; i < targets.Count; i++)
            {
                Target target = targets[i];
                if (NeedAttack(target))
                {
                    enemy = target;
                    break;
                }
            }
        }
    }

    protected bool InRange(Target e)
    {
        // Compares squared distances, which avoids a square root.
        return (e.GetPos() - trans.position).sqrMagnitude < finalRange * finalRange;
    }

    //在scene試圖的時候 可以看到gizmos
    private void OnDrawGizmosSelected()
    {
        if (trans == null)
            trans = transform;
        if (boolAutoAim)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(trans.position, finalRange);
            if (enemy != null)
            {
                Gizmos.DrawLine(trans.position, enemy.GetPos());
            }
        }
    }

    protected virtual void GetEnemys(ref List<Target> targets)
    {
        targets.Clear();
        SPhyxManager.Instance.OverlapEnemyDevices(vehicle, trans.position, finalRange, enemyTypeMask, ref targets);
    }

    protected virtual bool NeedAttack(Target e)
    {
        return true;
    }

    public override void NetUpdate(int frame)
    {
        // Nothing runs for a dead vehicle, including the base update.
        if (vehicle.boolDead)
        {
            return;
        }
        base.NetUpdate(frame);
        if (enemy != null)
        {
            if (!enemy.IsAvailable() || !NeedAttack(enemy))
            {
                enemy = null;
            }
        }
        if (boolAutoAim && enemy != null && enemy.IsAvailable())
        {
            targetRot = GetGunRot(enemy);
            // Turns part of the way toward the target each frame; firing does not wait for the
            // rotation to finish.
            trans.rotation = Quaternion.Slerp(trans.rotation, targetRot, Time.fixedDeltaTime * 5);
            Shoot(enemy, frame);
        }
        else if (!boolAutoAim && vehicle.NetFire)
        {
            targetRot = trans.rotation;
            // Manual fire shoots along the current rotation, and enemy may be null here.
            Shoot(enemy, frame);
        }

        Think();
    }

    public virtual void GiveBackBullet()
    {
        // A last-shot frame of 0 usually lets the next Shoot pass its cooldown check immediately.
        lastShootNetFrame = 0;
    }

    protected virtual bool Shoot(Target target, int frame)
    {
        if (boolObstructed)
        {
            return false;
        }
        float finalShootElapse = IsSuper ? shootElapse / superShootRate : shootElapse;
        // The cooldown is counted in whole sync frames. For example, shootElapse 1 with
        // superShootRate 2 gives 0.5 s; at a syncElapse of 0.1 that is (int)5 frames.
        if (frame - lastShootNetFrame < (int)(finalShootElapse / GSet.syncElapse))
        {
            return false;
        }
        lastShootNetFrame = frame;
        Bullet bullet = CreateBullet(target);
        bullet.lifeTime = finalShootElapse;
        bullet.attack = finalAttack;
        float speedScale = IsSuper ? superShootRate : 1;
        bullet.speed = speedScale * bulletSpeed;
        // Scaling speed by s and gravity by s² keeps the same arc, covered s times faster.
        bullet.gravity = Vector3.up * speedScale * speedScale * gravity;
        if (combineInfor != null)
        {
            float ss = Mathf.Sqrt(combineInfor.deviceList.Count);
            bullet.speed *= ss;
            bullet.gravity *= ss;
        }

        bullet.explodeParicleNum = explodeParicleNum;
        bullet.SetDestity(target);
        if (combineInfor != null)
        {
            bullet.body.maxHealth = bulletHP * combineInfor.deviceList.Count;
        }
        else
        {
            bullet.body.maxHealth = bulletHP;
        }
        bullet.Relive();
        bullet.Super(IsSuper);
        gunAnim.Play("shoot");
        return true;
    }

    public Vector3 shootPos2 = new Vector3(0, 0.4f, 0.6f);
    protected Vector3 GetPos()
    {
        return trans.TransformPoint(shootPos2);
    }

    protected virtual Bullet CreateBullet(Target target)
    {
        Bullet bullet = null;
        Quaternion bulletRot = targetRot;
        if (!boolAutoAim)
        {
            // Manual fire tilts the shot by gunPitch about the local right axis; auto-aim uses the
            // aiming rotation unchanged.
            bulletRot = bulletRot * Quaternion.AngleAxis(gunPitch, Vector3.right);
        }

        if (allBullet.Count > 0)
        {
            // Once one bullet exists, a recycled bullet is used when the queue holds one,
            // otherwise the first created bullet is reused. This means each weapon instantiates
            // only a single bullet.
            bullet = bulletCache.Count > 0 ? bulletCache.Dequeue() : allBullet[0];
            bullet.trans.position = GetPos();
            bullet.trans.rotation = bulletRot;
            bullet.enabled = true;
        }
        else
        {
            bullet = Instantiate(bulletPrefab, GetPos(), bulletRot) as Bullet;
            allBullet.Add(bullet);
            if (combineInfor != null)
            {
                bullet.SetScale(combineInfor.rect.width);
            }
            bullet.weapon = this;
            bullet.vehicle = vehicle;
            // Bullets are parented outside the weapon, which is why OnDestroy destroys them
            // explicitly.
            bullet.trans.parent = BattlePrefab.Instance.transform;
            // Prevents the weapon's own collider from hitting its own bullet.
            Physics.IgnoreCollision(this.collider, bullet.collider);
        }
        if (audioClip)
            AudioManager.Instance.PlayOneShotAt(audioClip, trans.position);
        return bullet;
    }

    public void RecycleBullet(Bullet bullet)
    {
        bullet.Recycle();
        bulletCache.Enqueue(bullet);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        for (int i = 0; i < allBullet.Count; i++)
        {
            if (allBullet[i])
                Destroy(allBullet[i].gameObject);
        }
    }

    private Quaternion GetGunRot(Target target)
    {
        Vector3 forward = target.GetPos() - trans.position;
        // Upward aim is flattened, so the gun only turns horizontally or tilts down; a target
        // below still gets a downward pitch.
        if (forward.y > 0)
            forward.y = 0;
        return Quaternion.LookRotation(forward);
    }
}
