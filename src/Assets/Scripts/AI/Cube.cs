/*
 * Models one column of a vehicle's chunk as a damageable Target whose health is HP-per-height ×
 * height, so losing one layer's worth of health lowers the column by one. Hit turns damage into
 * height loss through the vehicle's chunk data, while Blow lowers the height directly and spawns
 * debris. CubeCombine groups cubes that share defence and health. The height, topDevice and
 * HPPerHeight setters all lead into CaculateState, which resets Health to full for the current
 * height.
 */
using UnityEngine;

[System.Serializable]
public class Cube : Target {
	public Cube(int posX, int height, int posZ) {
		// Writes m_Height directly because the height setter reads chunk, which is only assigned
		// after construction.
		x = posX;
		z = posZ;
		m_Height = height;
		CaculateState();
	}



	public static float mass = 1f;
	public static float defaultHPPerHeight = 100;
	
	[HideInInspector]
	public Chunk chunk;
	
	public override Vector3 GetPos() {
		return chunk.trans.TransformPoint(new Vector3(x, height - 1.5f, z));
	}
	
	public Vector3 GetTopPos() {
		return chunk.trans.TransformPoint(new Vector3(x, height - 1, z));
	}
	
	public Vector3 GetBottomPos() {
		return chunk.trans.TransformPoint(new Vector3(x, 0, z));
	}

	
	Device m_TopDevice;
	public Device topDevice {
		get {
			return m_TopDevice;
		}
		set {
			m_TopDevice = value;
			// Assigning null only clears the field; a device gets its cube back-reference and is
			// moved onto the top surface at height - 1.
			if(value) {
				value.cube = this;
				ResetTopDevicePos();

			}
		}
	}

	public Device GetDeviceAbove() {
		// In a combine, the device belongs to the first cube, so every member reports that one
		// device.
		if(combine != null) {
			return combine.topDevice;
		}
		return topDevice;
	}

	void ResetTopDevicePos() {
			topDevice.posY = m_Height - 1;
			Vector3 pos = topDevice.trans.localPosition;
			pos.y = height - 1;
			topDevice.trans.localPosition = pos;
			topDevice.CaculateState();
	}
	
	public int x;
	int m_Height = 1;
	public int height {
		get {
			return m_Height;
		}
		set {
			m_Height = value;
			
			// CaculateState refills health for the new height, so any height change resets Health
			// to full.
			CaculateState();
			if(topDevice) {
				ResetTopDevicePos();

			}
			
			// Reports grid indices (local position + 8) together with the new height.
			if(chunk.onChangeHeight != null)
				chunk.onChangeHeight(new Vector3Int(x + 8, value, z + 8));
		}
	}
	public int z;
	
	public ChunkData.Data GetData() {
		ChunkData.Data d = new ChunkData.Data((byte)height, Device.noneDevice, 0);
		if(topDevice) {
			d.device = (byte)topDevice.typeIndex;
			d.rotation = (byte)topDevice.rotation;
		}
		return d;	
	}

	public CubeCombine combine;
	
	float m_HPPerHeight = 100f;



	public void CaculateState() {
		
		if(combine != null) {
			// Defence equals the combine size, so 4 combined cubes divide every hit by 4.
			defence = combine.cubes.Count;
			
		}
		else
			defence = 1;
		// For example, HP per height 100 and height 3 give 300.
		Health = maxHealth = m_HPPerHeight * m_Height;

	}

	/// <summary>
	/// Returns the health left in the top layer, scaled by defence; for example, Health 250, HP per
	/// height 100 and height 3 give 50.
	/// </summary>
	float GetRushDamage() {
		float d = m_HPPerHeight * (height - 1);
		return (Health - d) * defence;

	}
	
	public void RushHit(Vector3 dir, Cube attacker) {
		float d1 = BattlePrefab.Instance.cubeHitDamage * dir.sqrMagnitude;
		float d2 = attacker.GetRushDamage();
		float d3 = GetRushDamage();

		// Taking the smallest of impact strength, the attacker's top-layer health and this cube's
		// own top-layer health means that, after Hit divides by defence, this cube loses at most
		// its top layer.
		float damage = Mathf.Min(d1, d2, d3);
		
		Hit(damage, attacker);
	}

