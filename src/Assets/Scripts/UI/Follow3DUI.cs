/*
 * Pins a dfControl over a world point each frame: projects attach.position plus offset through
 * Camera.main, converts that to GUI coordinates, and hides the control when the point lies behind
 * the camera.
 */
using UnityEngine;

public class Follow3DUI : MonoBehaviour
{
    public Transform attach;
    public Vector3 offset;
    public bool autoDestory;
    dfControl ui;
	// Use this for initialization
	void Start () {
        ui = GetComponent<dfControl>();
	}
	
	// Update is called once per frame
	void Update () {
        // With no target, the control removes itself if autoDestory is set, otherwise it stays
        // where it was.
        if(!attach)
        {
            if(autoDestory)
            {
                Destroy(gameObject);
            }
            return;
        }
        var pos = Camera.main.WorldToScreenPoint(attach.position + offset);
        ui.IsVisible = pos.z > 0;
        ui.RelativePosition = ui.GetManager().ScreenToGui(new Vector2(pos.x, pos.y));
	}
}
