/*
 * Turns pointer input on its dfControl into Click and Drag events that carry this button, and
 * turns camera control off between press and release.
 */
using UnityEngine;

public class PartsButton : MonoBehaviour
{
	public dfSprite sprite;
	public dfLabel label;
	public dfControl tooltipIcon;
	public Device prefab;
	bool boolMove;

	public event System.Action<PartsButton> Click;
	public event System.Action<PartsButton> Drag;
	
	void Awake()
	{
		var box = GetComponent<dfControl>();
		box.Click += (obj, arg) =>
		{
			// Any move since the last press cancels the click, so a drag does not also count as a
			// click.
			if(!boolMove)
				Click(this);
		};
		
		box.MouseDown += (obj, arg) => 
		{
			boolMove = false;
			ShipCamera.Instance.boolControl = false;
		};
		
		box.MouseUp += (obj, arg) =>
		{
			ShipCamera.Instance.boolControl = true;
		};
		
		box.MouseMove += (obj, arg) => 
		{
			boolMove = true;
			if(TouchManager.Instance.boolHold)
			{
				// Drag fires only while TouchManager reports a hold and the pointer is more than
				// 90 units right of the press point; for example, a press at x 100 and a pointer
				// at x 195 gives 95.
				if((TouchManager.Instance.mousePos - TouchManager.Instance.pressPos).x > 90f)
					Drag(this);
			}
		};
	}

}
