/*
 * Holds a hit target's health, clamped to 0..maxHealth, and its death state. Awake must run to
 * copy m_MaxHealth into health; Die flags the target and raises onDie.
 */
using UnityEngine;
using System;

[Serializable]
public class Target{
	[HideInInspector]
	public Vehicle vehicle;
	public Device device;
	public Transform trans;
	public float lastHitTime{protected set;get;}
	protected float m_hp;
	[SerializeField]
	public float m_MaxHealth;
	public float Health
	{
		get{return m_hp;}
		// With maxHealth 100, Heal(30) at 90 health leaves 100.
		protected set{m_hp=Mathf.Clamp(value,0,maxHealth);}
	}
	public bool IsDead{get;set;}
	/// <summary>
	/// 抵抗率，伤害乘以该系数伤面体力
	/// </summary>
	public float defence=1;
	/// <summary>
	/// point:实际受到的伤害,return:是否继续传递伤害。若为否，则伤害结束
	/// </summary>
	public Func<float,Target,bool> onHit;
	public Action<Target> onDie;
	virtual public bool IsAvailable()
	{
		return !IsDead&&vehicle&&!vehicle.boolDead;
	}
	virtual public Vector3 GetPos()
	{
		return Vector3.zero;
	}
	public void Awake(){
		m_hp=m_MaxHealth;
	}
	/// <summary>
	/// The base version only records the attacker on the vehicle and returns false.
	/// </summary>
	virtual public bool Hit(float point,Target attacker)
	{		
		if (vehicle) {
			vehicle.attacker=attacker;
		}
		return false;
	}
	virtual public void  Heal(float point,Device healer)
	{
		Health+=point;
	}
	public void Die(Target attacker)
	{
		IsDead=true;
		if(onDie!=null)
			onDie(attacker);
	}
	public float maxHealth
	{
		// Setting the maximum also refills health to it.
		set
		{
			m_MaxHealth=value;
			m_hp=value;
		}
		get
		{
			return m_MaxHealth;
		}
	}
}
