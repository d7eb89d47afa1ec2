/*
 * Carries the preview device during design. Assigning cursorDevice parents the device at the
 * cursorPos offset and activates the cursor only when a device is set, while hiding just moves the
 * cursor to y 1024.
 */
using UnityEngine;

public class DesignCursor : MonoBehaviour {
	private Device _cursorDevice;
	public Vector3 cursorPos=new Vector3(0,1.4f,0);
	public Transform trans{private set;get;}
	void Awake () {
		trans=transform;
	}
    public Device cursorDevice
    {
        get { return _cursorDevice; }
        set {
            _cursorDevice = value;
            if (_cursorDevice != null)
            {   
                _cursorDevice.trans.parent = trans;
                _cursorDevice.trans.localPosition = cursorPos;
                _cursorDevice.trans.localRotation = Quaternion.identity;
            }
            gameObject.SetActive(_cursorDevice != null);
        }
    }
	public void HideByPosition()
	{
		if(trans)
		trans.position=new Vector3(0,1024,0);
	}
	/// <summary>
	/// Bypasses the setter, so the cursor object stays active.
	/// </summary>
	public void DestroyDevice()
	{
		Destroy(_cursorDevice.gameobj());
		trans.position=new Vector3(0,1024,0);
		_cursorDevice=null;
	}
}
