using UnityEngine;

public class ArmorTarget : NormalTarget {
	public override bool Hit(float point, Target attacker){
		base.Hit(point, attacker);
		return device.cube.Hit(point, attacker);
	}
}
