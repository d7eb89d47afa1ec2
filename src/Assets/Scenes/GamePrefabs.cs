using System;
using UnityEngine;

// The worldmap scene's 3D prefabs, which Unity kept as prefab assets: the ship, the terrain chunk, every part of
// PartsManager (its index is its typeIndex: 0 the add-block tool, 1 the core, as the designer and the data assume)
// with its bullets and effects, the design tools, the island and army icons.
// Build makes them under an inactive root, so they never wake (their copies do); Wire hands them to the scene's
// components before those wake. Missing art is a blank placeholder: cubes and quads in plain colours.
public static class GamePrefabs
{
	static Transform root;
	static Mesh box, quad;
	static Ship ship;
	static Terrain terrain;
	static Device[] parts, unlocks;
	static RemoveBlockTool removeTool;
	static PlayerBirth[] playerBirths;
	static EnemyBirth[] enemyBirths;
	static BoxCollider grid;
	static DesignCursor cursor;
	static Transform plantGrid, explode, super, heal;
	static ExplodeEffect bulletExplode, meleeHit;
	static IslandIcon island;
	static Material[] hpMats;

	const SPhyxType Dev = SPhyxType.Device, C1 = SPhyxType.Cube1, CX = SPhyxType.CubeX;
	static readonly Color grey = new Color(0.6f, 0.6f, 0.6f), dark = new Color(0.3f, 0.3f, 0.3f), brown = new Color(0.55f, 0.4f, 0.25f),
		orange = new Color(1, 0.5f, 0), green = new Color(0.2f, 0.7f, 0.2f), sky = new Color(0.3f, 0.6f, 1);

