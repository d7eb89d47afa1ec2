using UnityEngine;

/// <summary>
/// 地图上摄像机的锚点，拖动时移动，滚轮时缩放
/// </summary>
public class MapAnchor : MonoBehaviour {

	public static MapAnchor Instance { get; private set; }
	private Transform trans;
	public float dragSpeed = 0.05f;
	public float scrollSpeed = 0.01f;
	public Transform camPos;
	public Vector2 scaleRange = new Vector2 (10,30);
	public float scaleRate;
	public bool boolLockMove;

	void Awake () {
		Instance = this;
		trans = transform;
	}

	public void ControlCamera()
	{
		enabled = true;
		ShipCamera.Instance.target = camPos;
	}

	bool MouseOverScene
	{
		get
		{
			if(dfInputManager.ControlUnderMouse == null)
				return true;
			else return !dfInputManager.ControlUnderMouse.IsInteractive;
		}
	}

	void Update()
	{
		if(ShipCamera.Instance.target != camPos || !MouseOverScene || boolLockMove)
			return;
		Vector2 m = TouchManager.Instance.Drag;
		Vector3 moveVec = - ShipCamera.Instance.transform.forward * m.y * dragSpeed - ShipCamera.Instance.transform.right * m.x * dragSpeed;
		moveVec.y = 0f;
		trans.position += moveVec;
		scaleRate = Mathf.Clamp01(scaleRate - TouchManager.Instance.Pitch * scrollSpeed);
		camPos.localPosition = - ShipCamera.Instance.transform.forward * Mathf.Lerp(scaleRange.x,scaleRange.y,scaleRate);
	}
}
