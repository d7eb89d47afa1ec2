/*
 * Pans and zooms the island view from touch input. Drags move this anchor over the ground, clamped
 * to rangeRect. Pinch changes a zoom rate between 0 and 1 that sets how far camPos sits back along
 * its forward axis. Input is ignored while the pointer is over an interactive UI control or
 * movement is locked.
 */
using UnityEngine;

public class IslandAnchor : MonoBehaviour {

	public static IslandAnchor Instance { get; private set; }
	private Transform trans;
	public float dragSpeed = 0.05f;
	public float scrollSpeed = 0.01f;
	public Rect rangeRect;
	public Transform camPos;
	public Vector2 scaleRange = new Vector2 (10,30);
	public float scaleRate;
	public bool boolLockMove;

	void Start () {
		Instance = this;
		trans = transform;
	}

	public void ControlCamera(bool b)
	{
		enabled = b;
		if(b)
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
		if(MouseOverScene)
		{
			if(!boolLockMove)
			{
				Move(TouchManager.Instance.Drag);
				scaleRate -= TouchManager.Instance.Pitch * scrollSpeed;
				scaleRate = Mathf.Clamp01(scaleRate);
				// Rate 0 puts the camera scaleRange.x units back and rate 1 puts it scaleRange.y
				// back; with 10 and 30, rate 0.5 gives 20.
				camPos.localPosition = - camPos.forward * Mathf.Lerp(scaleRange.x,scaleRange.y,scaleRate);
			}
		}
	}

	private void Move(Vector2 m)
	{
		Vector3 moveVec = Vector3.zero;
		Vector3 forward = Vector3.forward;
		Vector3 right = Vector3.right;
		// Subtracting the drag makes the ground follow the finger.
		moveVec -= forward.normalized * m.y * dragSpeed;
		moveVec -= right.normalized * m.x * dragSpeed;
		moveVec.y = 0f;
		Vector3 nextPos = trans.position + moveVec;
		nextPos.x = Mathf.Clamp(nextPos.x,rangeRect.xMin,rangeRect.xMax);
		nextPos.z =  Mathf.Clamp(nextPos.z,rangeRect.yMin,rangeRect.yMax);
		trans.position = nextPos;
	}
}
