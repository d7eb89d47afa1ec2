using UnityEngine;

public class FollowBullet : Bullet{
	float hitTimer;
	
	float fromTime;
	Vector3 fromPos;

	public override void SetDestity(Target dest){
		destiny = dest;
		fromPos = trans.position;
		Vector3 toDest = fromPos - destiny.GetPos();
		fromTime = Time.time;
		if(!dest.device){
			hitTimer = 0;
		}
		else {
			hitTimer = toDest.magnitude / speed + Time.time;
		}
	}

	protected override void Think ()
	{
		base.Think ();
		if(destiny == null || !destiny.IsAvailable()) {
			recycleTimer = Time.time;
			weapon.GiveBackBullet();
			return;
		}
		if(Time.time > hitTimer) {
			trans.position = destiny.GetPos();
			Attack(destiny, destiny.GetPos());
			return;
		}
		var pos = Vector3.Lerp(fromPos, destiny.GetPos(), (Time.time - fromTime) / (hitTimer - fromTime));
		rigid.MovePosition(pos);
	}
}
