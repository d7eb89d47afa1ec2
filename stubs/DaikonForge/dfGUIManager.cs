// Stand-in for Daikon Forge GUI's dfGUIManager and dfInputManager (the asset can't be had here):
// the GUI root ("UIRoot"), the focused control, and the control the host last pointed at.
using UnityEngine;

public class dfGUIManager : MonoBehaviour
{
    public static dfControl ActiveControl { get; internal set; }

    public dfControl AddPrefab(GameObject prefab) { return dfControl.AddPrefab(transform, prefab); }

    // a screen point (origin bottom left) to GUI pixels (origin top left)
    public Vector2 ScreenToGui(Vector2 position)
    {
        return new Vector2(position.x, Screen.height - position.y);
    }
}

public class dfInputManager : MonoBehaviour
{
    // set by the host: the control under the pointer, null over the scene
    public static dfControl ControlUnderMouse { get; set; }
}
