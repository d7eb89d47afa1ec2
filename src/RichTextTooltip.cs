/*
 * Shows a rich-text tooltip that follows a world transform through the UI camera and hides itself
 * a set time after it appears. Empty text hides it at once and stops any pending reveal.
 */
using UnityEngine;
using System.Collections;

public class RichTextTooltip : MonoBehaviour
{
	public static RichTextTooltip instance {get; private set;}
	public dfRichTextLabel label;
	public Camera uiCamera;
	dfControl panel;
	Transform target;
	float echoTimer;
	public float echoTimeLen = 3f;

    void Awake()
	{
        panel = GetComponent<dfControl>();
        panel.IsVisible = false;
		instance = this;
    }

	public void ShowTooltip(string text, Transform trans, float delay = 0)
	{
		if(!string.IsNullOrEmpty(text))
		{
			target = trans;
			// The tooltip hides once Time.time passes this, 3 seconds after the call by default.
			echoTimer = Time.time + echoTimeLen;
			ResetPos();
			label.Text = text;
			// The label is sized to its content only after the delay, and the panel is shown only
			// if a target is still set.
			StartCoroutine(RefreshContainerSize(delay));
		}
		else
		{
			panel.IsVisible = false;
			StopAllCoroutines();
		}
	}
    
    IEnumerator RefreshContainerSize(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (target != null)
        {
            label.Size = label.ContentSize;
            panel.IsVisible = true;
        }
    }

    void Update ()
	{
        if (panel.IsVisible)
        {
            ResetPos();
            if (Time.time > echoTimer)
            {
                panel.IsVisible = false;
            }
        }
    }

	void ResetPos()
	{
        if (!target)
            return;
		var vec = uiCamera.WorldToScreenPoint(target.position);
		panel.RelativePosition = panel.GetManager().ScreenToGui(new Vector2(vec.x, vec.y));
	}
}
