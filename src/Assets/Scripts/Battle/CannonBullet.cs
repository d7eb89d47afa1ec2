using UnityEngine;

public class CannonBullet : ThrowBullet {
	public float pushForce = 50;
	public float superPushForce = 100;

	protected override bool Attack(Target target, Vector3 pos){
		bool result = base.Attack(target, pos);
		if(result){
			Ship ship = target.vehicle as Ship;
			if(ship && ship.team != vehicle.team) {
				ship.AddForce(trans.forward * (boolSuper ? superPushForce : pushForce), pos);
				ship.cliffHurtTimer = Mathf.Max(ship.cliffHurtTimer, Time.time + 2);
			}
		}
		return result;
	}
}
