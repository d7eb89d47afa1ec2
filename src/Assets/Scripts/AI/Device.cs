/*
 * Base class for parts mounted on a vehicle. Awake builds a NormalTarget body, routes its hit and
 * death callbacks to OnHit and OnDie, and adds a sphere collider. Position, rotation and defence
 * change while a combine (combineInfor) owns the device, and ClearStyleState undoes this. Super
 * starts a timed boost that FixedUpdate ends, with CaculateState recomputing stats at both ends.
 * OnDie turns the part into short-lived physics debris and removes it from its vehicle.
 */
using UnityEngine;

public class Device : BasicComponent {
	[Multiline]
	public string toolTip;
	public string captain;
	public string atlasName;
	
	
	[SerializeField]
	float m_MaxHP = 0;
	[Datasource]
	public float maxHP {
		get {
			return m_MaxHP;
		}
		// The setter skips the body while it is null, so Awake copies the serialized value into
		// the body as well.
		set {
			if(body != null)
				body.maxHealth = value;
			m_MaxHP = value;
		}
	}
	
	public bool boolStaticMesh;
	
	public SquareStyle.SqureInfor combineInfor;
	int m_posX;
	public int posX {
		get {
			// While the device is in a combine, the combine's position is reported; the setter
			// still writes the device's own value, which OnAddToVehicle and ClearStyleState use.
			if(combineInfor == null) {
				return m_posX;
			}
			return combineInfor.posX;
		}
		set {
			m_posX = value;
		}
	}
	
	int m_posZ;
	public int posZ {
		get {
			if(combineInfor == null) {
				return m_posZ;
			}
			return combineInfor.posZ;
		}
		set {
			m_posZ = value;
		}
	}
	
	protected int m_posY;
	public virtual int posY {
		get {
			return m_posY;
		}
		set {
			m_posY = value;
		}
	}
	
	public int typeIndex;
	
	public System.Action<Vehicle> onAddToVehicle;
	
	int m_rotation;
	
	public virtual SPhyxType GetSPhysxType() {
		return SPhyxType.Device;
	}
	
	public virtual int rotation {
		get {
			return m_rotation;
		}
		set {
			// Rotation uses 64 steps per turn, so 16 maps to 90°. C# % keeps the sign, so negative
			// values stay negative; for example, -16 gives -90°.
			m_rotation = value % 64;
			trans.localRotation = Quaternion.Euler(0, RotationToAngle(), 0);
		}
	}
	
	public float RotationToAngle() {
		return m_rotation / 64f * 360;
	}

	public Cube cube;
	
	protected bool IsSuper {
		get;
		private set;
	}

	protected HitEffect hitEffect;
	public float superTimer;
	static public int DefaultWeight = 50;
	/// <summary>
	/// Marks an empty device byte in ChunkData.
	/// </summary>
	public const byte none = 255, noneDevice = 255;
	
	Transform superEffect;
	
	public bool boolCanRot = true;
	
	public virtual bool OnHit(float point, Target attacker) {
		if(hitEffect) {
			// The shake direction follows the attacker's facing, and its strength uses the body's
			// remaining health fraction.
			hitEffect.Shake(attacker.trans.forward * shakeRate, body.Health / body.maxHealth);
		}
		return true;
	}
	float shakeRate = 3;
	
	public bool boolRegisterForTerrain = true;
	public bool boolRegisterForShip = true;
	
	public bool canObstruct = true;

	public bool boolObstructed {
		get;
		private set;
	}

	[Datasource]
	public int weight = 50;
	
	public static float mass = 1;
	[Datasource]
	public float superTimeLen = 5;
	
	public virtual void Super() {
		
		// Calling Super again extends the timer and reuses the existing effect.
		superTimer = Time.time + superTimeLen;
		IsSuper = true;
		if(!superEffect) {
			superEffect = GameObject.Instantiate(BattlePrefab.Instance.superPrefab) as Transform;
			superEffect.position = trans.position;
			superEffect.parent = trans;
			if(combineInfor != null) {
				// Particles scale with the combine's rect width; for example, width 2 doubles both
				// start size and start speed.
				float s = combineInfor.rect.width;
				ParticleSystem[] pps = superEffect.GetComponentsInChildren<ParticleSystem>(true);
				foreach(ParticleSystem pp in pps) {
					pp.startSize *= s;
					pp.startSpeed *= s;
				}
			}
		}
		CaculateState();
	}
	
