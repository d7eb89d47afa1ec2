using UnityEngine;

public class LandMineBullet : ThrowBullet {
	public GameObject indicator;

	bool m_boolLand;
	bool boolLand { get { return m_boolLand;} set {m_boolLand = value; indicator.SetActive(value);}}

	protected override void OnTriggerEnter (Collider other)
	{
		if(boolLand){
			base.OnTriggerEnter (other);
		}
	}

	Vector3 lastPos;

	public override void Relive(){
		base.Relive();
		lastPos = trans.position;
		boolLand = false;
		trans.rotation = Quaternion.identity;
	}

	protected override void Think ()
	{
		if(!boolLand){
			base.Think ();
			var pos = trans.position;
			if(Mathf.Sign(lastPos.y - BattlePrefab.Instance.defaultShipHeight) != Mathf.Sign(pos.y - BattlePrefab.Instance.defaultShipHeight)) {
				boolLand = true;
				rigid.isKinematic = true;
			}
			lastPos = pos;
		}
	}
}
