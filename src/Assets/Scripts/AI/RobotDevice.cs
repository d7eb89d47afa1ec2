/*
 * Weapon that fires DisturbBullets whose attach time is multiplied by the combine size, so 3 s × 2
 * gives 6 s. It holds fire while attached and only targets devices that can be obstructed and are
 * not obstructed yet.
 */
using UnityEngine;

public class RobotDevice : Weapon {
	public bool boolAttach;
	[Datasource]
	public float attachTimeLen = 3;

	protected override bool Shoot (Target target, int frame)
	{
		if(boolAttach)
			return false;
		return base.Shoot (target, frame);
	}

	protected override Bullet CreateBullet (Target target)
	{
		DisturbBullet g = base.CreateBullet(target) as DisturbBullet;
		g.attachTimeLen = attachTimeLen;
		if(combineInfor != null) {
			g.attachTimeLen *= combineInfor.deviceList.Count;
		}
		return g;
	}
	

	
	protected override bool NeedAttack (Target e)
	{
		return !e.device.boolObstructed && e.device.canObstruct;
	}
}
