using UnityEngine;

public class BoomerangBullet : FlyBullet {
	[Datasource]
	public float damping = 1;
	[Datasource]
	public float dampingBack = 2;
	[Datasource]
	public float flyBackForce = 1;
	[Datasource]
	public float rotSpeed = 10;
	private Vector3 velocity;
	private bool boolFlyOut = true;

	public override void Relive(){
		base.Relive();
		boolFlyOut = true;
		rigid.angularVelocity = Vector3.up * rotSpeed;
		rigid.drag = damping;
		recycleTimer = float.MaxValue;
	}

	private void FlyBack(){
		boolFlyOut = false;
		rigid.drag = dampingBack;
	}

	public override void OnDie(Target attacker){
		FlyBack();
	}

	protected override void HitAllien(){
		FlyBack();
	}

	private float lastHitTime;
	
	protected override bool Attack (Target target, Vector3 pos)
	{
		if(Time.time - lastHitTime < 0.5f){
			return false;
		}
		lastHitTime = Time.time;
		bool fly = target.Hit(attack, body);
		if(fly){
			FlyBack();
			explodeEffect.Emit(explodeParicleNum);
		}
		if(audioClip){
			AudioManager.Instance.PlayOneShotAt(audioClip, pos);
		}
		return false;
	}

	protected override void Think ()
	{
		base.Think ();
		Vector3 toGun = weapon.trans.position - trans.position;
		if(boolFlyOut){
			if(rigid.velocity.sqrMagnitude < 2) {
				FlyBack();
			}
		}
		else {
			if(toGun.sqrMagnitude < 1) {
				recycleTimer = Time.time;
				weapon.GiveBackBullet();
			}
			else {
				rigid.velocity += toGun.normalized * flyBackForce * Time.fixedDeltaTime;
			}
		}
	}
}
