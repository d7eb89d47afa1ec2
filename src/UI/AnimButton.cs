/*
 * Makes its dfControl grow by two percent around its center while hovered and play the shared
 * click sound on mouse down. Both sizes are captured in Start, so a later resize is undone on the
 * next mouse leave.
 */
using UnityEngine;

public class AnimButton : MonoBehaviour
{
    float pressScaleRate = 1.02f;
    dfControl control;
    dfTweenVector2 pressAnim;
    Vector2 startV;
    Vector2 endV;

    // Use this for initialization
    void Start()
    {
        control = GetComponent<dfControl>();
        control.Pivot = dfPivotPoint.MiddleCenter;
        startV = control.Size;
        endV = control.Size * pressScaleRate;
        control.MouseDown += (sender, e) =>
        {
            AudioManager.Instance.PlayOneShot(AudioManager.Instance.buttonClick);
        };

        control.MouseUp += (sender, e) =>
        {
        };

        control.MouseEnter += (sender, e) =>
        {
            control.Size = endV;
        };

        control.MouseLeave += (sender, e) =>
        {
            control.Size = startV;
        };
    }
}
