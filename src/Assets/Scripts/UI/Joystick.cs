/*
 * Implements a touch joystick. Pressing in touchArea shows the back ring centred on the touch,
 * dragging moves the stick and publishes move with length at most 1, and releasing hides the ring
 * and zeroes move. Start registers the singleton, hooks the handlers and then deactivates the
 * object.
 */
using UnityEngine;

public class Joystick : MonoBehaviour
{
    public dfControl stick;
    public dfControl back;
    public dfControl touchArea;

    public static Joystick Instance
    {
        get;
        private set;
    }
    dfGUIManager manager;
	// Use this for initialization
	void Start () {
        Instance = this;
        manager = touchArea.GetManager();

        touchArea.MouseDown += (control, e) => 
        {
            back.IsVisible = true;
            pressPos = e.Position;
            var pos = manager.ScreenToGui(pressPos);
            back.RelativePosition = pos - back.Size / 2;
            stick.RelativePosition = back.Size / 2 - stick.Size/2;
        };
        touchArea.MouseMove += (control, e) => 
        {
            if (TouchManager.Instance.boolHold)
            {
                var diff = e.Position - pressPos;
                // Clamps the drag to maxDistance, so with maxDistance 10 a drag of (30,40) becomes
                // (6,8) and move becomes (0.6,0.8).
                if(diff.magnitude>maxDistance)
                {
                    diff = diff.normalized * maxDistance;
                }
                move = diff / maxDistance;
                // y is flipped only after move is set, so move keeps the pointer-event direction
                // and only the stick offset uses the flipped y.
                diff.y = - diff.y;
                stick.RelativePosition = back.Size / 2 - stick.Size / 2 + diff;
            }
        };

        touchArea.MouseUp += (control, e) => 
        {
            back.IsVisible = false;
            move = Vector2.zero;
        };
        gameObject.SetActive(false);
	}

    public Vector2 move
    {
        get;
        private set;
    }

    public float maxDistance = 10;
    Vector2 pressPos;
}
