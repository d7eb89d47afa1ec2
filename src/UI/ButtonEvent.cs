/*
 * Forwards OnClick calls to the optional onClick action and does nothing when no action is set.
 */
using System;
using UnityEngine;

public class ButtonEvent : MonoBehaviour
{
    public Action onClick;

    void OnClick(dfControl sender,dfMouseEventArgs args)
    {
        if(onClick!=null)
        {
            onClick();
        }
    }
}
