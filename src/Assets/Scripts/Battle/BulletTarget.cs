using UnityEngine;

#region BulletTarget : Target
public class BulletTarget : Target{
	public override bool IsAvailable(){
		return !IsDead;
	}
	
	public override Vector3 GetPos(){
		return trans.position;
	}

	public override bool Hit (float point, Target attacker)
	{
		base.Hit (point, attacker);
		if(IsDead){
			return false;
		}
		Health -= point;
		if(Health <= 0) {
			Die(attacker); 
		}
		if(onHit != null){
			return onHit(point, attacker);
		}
		else {
			return true;
		}
	}
}
#endregion
