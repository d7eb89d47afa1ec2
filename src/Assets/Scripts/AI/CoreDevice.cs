/*
 * Ship core: when added, it registers as the ship's core and scales its cube's HP per height by
 * maxHP/100, so maxHP 300 triples the default. Removal restores the default, and its death kills
 * the ship.
 */
using UnityEngine;

public class CoreDevice : Device {
	public override void OnAddToVehicle() {
		base.OnAddToVehicle();
		if(vehicle is Ship) (vehicle as Ship).core = this;
	}

	public override void CaculateState ()
	{
		base.CaculateState ();
		cube.HPPerHeight = Cube.defaultHPPerHeight * maxHP / 100;
	}

	public override void OnRemoveFromVehible ()
	{
		base.OnRemoveFromVehible ();
		cube.HPPerHeight = Cube.defaultHPPerHeight;
	}

	public override void OnDie (Target attacker)
	{
		base.OnDie (attacker);
		Ship s = vehicle as Ship;
		if(s)
			s.Die();
	}

	public override SquareStyle GetStyle ()
	{
		return null;
	}
}
