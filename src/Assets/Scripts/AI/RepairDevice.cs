/*
 * Heals nearby devices in combat mode. Repair waits repairElapse, then, unless the device is
 * obstructed, heals every damaged body on the Device layer within finalRange that hasn't been hit
 * for minHealTimeFromHit seconds. It then restarts itself.
 */
using UnityEngine;
using System.Collections;

public class RepairDevice : Device {
	float finalRange;

	int layerMask;
	public Animation anim;
	public Transform sphere;
	
	[Datasource]
	public float repairSpeed = 10;
	[Datasource]
	public float superRepairSpeed = 50;
	[Datasource]
	public float repairElapse = 1;
	[Datasource]
	public float range = 10;
	
	[Datasource]
	public float minHealTimeFromHit = 1;
	
	protected override void Start ()
	{
		base.Start ();
		if(ActionModeManager.Instance.mode == ActionModeType.combat)
			StartCoroutine(Repair());
		// The mask is set after the coroutine starts, but Repair waits before using it.
		layerMask = 1 << LayerMask.NameToLayer("Device");
	}
	
	public override void CaculateState ()
	{
		base.CaculateState ();
		finalRange = range;
		// Range grows with the square root of the combine size; for example, 10 × √4 = 20.
		if(combineInfor != null)
			finalRange *= Mathf.Sqrt(combineInfor.deviceList.Count);
		sphere.localScale = Vector3.one * finalRange;
	}
	
	IEnumerator Repair () {
		yield return new WaitForSeconds(repairElapse);
		if(!boolObstructed) {
			anim.Play();

			Collider[] colliders = Physics.OverlapSphere(trans.position, finalRange, layerMask);
			foreach(Collider c in colliders) {
				Device device = c.GetComponent<Device>();
				Target t = device.body;
				if(t == null || !t.IsAvailable())
					continue;
				if(t.Health < t.maxHealth && Time.time - t.lastHitTime > minHealTimeFromHit) {
					float h = IsSuper ? superRepairSpeed : repairSpeed;
					t.Heal(h, this);
					// The cube under the device is healed by the same amount as its body.
					device.cube.Heal(h, this);
					Transform effect = Instantiate(BattlePrefab.Instance.healPrefab) as Transform;
					effect.position = t.GetPos();
					effect.parent = t.trans;
					
					GameObject.Destroy(effect.gameObject, 1);
				}
			}
		}
		StartCoroutine(Repair());
	}
}
