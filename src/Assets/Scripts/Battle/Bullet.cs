using UnityEngine;
using System;

public class Bullet : BasicComponent{
	public ExplodeEffect explodePrefab;

	[NonSerialized]
	public float lifeTime;
	[NonSerialized]
	public int explodeParicleNum;

	public Vector3 gravity;

	/// <summary>
	/// The target that the bullet may atack
	/// </summary>
	protected Target destiny;

	public float speed { get; set;}
	public float attack { get; set;}

	public Weapon weapon { protected get; set;}

	[HideInInspector]
	public SPhyxType collideTypeMask;
	public SPhyxType[] collideTypes;

	public GameObject superEffect;
	public GameObject normalEffect;
	public GameObject shareEffect;

	[HideInInspector]
	public AudioClip audioClip;

	protected float recycleTimer;

	protected ExplodeEffect explodeEffect;
	protected Rigidbody rigid;

	float defaultColliderRadius;
	SphereCollider sphereCollider;

	public void SetScale(float s){
		ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>(true);
		foreach (ParticleSystem temp in ps) {
			temp.startSize *= s;
			temp.startSpeed *= s;
		}
		MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>(true);
		foreach (MeshRenderer mr in mrs) {
			mr.transform.localScale *= s;
		}
		sphereCollider.radius = defaultColliderRadius * s;
	}

	protected bool boolSuper;
	protected bool boolDead;

	public virtual void Super(bool b){
		boolSuper = b;
		superEffect.SetActive(b);
		if(normalEffect) {
			normalEffect.SetActive(!b);
		}
	}

	protected override Target CreateBody(){
		return new BulletTarget();
	}
	
	protected override void Awake ()
	{
		base.Awake ();
		rigid = rigidbody;
		if(!rigid) {
			rigid = gameObject.AddComponent<Rigidbody>();
			rigid.mass = 0.01f;
			rigid.useGravity = false;
		}
		sphereCollider = collider as SphereCollider;
		defaultColliderRadius = sphereCollider.radius;
	}
	
	protected virtual void Start(){
		body.onDie += OnDie;
		foreach (var temp in collideTypes) {
			collideTypeMask |= temp;
		}
		explodeEffect = Instantiate(explodePrefab, trans.position, trans.rotation) as ExplodeEffect;
		explodeEffect.transform.parent = trans;
	}

	protected virtual void HitAllien(){
		OnDie(body);
		recycleTimer = Time.time;
	}

	protected virtual void OnTriggerEnter(Collider other)
	{
		if (boolDead) {
			return;
		}
		Vehicle v = other.GetComponent<Vehicle>();
		if (v) {
			if (v.team == vehicle.team) {
				if (v != vehicle && v is Ship) {
					HitAllien();
				}
				return;
			}
			var pos = (other is CapsuleCollider) ? (other as CapsuleCollider).center : (other as BoxCollider).center;
			var cube = v.chunk.GetAtIndex((int)(pos.x - Chunk.FixedMin), (int)(pos.z - Chunk.FixedMin)); 
			if (cube != null) {
				Attack(cube, trans.position);
			}
			return;
		}
		Device device = other.GetComponent<Device>();
		if (device) {
			if(device.vehicle == null){
				return;
			}
			if (device.vehicle.team == vehicle.team) {
				if (device.vehicle != vehicle && device.vehicle is Ship) {
					HitAllien();
				}
				return;
			}
			Attack(device.body, trans.position);
			return;
		}
	}

	public virtual void Relive(){
		rigid.isKinematic = false;
		recycleTimer = Time.time + lifeTime;
		if(shareEffect) {
			shareEffect.SetActive(true);
		}
		boolDead = false;
		body.IsDead = false;
		body.maxHealth = body.maxHealth;
		rigid.velocity = Vector3.zero;
	}

	public virtual void Recycle(){
		boolDead = true;
		enabled = false;
		rigid.isKinematic = true;
		if(shareEffect) {
			shareEffect.SetActive(false);
		}
		superEffect.SetActive(false);
		if(normalEffect) {
			normalEffect.SetActive(false);
		}
	}

	public virtual void OnDie(Target attacker){
		boolDead = true;
		if(shareEffect) {
			shareEffect.SetActive(false);
		}
		superEffect.SetActive(false);
		if(normalEffect) {
			normalEffect.SetActive(false);
		}
		recycleTimer = Time.time;
	}

	public virtual void SetDestity(Target dest){
		destiny = dest;
	}
	
	protected virtual bool Attack(Target target, Vector3 pos){
		bool result = target.Hit(attack, body);
		if(result){
			OnDie(body);
			recycleTimer = Time.time + explodeEffect.lifeTime;
			explodeEffect.Emit(explodeParicleNum);
		}
		if(audioClip){
			AudioManager.Instance.PlayOneShotAt(audioClip, pos);
		}
		return result;
	}
	
	protected virtual void FixedUpdate(){
		if(Time.time > recycleTimer) {
			weapon.RecycleBullet(this);
			return;
		}
		if(boolDead)return;
		Think();
	}

	protected virtual void Think(){
		
	}
}
