/*
 * Keeps a dfControl's width at aspect times its height. In the editor it records the current
 * ratio; in play mode it applies the ratio at once and again on each size change. Example: aspect
 * 2 and height 50 give width 100.
 */
using UnityEngine;

[ExecuteInEditMode]
public class KeepAspect :MonoBehaviour
{
    dfControl control;
    public float aspect;
	// Use this for initialization
	void Start ()
    {
        control = GetComponent<dfControl>();
        if(Application.isPlaying)
        {
            SizeChanged(null, Vector2.zero);
        }
        else
        {
            this.aspect = control.Size.x / control.Size.y;
        }
        control.SizeChanged += this.SizeChanged;
	}

    void SizeChanged(dfControl c,Vector2 after)
    {   
        var size = control.Size;
        size.x = size.y * this.aspect;
        this.control.Size = size;
    }
}