	protected virtual void EndSuper() {
		IsSuper = false;
		if(superEffect)
			Destroy(superEffect.gameObject);
		CaculateState();
	}
	
	
	public virtual void CaculateEffectToVehicle() {
		
	}

	protected override Target CreateBody() {
		return new NormalTarget();
	}

	protected override void Awake() {
		base.Awake();
		body.onHit += OnHit;
		body.onDie += OnDie;
		body.device = this;
		body.maxHealth = maxHP;
		hitEffect = GetComponentInChildren<HitEffect>();
				
		// Every device starts outside any combine.
		combineInfor = null;
		
		
		SphereCollider s = gameObject.AddComponent<SphereCollider>();
		s.radius = 0.5f;
		s.center = new Vector3(0, 0.5f, 0);
	}
	protected virtual void Start() {
	}
	
	public virtual void Register(DesignerUI d) {
		d.Add(this);
	}
	
	public virtual Device Generate() {
		Device d = Object.Instantiate(this) as Device;
		// Strips the suffix that Unity appends to the names of instantiated copies.
		d.name = d.name.Remove(d.name.LastIndexOf("(Clone)"));
		return d;
	}
	

	public virtual void OnDie (Target attacker)
	{
		Transform t = BattlePrefab.Instance.explodePrefab;
		// The explosion is taken from the pool and pushed back after 1 second.
		Transform explosion = PoolManager.pool_explode.Pop(t, this.trans.position, t.rotation, true) as Transform;
		BattlePrefab.Instance.StartCoroutine(PoolManager.pool_explode.Push(explosion, 1));
		
		vehicle.RemoveParts(this);
		gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		Rigidbody ri = gameObject.AddComponent<Rigidbody>();
		ri.centerOfMass = Vector3.up * 0.5f;
		
		Vector3 dir = Random.insideUnitSphere * 5;
		
		dir.y = 5;
		ri.AddForce(dir, ForceMode.Impulse);
		
		ri.AddTorque(Random.insideUnitSphere * 100, ForceMode.Impulse);
		
		// The part is detached and destroyed after 3 seconds so the debris falls on its own.
		this.trans.parent = null;
		Destroy(gameObject, 3);

		if(hitEffect)
			hitEffect.Reset();
		
		enabled = false;
		Destroy(this);
		
		Ship ship = vehicle as Ship;
		// A ship left with one device or fewer dies as well.
		if(ship && ship.GetDeviceList().Count <= 1) {
			ship.Die();
		}
	}

	public virtual SquareStyle GetStyle() {
		return new SquareStyle();
	}
	
	protected virtual void FixedUpdate() {
		 
		// Ends super mode once the time set by Super has passed.
		if(Time.time > superTimer && IsSuper) {
			EndSuper();
		}
	}
	
	public virtual void NetUpdate(int frame) {
	}

	public virtual void OnAddToVehicle() {
		trans.localPosition = new Vector3(m_posX, m_posY, m_posZ);
		if(onAddToVehicle != null)
			onAddToVehicle(vehicle);
	}
	
	public virtual void OnRemoveFromVehible() {
		
	}

	void OnMessageCaculateState() {
		CaculateState();
		// Flags the vehicle to recompute its device effects after this change.
		vehicle.needRefreshDeviceAffect = true;
	}
	public virtual void CaculateState () {
		if(combineInfor != null) {
			// Defence scales with combine size; for example, three devices give combineDefenceRate
			// × 3.
			body.defence = BattlePrefab.Instance.combineDefenceRate * combineInfor.deviceList.Count;
		}
		else {
			body.defence = 1;
		}
	}

	public virtual void ClearStyleState() {
		gameObject.SetActive(true);
		
		//clear the old old old old style==================================
		if(trans.localPosition != new Vector3(m_posX, m_posY, m_posZ))
			trans.localPosition = new Vector3(m_posX, m_posY, m_posZ);
		if(trans.localScale != Vector3.one)
			trans.localScale = Vector3.one;

		cube.combine = null;
		cube.CaculateState();
		
		// This check reads combineInfor, so it has to come before combineInfor is cleared.
		if(combineInfor != null && combineInfor.core == this) {
			CaculateState();
		}
		combineInfor = null;
	}
	
	public virtual void Obstruct(bool b) {
		boolObstructed = b;
	}
	

	public virtual dfControl OnCustomToolBox() {
		return null;
	}
}
