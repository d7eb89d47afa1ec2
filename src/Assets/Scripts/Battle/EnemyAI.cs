using UnityEngine;
using System;

public class EnemyAI : MonoBehaviour {
	Transform trans;
	Ship ship;
	public float maxDistance = 20;
	public float minDistance = 15;
	public float range = 500;

	float refreshEnemyElapse = 2;
	float refreshShootPosElapse = 0.5f;

	Vector3 direction;

	bool leftHand;

	int deviceLayerMask;

	void Start () {
		deviceLayerMask = 1 << LayerMask.NameToLayer("Device"); 
		UnityEngine.Random.seed = 1;
		ship = GetComponent<Ship>();
		ship.cliffHurtTimer = 0;

		maxDistance = 50 * ship.bestDistance;
		minDistance = 40 * ship.bestDistance;

		ship.shipPhysx.onCollideTerrain += OnCollideTerrain;
		trans = ship.massCenterTrans;
		ship.onDie += delegate {
			Destroy(this);
		};
		GetEnemys();
		if(focusEnemy != null) {
			Vector3 toEnemy = focusEnemy.trans.position - trans.position;
			ship.rotationY = Quaternion.LookRotation(toEnemy).eulerAngles.y;
		}
		leftHand = UnityEngine.Random.Range(0,1f) < 0.5f;
	}

	void OnDrawGizmosSelected(){
		if(!trans){
			trans = transform;
		}
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(trans.position, targetOffset + shootPos);
	}

	void OnCollideTerrain(){
		if(focusEnemy != null && focusEnemy.IsAvailable()) {
			Vector3 toOri = focusEnemy.trans.position - trans.position;
			toOri = Quaternion.AngleAxis(leftHand? 90: -90, Vector3.up) * toOri;
			toOri.y = 0;
			targetOffset = toOri * 50;
			if(UnityEngine.Random.Range(0, 1f) < 0.1f) {
				leftHand = !leftHand;
			}
		}
	}

	int Compare(Collider x, Collider y){
		return (int)((x.transform.position - trans.position).sqrMagnitude - (y.transform.position - trans.position).sqrMagnitude);
	}

	void GetEnemys(){
		var cols = Physics.OverlapSphere(trans.position, range, deviceLayerMask);
		Array.Sort(cols, Compare);
		foreach (var item in cols) {
			var device = item.GetComponent<Device>();
			if(!device){
				Debug.LogError(item);
				continue;
			}
			var vehicle = device.vehicle;
			if(!vehicle || vehicle.boolDead) {
				continue;
			}
			if(vehicle.team == ship.team){
				continue;
			}
			focusEnemy = device.body;
			break;
		}
	}

	float lastRefreshEnemyTime;
	float lastRefreshShootPosTime;

	Target focusEnemy;
	Vector3 shootPos;
	Vector3 targetOffset;

	void RefreshEnemy(){
		lastRefreshEnemyTime = Time.time;
		GetEnemys();
		ship.NetFire = focusEnemy != null && focusEnemy.IsAvailable();
		Vector3 toShoot = trans.position - shootPos;
		toShoot.y = 0;
		toShoot.Normalize();
		toShoot *= UnityEngine.Random.Range(minDistance, maxDistance);
		targetOffset = Quaternion.AngleAxis(UnityEngine.Random.Range(-45, 45), Vector3.up) * toShoot;
	}

	void RefreshShootPos(){
		lastRefreshShootPosTime = Time.time;
		if(focusEnemy == null || !focusEnemy.IsAvailable()) {
			shootPos = trans.position;
		}
		else {
			var enemy = focusEnemy.vehicle as Ship;
			if(enemy){
				shootPos = enemy.position + enemy.rigid.velocity * 1;
				shootPos.y = enemy.position.y;
			}
			else {
				shootPos = focusEnemy.trans.position;
			}
		}
	}
	
	void FixedUpdate () {
		if(Time.time - lastRefreshEnemyTime > refreshEnemyElapse) {
			RefreshEnemy();
		}
		if(Time.time - lastRefreshShootPosTime > refreshShootPosElapse) {
			RefreshShootPos();
		}

		float acc = ship.GetAcc() * BattlePrefab.Instance.aiMoveSpeed;
		float rotAcc = ship.GetRotAcc() * BattlePrefab.Instance.aiRotSpeed;

		targetOffset.y = 0;
		Vector3 toOri = shootPos + targetOffset - trans.position;
		
		ship.rigid.AddForce(toOri.normalized * acc * Time.fixedDeltaTime, ForceMode.Acceleration);

		Vector3 toOriPos = shootPos - trans.position;
		if(toOriPos.sqrMagnitude > 0) {

			float rateY = Quaternion.LookRotation(toOriPos).eulerAngles.y;
			float currentY = ship.trans.rotation.eulerAngles.y;
			float toMove = Mathf.DeltaAngle(currentY, Mathf.MoveTowardsAngle(currentY, rateY, Time.fixedDeltaTime * rotAcc));
			ship.rigid.AddTorque(Vector3.up * toMove, ForceMode.Acceleration);
		}
	}
}
