/*
 * Weapon whose MagnetBullets get a drag force of dragF times the combine size, so 1 × 4 = 4. It
 * holds fire while boolAttach is set.
 */
using UnityEngine;

public class MagnetGun : Weapon {
	public bool boolAttach;
	[Datasource]
	public float dragF = 1;

	protected override Bullet CreateBullet (Target target)
	{
		MagnetBullet g = base.CreateBullet(target) as MagnetBullet;
		g.dragF = dragF;
		if(combineInfor != null) {
			g.dragF *= combineInfor.deviceList.Count;
		}
		return g;
	}

	protected override bool Shoot (Target target, int frame)
	{
		if(boolAttach)
			return false;
		return base.Shoot (target, frame);
	}
}
