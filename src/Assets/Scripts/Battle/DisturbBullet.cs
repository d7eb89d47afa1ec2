using UnityEngine;

public class DisturbBullet : ThrowBullet {
	Device attachObj;
	public GameObject attachEffect;
	float attachTimer;
	[Datasource]
	public float attachTimeLen = 3;
	RobotDevice gun;

	protected override void Start ()
	{
		base.Start ();
		gun = weapon as RobotDevice;
	}
	
	protected override bool Attack(Target target, Vector3 pos){
		if(!target.device){
			return false;
		}
		if(target.device.boolObstructed || !target.device.canObstruct) {
			return false;
		}
		
		attachObj = target.device;
		attachEffect.SetActive(true);
		attachObj.Obstruct(true);
		recycleTimer = attachTimer = Time.time + attachTimeLen;
		rigid.isKinematic = true;
		gun.boolAttach = true;
		return true;
	}

	public override void Recycle(){
		base.Recycle();
		if(attachObj){
			Detach();
		}
		gun.boolAttach = false;
	}
	
	protected override void Think ()
	{
		if(attachObj == null){
			base.Think();
			return;
		}
		trans.position = attachObj.trans.position;
		if(Time.time > attachTimer){
			OnDie(body);
		}
	}
	
	private void Detach(){
		attachEffect.SetActive(false);
		attachObj.Obstruct(false);
		attachObj = null;
	}
}