	public override bool Hit(float point, Target attacker) {
		base.Hit(point, attacker);
		// Damage is divided by defence after the base Hit call, and it only reduces health when it
		// comes from a cube or from a vehicle allowed to change this vehicle's data.
		point /= defence;
		if(attacker is Cube || attacker.vehicle.CanChangeOtherData(vehicle)) {
			float hp = Health - point;
			lastHitTime = Time.time;
			float less = m_HPPerHeight * (height - 1);
			// Crossing the one-layer threshold decrements the stored height of this cell, or of
			// every combined cell, and clamps hp to the threshold. For example, with HP per height
			// 100, height 3 and Health 300, a hit of 150 drops below 200, the height data becomes
			// 2 and Health becomes 200.
			if(m_hp > less && hp <= less) {
				if(combine != null) {
					for(int i = 0; i < combine.cubes.Count; ++ i) {
						Cube c = combine.cubes[i];
						int ix = c.x + 8;
						int iz = c.z + 8;
						ChunkData.Data d = vehicle.chunk.GetData(ix, iz);
						if(d.height > 0) {
							d.height --;
						}
						vehicle.DynamicChangeDataAt(ix, iz, d, false);
						vehicle.NotifyChangeData(ix, iz, d);
					}
				}
				else {
					int ix = x + 8;
					int iz = z + 8;
					ChunkData.Data d = vehicle.chunk.GetData(ix, iz);
					if(d.height > 0) {
						d.height --;
					}
					vehicle.DynamicChangeDataAt(ix, iz, d, false);
					
					vehicle.NotifyChangeData(ix, iz, d);
				}
			
				hp = less;
			}
			// Combined cubes all take the same health value.
			if(combine != null) {
				for(int i = 0; i < combine.cubes.Count; ++ i) {
					combine.cubes[i].Health = hp;
				}
			}
			else {
				Health = hp;
			}
		}
		return true;
	}
	
	public void Blow(int num = 1) {
		// The height is clamped at 0; at 0 the cube dies and is removed from the chunk, and the
		// debris below still spawns.
		height = Mathf.Max(0, height - num);
		if(height <= 0) {
			Die(null);
			chunk.Remove(this);
		}
		// The debris body is thrown upward with random spin and destroyed after 5 seconds.
		Rigidbody ri = GameObject.Instantiate(chunk.hull.settings.deadBody, GetPos(), Quaternion.identity) as Rigidbody;
		Vector3 dir = Random.insideUnitSphere * 5;
		dir.y = 5;
		ri.AddForce(dir, ForceMode.Impulse);
		ri.AddTorque(Random.insideUnitSphere * 100, ForceMode.Impulse);
		Object.Destroy(ri.gameObject, 5);
	}

	public SPhyxType GetSPhysxType() {
		return height == 1 ? SPhyxType.Cube1 : SPhyxType.CubeX;
	}

	public void Heal (float point) {
		
	}

	/// <summary>
	/// Write-only; setting it recomputes state, which also refills Health.
	/// </summary>
	public float HPPerHeight {
		set {
			m_HPPerHeight = value;
			CaculateState();
		}
	}
}

public class CubeCombine {
	public CubeCombine() {
		cubes = new System.Collections.Generic.List<Cube>();
	}

	public System.Collections.Generic.List<Cube> cubes {
		get;
		private set;
	}

	public Device topDevice {
		get {
			// Indexes the first cube, so it throws while the combine is still empty.
			return cubes[0].topDevice;
		}
	}

	/// <summary>
	/// Adding a cube recomputes every member, so all of them share a defence equal to the new
	/// count.
	/// </summary>
	public static CubeCombine operator +(CubeCombine combine, Cube cube) {
		combine.cubes.Add(cube);
		cube.combine = combine;
		foreach(Cube c in combine.cubes)
			c.CaculateState();
		return combine;
	}
}
