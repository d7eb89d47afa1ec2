using UnityEngine;

/// <summary>
/// 主摄像机：跟随目标，按住右键拖动时转动
/// </summary>
public class ShipCamera : MonoBehaviour {

	public static ShipCamera Instance { get; private set; }
	public Camera cam;
	Transform mTarget;
	// a screen that takes the camera sees from its own direction; a ship's control turns it after
	public Transform target { get { return mTarget; } set { mTarget = value; yaw = value.rotation.eulerAngles.y; } }
	public float yaw;
	public float pitch = 45f;
	public float distance = 20f;
	public float rotateSpeed = 5f;
	public float followSpeed = 10f;
	public bool boolControl = true;
	Transform trans;

	void Awake () {
		Instance = this;
		trans = transform;
		if(cam == null)
			cam = GetComponent<Camera>();
	}

	void LateUpdate()
	{
		if(boolControl && Input.GetMouseButton(1))
			yaw += Input.GetAxis("Mouse X") * rotateSpeed;
		if(target == null)
			return;
		trans.rotation = Quaternion.Euler(pitch, yaw, 0);
		var pos = target.position - trans.forward * distance;
		trans.position = Vector3.Lerp(trans.position, pos, Mathf.Clamp01(Time.deltaTime * followSpeed));
	}
}
