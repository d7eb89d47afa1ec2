using UnityEngine;

public class FlyBullet : Bullet{
	protected override void Start(){
		base.Start();
		rigid.useGravity = false;
	}
	public override void Relive(){
		base.Relive();
		rigid.velocity = trans.forward * speed + vehicle.velocity;
	}
}
