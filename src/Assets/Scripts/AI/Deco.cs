/*
 * Decorative device that reuses rotation as a 0..10 scale level; for example, level 5 scales every
 * child by Lerp(1, 3, 0.5) = 2. Its body health is 1, it is marked as a static mesh, and each
 * child gets a random yaw when it is added to a vehicle.
 */
using UnityEngine;

public class Deco : Device {
	public int rate = 1;
	public Vector2 scaleRange = new Vector2(1, 3);
	
	int mScale = 1;
	public override int rotation {
		get {
			return mScale;
		}
		set {
			mScale = Mathf.Clamp(value, 0, 10);
			float s = Mathf.Lerp(scaleRange.x, scaleRange.y, mScale / 10f);
			Vector3 scale = Vector3.one * s;
			foreach(Transform t in trans) {
				t.localScale = scale;
			}
		}
	}
	
	public override SPhyxType GetSPhysxType ()
	{
		return SPhyxType.Deco;
	}

	protected override void Start ()
	{
		base.Start ();
		body.maxHealth = 1;
		boolStaticMesh = true;
	}

	public override void OnAddToVehicle() {
		base.OnAddToVehicle();
		Quaternion q = Quaternion.Euler(-90, Random.Range(0f, 360f), 0);
		foreach(Transform t in trans) {
			t.rotation = q;
		}
	}
}
