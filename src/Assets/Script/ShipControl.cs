/*
 * Makes the attached Ship player-driven. Start registers the singleton, points the camera at the
 * ship, removes any EnemyAI and matches the camera yaw. FixedUpdate turns WASD into
 * camera-relative thrust, steers toward the camera heading and mirrors the touch hold into
 * NetFire. If the ship dies while the camera follows it, the component removes itself and
 * MapAnchor takes the camera.
 */
using UnityEngine;

public class ShipControl : MonoBehaviour {

	Ship ship;
	public dfSlider slider;
	public Vector3 acceleration;
	/// <summary>
	/// 摄影机的主轴
	/// </summary>
	Transform cam;
	static public ShipControl Instance{private set;get;}
	void Start () {
		Instance=this;
		ship=GetComponent<Ship>();
		ship.onDie+=delegate() {
			if(ship.trans==ShipCamera.Instance.target)
			{
				Destroy(this);
				MapAnchor.Instance.ControlCamera();
			}
		};
		ShipCamera.Instance.target=ship.trans;
		cam=ShipCamera.Instance.transform;
		if(GetComponent<EnemyAI>())
			Destroy(GetComponent<EnemyAI>());
		ShipCamera.Instance.yaw=ship.rotationY;
	}
	void OnDestroy()
	{
		if(ship)
			ship.NetFire=false;
	}
	void FixedUpdate () {
		var acc=ship.GetAcc();
		var rotAcc=ship.GetRotAcc();
		var forward=cam.forward;
		// Flattened so that camera pitch does not weaken horizontal thrust.
		forward.y=0;
		forward.Normalize();
		var right=cam.right;
		right.y=0;
		right.Normalize();
		if(TalkPanel.Instance==null||!TalkPanel.Instance.box.IsVisible)
		{
			if(Input.GetKey(KeyCode.W))
			{
				ship.rigid.AddForce(forward*acc*Time.fixedDeltaTime,ForceMode.Acceleration);
			}
			if(Input.GetKey(KeyCode.S))
			{
				ship.rigid.AddForce(-forward*acc*Time.fixedDeltaTime,ForceMode.Acceleration);
			}
			if(Input.GetKey(KeyCode.D))
			{
				ship.rigid.AddForce(right*acc*Time.fixedDeltaTime,ForceMode.Acceleration);
			}
			if(Input.GetKey(KeyCode.A))
			{
				ship.rigid.AddForce(-right*acc*Time.fixedDeltaTime,ForceMode.Acceleration);
			}
		}
		var euler=Quaternion.LookRotation(cam.forward).eulerAngles;
		var euler2=ship.trans.rotation.eulerAngles;
		// MoveTowardsAngle wraps around: ship at 350°, camera at 10° and a step of 5 give 355, so
		// the torque is +5 through north rather than -340.
		var rotDis=Mathf.MoveTowardsAngle(euler2.y,euler.y,Time.fixedDeltaTime*rotAcc)-euler2.y;
		ship.rigid.AddTorque(Vector3.up*rotDis,ForceMode.Acceleration);
		ship.NetFire=TouchManager.Instance.boolHold;
	}
}
