/*
 * Cannon whose bullets get pushForce, multiplied by the number of devices in combineInfor when it
 * is set.
 */
using UnityEngine;

// 火炮
public class Cannon : Weapon {

	[DatasourceAttribute]
	public float pushForce;
	protected override Bullet CreateBullet(Target target)
	{
		CannonBullet bullet = base.CreateBullet(target) as CannonBullet;
		bullet.pushForce = pushForce;
		if(combineInfor != null)
		{
			bullet.pushForce *= combineInfor.deviceList.Count;
		}
		return bullet;
	}
}
