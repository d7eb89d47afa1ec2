/*
 * Tracks the left and right rotate buttons. Pressing a button hides its up sprite, shows its down
 * sprite and sets boolPress, and releasing does the reverse and clears it. The rotation property
 * combines each button's hover state with TouchManager's held-mouse flag to report -1, 1 or 0, so
 * TouchManager.Instance must exist before rotation is read.
 */
using UnityEngine;

public class RotateUI : MonoBehaviour
{
    public static RotateUI Instance
    {
        get;
        private set;
    }

    public dfControl leftButton;
    public dfControl rightButton;

    public dfControl leftUp;
    public dfControl leftDown;
    public dfControl rightUp;
    public dfControl rightDown;
    public bool boolPress
    {
        get;
        private set;
    }

	// Use this for initialization
	void Start () {
        Instance = this;

        leftButton.MouseDown += (o, e) => 
        {
            boolPress = true;
            leftDown.IsVisible = true;
            leftUp.IsVisible = false;
        };

        leftButton.MouseUp += (o, e) => 
        {
            boolPress = false;
            leftDown.IsVisible = false; 
            leftUp.IsVisible = true;
        };

        rightButton.MouseDown += (o, e) =>
        {
            boolPress = true;
            rightDown.IsVisible = true;
            rightUp.IsVisible = false;
        };

        rightButton.MouseUp += (o, e) =>
        {
            boolPress = false;
            rightDown.IsVisible = false; 
            rightUp.IsVisible = true;
        };
	}

    /// <summary>
    /// Left is checked first, so if both buttons report the mouse while it is held, the result is
    /// -1.
    /// </summary>
    public int rotation
    {
        get
        {
            if(leftButton.ContainsMouse && TouchManager.Instance.boolHold)
            {
                return -1;
            }
            if(rightButton.ContainsMouse && TouchManager.Instance.boolHold)
            {
                return 1;
            }
            return 0;
        }
    }
}
