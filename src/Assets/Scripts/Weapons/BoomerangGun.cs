/*
 * Weapon that holds a single bullet: Shoot fails while it is out, a successful shot hides
 * fakeBullet, and GiveBackBullet rearms the gun and shows it again. Each created bullet gets this
 * gun's flight tuning values.
 */
using UnityEngine;

public class BoomerangGun : Weapon {

	public GameObject fakeBullet;
	[DatasourceAttribute]
	public float damping = 1;
	[DatasourceAttribute]
	public float dampingBack = 2;
	[DatasourceAttribute]
	public float flyBackForce = 1;
	[DatasourceAttribute]
	public float rotSpeed = 10;
	protected override Bullet CreateBullet(Target target)
	{
		BoomerangBullet bullet = base.CreateBullet(target) as BoomerangBullet;
		bullet.damping = damping;
		bullet.dampingBack = dampingBack;
		bullet.flyBackForce = flyBackForce;
		bullet.rotSpeed = rotSpeed;
		return bullet;
	}
	bool boolHasBullet = true;
	

	protected override bool Shoot (Target target,int frame)
	{
		if(!boolHasBullet)
			return false;
		bool ret = base.Shoot (target,frame);
		if(ret)
			boolHasBullet = false;
		// fakeBullet's visibility follows boolHasBullet after every attempt.
		fakeBullet.SetActive(boolHasBullet);
		return ret;
	}
	public override void GiveBackBullet ()
	{
		boolHasBullet = true;
		fakeBullet.SetActive(boolHasBullet);
	}
}