	public static void Build(Transform prefabRoot)
	{
		root = prefabRoot;
		// the layer collision matrix: the anti-bullet triggers meet bullets only
		int bulletTrigger = LayerMask.NameToLayer("BulletTrigger");
		for (int i = 0; i < 32; i++)
			Physics.IgnoreLayerCollision(bulletTrigger, i, i != LayerMask.NameToLayer("Bullet"));
		box = Box();
		quad = new Mesh { name = "quad", vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f) },
			uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right }, triangles = new[] { 0, 1, 2, 2, 3, 0 } };

		explode = Fx(root, "Explode").transform;
		super = Fx(root, "Super").transform;
		heal = Fx(root, "Heal").transform;
		bulletExplode = Effect("BulletExplode");
		meleeHit = Effect("MeleeHit");

		var dead = Model(root, "DeadBlock", Vector3.zero, Vector3.one, brown);
		dead.layer = LayerMask.NameToLayer("Ignore Raycast");
		var deadBody = dead.AddComponent<Rigidbody>();

		ship = Hull<Ship>("Ship", "Default", false, grey, dark, deadBody);
		var rb = ship.gameObject.AddComponent<Rigidbody>();
		rb.useGravity = false;
		rb.drag = ship.damping; // the ship's damping, as its prefab's body had it
		rb.angularDrag = ship.rotDamping;
		rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
		ship.rigid = rb;
		ship.shipPhysx = ship.gameObject.AddComponent<AirShipPhysX>();
		ship.massCenterTrans = Go("massCenter", ship.transform).transform;
		terrain = Hull<Terrain>("Terrain", "Terrain", true, green, brown, deadBody);

		var core = Part<CoreDevice>("Core", "coredevice", 100, sky, "The heart of the ship: lose it and the ship is lost.");
		core.boolCanRot = false;
		core.superTimeLen = 0;
		var cannon = Gun<Cannon>("Cannon", "cannon", dark, "Fires heavy shells that push the enemy back.",
			Shot<CannonBullet>("CannonBullet", dark), 20, 40, 25, 1, 0, -5);
		cannon.pushForce = 50;
		var minigun = Gun<Minigun>("Minigun", "minigun", grey, "Fires a stream of light bullets.",
			Shot<FlyBullet>("MinigunBullet", Color.yellow), 15, 2, 50, 0.3f);
		var torpedo = Gun<Torpedo>("Torpedo", "torpedo", sky, "Launches a slow, heavy torpedo.",
			Shot<FlyBullet>("TorpedoBullet", sky), 25, 80, 10, 3);
		torpedo.bulletHP = 20;
		var aagun = Gun<Autogun>("Autogun", "autogun", green, "Aims by itself and shoots down enemy bullets.",
			Shot<FollowBullet>("AutogunBullet", Color.white), 12, 10, 50, 0.5f, 0, 0, Dev);
		aagun.boolAutoAim = true;
		aagun.trigger = Trigger<SphereCollider>(aagun.transform, "trigger");
		aagun.trigger.gameObject.layer = LayerMask.NameToLayer("BulletTrigger");
		var boomerang = Gun<BoomerangGun>("BoomerangGun", "boomeranggun", brown, "Throws a blade that flies back.",
			Shot<BoomerangBullet>("BoomerangBullet", brown), 15, 20, 20, 1);
		boomerang.fakeBullet = Model(boomerang.gun, "fakeBullet", new Vector3(0, 0.3f, 0), new Vector3(0.6f, 0.1f, 0.6f), brown);
		var mine = Shot<LandMineBullet>("LandMineBullet", Color.red);
		mine.indicator = Model(mine.transform, "indicator", Vector3.zero, Vector3.one * 2, Color.red, quad);
		mine.indicator.SetActive(false);
		var magnet = Shot<MagnetBullet>("MagnetBullet", sky);
		magnet.lineRender = Go("line", magnet.transform).AddComponent<LineRenderer>();
		var disturb = Shot<DisturbBullet>("DisturbBullet", Color.magenta);
		disturb.attachEffect = Fx(disturb.transform, "attach").gameObject;
		disturb.attachEffect.SetActive(false);
		var magnetGun = Gun<MagnetGun>("MagnetGun", "magnetgun", sky, "Hooks an enemy and drags it along.", magnet, 20, 0, 10, 2, -10, -5);
		var robot = Gun<RobotDevice>("RobotDevice", "robotdevice", Color.magenta, "Sends a robot that jams an enemy device.", disturb, 15, 0, 8, 2, -10, -5, Dev);

		var repair = Part<RepairDevice>("RepairDevice", "repairdevice", 100, Color.green, "Repairs the devices around it.");
		repair.anim = Anim(repair.gameObject, "repair", 0.5f);
		repair.sphere = Model(repair.transform, "range", Vector3.zero, Vector3.one, Color.green).transform;
		var shield = Part<RangeProtector>("RangeProtector", "rangeprotector", 100, sky, "A shield in front that stops enemy bullets.");
		var wall = Model(shield.transform, "range", Vector3.zero, Vector3.one, sky);
		wall.layer = LayerMask.NameToLayer("BulletTrigger");
		wall.AddComponent<BoxCollider>().isTrigger = true;
		wall.AddComponent<TriggerSender>();
		wall.AddComponent<PosShake>();
		shield.rangeIndicator = wall.transform;
		shield.maxEnergy = 150; shield.recoverRate = 10;
		var deco = Part<Deco>("Tree", "deco", 1, green, "Decoration.", false, true);
		deco.superTimeLen = 0;
		playerBirths = new[] { Birth<PlayerBirth>("PlayerBirthBlue", "playerbirth", Color.blue), Birth<PlayerBirth>("PlayerBirthRed", "playerbirth", Color.red) };
		enemyBirths = new[] { Birth<EnemyBirth>("EnemyBirthBlue", "enemybirth", sky), Birth<EnemyBirth>("EnemyBirthRed", "enemybirth", orange) };
		playerBirths[1].team = enemyBirths[1].team = Vehicle.Team.Red;

		var add = Part<AddBlockTool>("AddBlockTool", "addblocktool", 0, grey, "Adds a block; drag to add more.", false, false);
		add.superTimeLen = 0;
		removeTool = Part<RemoveBlockTool>("RemoveBlockTool", "removeblocktool", 0, Color.red, "Removes a device or a block.", false, false);
		removeTool.superTimeLen = 0;
		parts = new Device[] { add, core, cannon, minigun, torpedo, aagun,
			Gun<Mortar>("Mortar", "mortar", dark, "Lobs explosive shells over obstacles.", Shot<ExplodeBullet>("MortarBullet", orange), 30, 60, 15, 2.5f, -30, -10),
			Gun<LandMineGun>("LandMineGun", "landminegun", Color.red, "Lays mines at ship height.", mine, 15, 50, 10, 3, -20, -10),
			magnetGun, boomerang, robot,
			Melee<SwordMelee>("Sword", "swordmelee", grey, "Slashes whatever comes close.", 30, 1, 0.5f),
			Melee<HammerMelee>("Hammer", "hammermelee", dark, "Smashes slowly and hard.", 60, 2, 1),
			Part<Armor>("Armor", "armor", 200, dark, "Makes the block under it much tougher."),
			Part<Thrust>("Thrust", "thrust", 100, orange, "Makes the ship faster and turn quicker."),
			repair, shield, deco, playerBirths[0], playerBirths[1], enemyBirths[0], enemyBirths[1] };
		for (int i = 0; i < parts.Length; i++) parts[i].typeIndex = i;
		unlocks = new Device[] { cannon, minigun, torpedo, aagun };

		grid = Go("Grid", root, "Grid").AddComponent<BoxCollider>();
		grid.isTrigger = true; // the designer's ray meets it; it adds no mass to the ship it lies on
		grid.size = new Vector3(4096, 1, 4096);
		Model(grid.transform, "mesh", new Vector3(0.5f, 0.51f, 0.5f), new Vector3(16, 1, 16), grey, quad);
		cursor = Go("Cursor", root).AddComponent<DesignCursor>();
		Model(cursor.transform, "marker", new Vector3(0, 0.01f, 0), Vector3.one, Color.white, quad);
		plantGrid = Model(root, "PlantGrid", Vector3.zero, Vector3.one, Color.green, quad).transform;

		var army = Go("Army", root).AddComponent<ArmyIcon>();
		Model(army.transform, "body", Vector3.zero, Vector3.one * 2, grey).AddComponent<BoxCollider>();
		army.avatar = Model(army.transform, "avatar", new Vector3(0, 2.5f, 0), new Vector3(2, 1, 2), Color.white, quad).renderer;
		army.hpBack = Model(army.transform, "hpBack", new Vector3(0, 4, 0), new Vector3(2, 1, 0.3f), dark, quad).renderer;
		var hp = Model(army.hpBack.transform, "hp", Vector3.zero, Vector3.one, Color.green, quad);
		army.percentSprite = hp.transform;
		army.hpBar = hp.renderer;
		army.nameLabel = Text(army.transform, new Vector3(0, 5, 0));
		army.glowPrefab = Fx(root, "Glow").transform;
		island = Go("Island", root).AddComponent<IslandIcon>();
		var islandBody = Model(island.transform, "body", Vector3.zero, new Vector3(8, 1, 8), green);
		islandBody.layer = LayerMask.NameToLayer("Terrain"); // a dragged army looks for islands on the terrain layer
		islandBody.AddComponent<BoxCollider>();
		island.flag = Model(island.transform, "flag", new Vector3(0, 3, 0), new Vector3(1.5f, 1, 1), Color.white, quad).renderer;
		island.cityObj = Model(island.transform, "city", new Vector3(0, 1.5f, 0), new Vector3(3, 2, 3), grey);
		island.nameLabel = Text(island.transform, new Vector3(0, 5, 0));
		island.armyIconPrefab = army;
		hpMats = Array.ConvertAll(new[] { new Color(0, 0.3f, 0), Color.green, new Color(0, 0, 0.4f), Color.blue, new Color(0.4f, 0, 0), Color.red }, Mat);
	}

	// Gives the scene's components (inactive, not yet awake) the prefabs their fields name.
	public static void Wire(params GameObject[] roots)
	{
		foreach (var r in roots)
		{
			foreach (var c in r.GetComponentsInChildren<CommonPrefab>(true)) c.Ship_prefab = ship;
			foreach (var c in r.GetComponentsInChildren<MapData>(true)) c.terrainPrefab = terrain;
			foreach (var c in r.GetComponentsInChildren<PartsManager>(true)) c.partsPrefabs = parts;
			foreach (var c in r.GetComponentsInChildren<TutorialPlayMode>(true)) c.toUnlockDevices = unlocks;
			foreach (var c in r.GetComponentsInChildren<BattlePrefab>(true))
			{
				c.explodePrefab = explode; c.superPrefab = super; c.healPrefab = heal;
				// the data tables' values for hits and shakes
				c.cubeHitDamage = 20; c.shakeRate = 1; c.shakeSpring = 300; c.shakeDamping = 0.1f; c.damageTimeLen = 0.2f; c.shakeTimeLen = 0.5f;
			}
			foreach (var c in r.GetComponentsInChildren<BaseDesign>(true))
			{
				c.gridPrefab = grid; c.cursorPrefab = cursor; c.plantGridPrefab = plantGrid;
				c.removeToolPrefab = removeTool; c.addToolPrefab = (AddBlockTool)parts[0];
				c.playerBirths = playerBirths;
			}
			foreach (var c in r.GetComponentsInChildren<IslandWorldPanel>(true))
			{
				c.islandPrefab = island;
				if (c.hpMats == null || c.hpMats.Length == 0) c.hpMats = hpMats;
			}
		}
	}

	static GameObject Go(string name, Transform parent, string layer = null)
	{
		var go = new GameObject(name);
		go.layer = layer != null ? LayerMask.NameToLayer(layer) : parent.gameObject.layer;
		go.transform.SetParent(parent, false);
		return go;
	}

	static Material Mat(Color c) => new Material(Shader.Find("Diffuse")) { color = c };

	static GameObject Model(Transform parent, string name, Vector3 pos, Vector3 size, Color c, Mesh mesh = null)
	{
		var go = Go(name, parent);
		go.transform.localPosition = pos;
		go.transform.localScale = size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh ?? box;
		go.AddComponent<MeshRenderer>().sharedMaterial = Mat(c);
		return go;
	}

	static ParticleSystem Fx(Transform parent, string name) => Go(name, parent).AddComponent<ParticleSystem>();

	static ExplodeEffect Effect(string name)
	{
		var e = Go(name, root).AddComponent<ExplodeEffect>();
		Fx(e.transform, "particles");
		return e;
	}

	static TextMesh Text(Transform parent, Vector3 pos)
	{
		var go = Go("name", parent);
		go.transform.localPosition = pos;
		return go.AddComponent<TextMesh>();
	}

	static Animation Anim(GameObject go, string clip, float length)
	{
		var a = go.AddComponent<Animation>();
		a.playAutomatically = false;
		var c = new AnimationClip { name = clip };
		c.SetCurve("", typeof(Animation), "m_Enabled", AnimationCurve.Linear(0, 1, length, 1)); // its length: a curve that keeps the Animation on
		a.AddClip(c, clip);
		return a;
	}

	// A trigger child that hands its events to the TriggerReciever above it; off the Device layer.
	static T Trigger<T>(Transform parent, string name) where T : Collider
	{
		var go = Go(name, parent, "Ignore Raycast");
		var c = go.AddComponent<T>();
		c.isTrigger = true;
		go.AddComponent<TriggerSender>();
		return c;
	}

	static T Hull<T>(string name, string layer, bool tex, Color top, Color side, Rigidbody dead) where T : Vehicle
	{
		var go = Go(name, root, layer);
		var chunk = go.AddComponent<Chunk>();
		chunk.heightLimit = 8;
		var set = go.AddComponent<BlockSetting>();
		set.layerName = layer;
		set.deadBody = dead;
		set.defaultTopMaterial = Mat(top);
		set.defaultSideMidMaterial = Mat(side);
		var hull = go.AddComponent<BlockHull>();
		hull.settings = set;
		hull.needTex = tex;
		var v = go.AddComponent<T>();
		v.chunk = chunk;
		v.blockHull = hull;
		v.trans = chunk.trans = go.transform;
		chunk.vehicle = v;
		chunk.hull = hull;
		return v;
	}

	// A part on the Device layer (the layer repair and the AI look on), its model shaking when hit.
	static T Part<T>(string name, string key, float hp, Color c, string tip, bool onShip = true, bool onTerrain = true) where T : Device
	{
		var go = Go(name, root, "Device");
		var d = go.AddComponent<T>();
		d.captain = d.atlasName = key;
		d.toolTip = tip;
		d.maxHP = hp;
		d.boolRegisterForShip = onShip;
		d.boolRegisterForTerrain = onTerrain;
		Model(go.transform, "model", new Vector3(0, 0.4f, 0), Vector3.one * 0.8f, c).AddComponent<HitEffect>();
		return d;
	}

	static T Birth<T>(string name, string key, Color c) where T : Device
	{
		var b = Part<T>(name, key, 100, c, "Where ships start.", false, true);
		b.superTimeLen = 0;
		b.canObstruct = false;
		return b;
	}

	static T Gun<T>(string name, string key, Color c, string tip, Bullet bullet, float range, float attack, float speed, float elapse,
		float pitch = 0, float gravity = 0, params SPhyxType[] targets) where T : Weapon
	{
		var w = Part<T>(name, key, 100, c, tip);
		w.gun = Model(w.transform, "gun", new Vector3(0, 0.6f, 0.3f), new Vector3(0.3f, 0.3f, 0.8f), c).transform;
		Anim(w.gun.gameObject, "shoot", 0.2f);
		w.bulletPrefab = bullet;
		w.range = range;
		w.attack = attack;
		w.bulletSpeed = speed;
		w.shootElapse = elapse;
		w.gunPitch = pitch;
		w.gravity = gravity;
		w.superAttackRate = 2; w.superShootRate = 2;
		w.attackTypes = targets.Length > 0 ? targets : new[] { Dev, C1, CX };
		return w;
	}

	static T Melee<T>(string name, string key, Color c, string tip, float attack, float elapse, float swing) where T : MeleeDevice
	{
		var m = Part<T>(name, key, 150, c, tip);
		m.blade = Model(m.transform, "blade", new Vector3(0, 0.6f, 0.6f), new Vector3(0.2f, 0.2f, 1.2f), c).transform;
		m.anim = Anim(m.gameObject, "swing", swing);
		var range = Trigger<BoxCollider>(m.transform, "range");
		range.transform.localPosition = new Vector3(0, 0.5f, 1);
		range.size = new Vector3(2, 1, 1.5f);
		m.hitEffectPrefab = meleeHit;
		m.attack = attack;
		m.attackElapse = elapse;
		m.collideTypes = new[] { Dev, C1, CX, SPhyxType.Deco };
		return m;
	}

	// A bullet: a trigger sphere with its own light body, its look when normal, super and always, its explosion.
	static T Shot<T>(string name, Color c) where T : Bullet
	{
		var go = Go(name, root, "Bullet");
		go.AddComponent<SphereCollider>().isTrigger = true;
		var rb = go.AddComponent<Rigidbody>();
		rb.mass = 0.01f;
		rb.useGravity = false;
		var b = go.AddComponent<T>();
		b.explodePrefab = bulletExplode;
		b.collideTypes = new[] { Dev, C1, CX };
		b.normalEffect = Model(go.transform, "normal", Vector3.zero, Vector3.one * 0.3f, c);
		b.superEffect = Model(go.transform, "super", Vector3.zero, Vector3.one * 0.5f, Color.yellow);
		b.superEffect.SetActive(false);
		b.shareEffect = Fx(go.transform, "trail").gameObject;
		return b;
	}

	static Mesh Box()
	{
		var v = new Vector3[8];
		for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
		return new Mesh { name = "cube", vertices = v, triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 } };
	}
}
