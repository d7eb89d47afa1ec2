/*
 * Close-combat device. When the vehicle fires, Swing plays the swing animation and opens an attack
 * window that lasts the clip's length. During that window, trigger contacts hit enemy devices, or
 * the cube under the collider's center on an enemy vehicle, with finalAttack. CaculateState
 * derives finalAttack from super mode and combine size.
 */
using UnityEngine;

public class MeleeDevice : Device, TriggerReciever {
	public Animation anim;
	public bool boolAttack;
	public Transform blade;
	
	[Datasource]
	public float attack;
	float finalAttack;

	float animTimeLen;
	SPhyxType collideTypeMask;
	public SPhyxType[] collideTypes;
	
	public AudioClip audioClip;
	public Transform rangeCube;
	
	public ExplodeEffect hitEffectPrefab;
	ExplodeEffect attackEffect;
	
	[Datasource]
	public float attackElapse = 1;
	
	[System.NonSerialized]
	public int hitParicleNum = 1;
	
	float lastAttackTime;
	
	[Datasource]
	public float superAttackRate = 3;
	[Datasource]
	public float superAnimRate = 2;
	
	protected override void Start ()
	{
		base.Start ();
		animTimeLen = anim.GetClip("swing").length;
		
		foreach(SPhyxType type in collideTypes) {
			// The collide types are combined into a single flag mask.
			collideTypeMask |= type;
		}
		
		attackEffect = GameObject.Instantiate(hitEffectPrefab) as ExplodeEffect;
		attackEffect.transform.parent = blade;
		attackEffect.transform.localPosition = Vector3.zero;
	}
	
	
	
	public override void NetUpdate (int frame)
	{
		if(vehicle.boolDead)
			return;
		
		base.NetUpdate (frame);
		if(vehicle.NetFire && !boolAttack) {
			Swing();
		}
	}
	
	float swingPower;
	public override void CaculateState ()
	{
		base.CaculateState ();
		// For example, attack 10 in super mode with rate 3 gives 30, and a two-device combine then
		// multiplies that by combineAttackRate × 2.
		finalAttack = IsSuper ? superAttackRate * attack : attack;
		anim["swing"].speed = IsSuper ? superAnimRate : 1;
		if(combineInfor != null) {
			finalAttack *= BattlePrefab.Instance.combineAttackRate * combineInfor.deviceList.Count;
		}
	}

	
	public virtual void Swing() {
		// Sets the cooldown between swings; super mode divides it by superAnimRate, so 1 s becomes
		// 0.5 s.
		float at = IsSuper ? attackElapse / superAnimRate : attackElapse;
		if(Time.time - lastAttackTime < at)
			return;
		lastAttackTime = Time.time;
		
		anim.CrossFade("swing");
		boolAttack = true;
	}
	
	#region TriggerReciever implementation
	public virtual void OnTrigger(Collider c)  {
		if(!boolAttack)
			return;
		
		
		Device d = c.GetComponent<Device>();
		if(d != null) {
			Attack(d.body);
		}
		else {
			Vehicle v = c.GetComponent<Vehicle>();
			if(v != null) {
				Vector3 pos;
				CapsuleCollider cc = c as CapsuleCollider;
				if(cc) {
					pos = cc.center;
				}
				else {
					pos = (c as BoxCollider).center;
				}
				// The collider center is read as chunk-local cube coordinates and truncated to
				// int; GetLocalPos returns null outside -8..7.
				Cube cube = v.chunk.GetLocalPos((int) pos.x, (int) pos.z);
				if(cube != null)
					Attack(cube);
			}
		}
	}
	
	public virtual void OnTriggerLeave(Collider c) {
		
	}
	#endregion
	
	protected override void FixedUpdate ()
	{
		base.FixedUpdate ();
		// Closes the attack window one clip length after the swing began.
		if(boolAttack && Time.time - lastAttackTime > animTimeLen) {
			boolAttack = false;
			return;
		}
	}
	protected virtual bool Attack(Target target) {
		if(target.vehicle == null) {
			Debug.LogError("target " + target.device);
			return false;
		}
		// Same-team targets are ignored; the sound and effect play after any hit attempt on an
		// enemy.
		if(target.vehicle.team == vehicle.team)
			return false;
		bool hit = target.Hit(finalAttack, body);
		if(audioClip)
			AudioManager.Instance.PlayOneShotAt(audioClip, trans.position);
		attackEffect.transform.position = target.trans.position;
		attackEffect.Emit(hitParicleNum);
		return hit;
	}
}
