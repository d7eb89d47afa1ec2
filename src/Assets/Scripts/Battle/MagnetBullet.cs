using UnityEngine;

public class MagnetBullet : ThrowBullet {
	Target attachObj;
	float attachTimer;
	[Datasource]
	public float attachTimeLen = 10;
	[Datasource]
	public float dragF = 1;
	public LineRenderer lineRender;

	MagnetGun magnetGun;

	protected override void Start ()
	{
		base.Start ();
		magnetGun = weapon as MagnetGun;
	}

	public override void SetDestity(Target dest){
		base.SetDestity(dest);
		lineRender.enabled = false;
	}
	
	protected override bool Attack(Target target, Vector3 pos){
		if(target.vehicle is Terrain) {
			return true;
		}
		attachObj = target;
		recycleTimer = attachTimer = Time.time + attachTimeLen;
		lineRender.enabled = true;
		magnetGun.boolAttach = true;
		return true;
	}
	
	public override void Recycle(){
		base.Recycle();
		lineRender.enabled = false;
		if(attachObj != null){
			attachObj = null;
		}
		magnetGun.boolAttach = false;
	}
	
	protected override void Think ()
	{
		if(attachObj == null){
			base.Think();
			return;
		}
		if(!attachObj.IsAvailable()) {
			Recycle();
			return;
		}
		trans.position = attachObj.trans.position;
		if(Time.time > attachTimer){
			OnDie(body);
		}
		else {
			lineRender.SetPosition(0, trans.position);
			lineRender.SetPosition(1, weapon.trans.position);
			Vector3 toGun = trans.position - weapon.trans.position;
			Vector3 dragForce = dragF * toGun;
			dragForce.y = 0;
			Ship ship = vehicle as Ship;
			if(ship) {
				ship.AddForce(dragForce, weapon.trans.position);
			}
			Ship s = attachObj.vehicle as Ship;
			if(s) {
				s.AddForce(-dragForce, trans.position);
				s.cliffHurtTimer = Mathf.Max(s.cliffHurtTimer, Time.time + 2);
			}
		}
	}
}
