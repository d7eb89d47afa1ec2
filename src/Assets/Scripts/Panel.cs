/*
 * Base for UI panels: Open and Close set IsOpen and toggle the visibility of the attached
 * dfControl.
 */
using UnityEngine;

public class Panel : MonoBehaviour {
    public bool IsOpen { get; private set; }

    public virtual void Open()
    {
        IsOpen = true;
        GetComponent<dfControl>().IsVisible = true;
    }
	
    public virtual void Close()
    {
        IsOpen = false;
        GetComponent<dfControl>().IsVisible = false;
    }
}
