using UnityEngine;

/// <summary>
/// 从鼠标位置向场景发射射线
/// </summary>
public class RaycastManager : MonoBehaviour {
	public static RaycastManager Instance { get; private set; }
	public Camera rayCastCamera;
	/// <summary>
	/// 触摸时手指遮挡，射线向上偏移的像素
	/// </summary>
	public float touchOffset;
	public float maxDistance = 1000;

	void Awake()
	{
		Instance = this;
	}

	public bool GetFront(int layerMask, out RaycastHit hit)
	{
		var pos = Input.mousePosition;
		pos.y += touchOffset;
		return Physics.Raycast(rayCastCamera.ScreenPointToRay(pos), out hit, maxDistance, layerMask);
	}
}
