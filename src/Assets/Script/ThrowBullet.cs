/*
 * A fly bullet that adds gravity force on each Think and, with auto-aim on, pitches up at launch
 * by distance times autoAimPitchRate, capped at 45°.
 */
using UnityEngine;

public class ThrowBullet : FlyBullet {	
	public float autoAimPitchRate=0.1f;
	public override void SetDestity (Target dest)
	{	
		base.SetDestity (dest);
		if(weapon.boolAutoAim)
		{
			//自动辅助瞄准
			var displace=dest.GetPos ()-trans.position;
			trans.rotation=trans.rotation*Quaternion.AngleAxis (-Mathf.Min(45,displace.magnitude*autoAimPitchRate),Vector3.right);
		}
	}
	protected override void Think ()
	{		
		base.Think ();
		rigid.AddForce (gravity*Time.fixedDeltaTime,ForceMode.Force);
	}
}
