/*
 * Weapon whose trigger sphere tracks an enemy bullet that enters it; the enemy getter prefers that
 * bullet over m_Enemy, and CaculateState keeps the trigger radius equal to finalRange.
 */
using UnityEngine;
public class Autogun : Weapon ,TriggerReciever
{
	public SphereCollider trigger;
	private Target enemyBullet;
	protected override void Awake()
	{
		base.Awake();
	}
	protected override void Start()
	{
		base.Start();
	}
	protected override Target enemy
	{
		get
		{
			if(enemyBullet != null)
			{
				return enemyBullet;
			}
			return m_Enemy;
		}
		set
		{
			if(enemyBullet != null)
			{
				enemyBullet = value;
			}
			m_Enemy = value;
		}
	}
	
	public override void CaculateState()
	{
		base.CaculateState();
		trigger.radius = this.finalRange;
	}

	public virtual void OnTrigger(Collider c)
	{
		Bullet bullet = c.GetComponent<Bullet>();
		if(bullet == null)
		{
			Debug.LogError(c);
			return;
		}
		if(bullet.vehicle.team != this.vehicle.team)
		{
			// The tracked bullet is replaced when none is held, the held one is no longer
			// available, or the new one is closer, compared by squared distance.
			if(enemyBullet == null || !enemyBullet.IsAvailable() || 
			   (enemyBullet.GetPos() - trans.position).sqrMagnitude > (bullet.trans.position - trans.position).sqrMagnitude)
				enemyBullet = bullet.body;
		}
	}

	public virtual void OnTriggerLeave(Collider c)
	{
	}
}
