/*
 * Reparents this control under attachTo and places it at offset through a deferred call. After
 * three fixed-update steps it adds a looping tween that bobs the control vertically by tweenY.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAttach : MonoBehaviour
{
    public dfControl attachTo;
    public Vector2 offset;
    /// <summary>
    /// Vertical travel of the bob; -20 puts the tween's end 20 units along negative Y from its
    /// start.
    /// </summary>
    public float tweenY = -20f;
	
	void Start () {
        transform.parent = attachTo.transform;
        StartCoroutine(CommonUtility.LaterSetPos(GetComponent<dfControl>(), offset));
        StartCoroutine(LaterAddTween());
	}
    System.Collections.IEnumerator LaterAddTween()
    {
        // The tween is added only after three physics steps, so its offset-based ends apply to the
        // position at that time.
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        var tween = gameObject.AddComponent<dfTweenVector3>();
        tween.AutoRun = true;
        tween.Target = new dfComponentMemberInfo();
        tween.Target.Component = GetComponent<dfControl>();
        tween.Target.MemberName = "Position";
        tween.Function = dfEasingType.CubicEaseIn;
        tween.LoopType = dfTweenLoopType.PingPong;
        tween.Length = 0.4f;
        // Both ends are offsets from the current position: with PingPong and Length 0.4, it moves
        // from 0 to (0, tweenY) and back.
        tween.StartValueIsOffset = true;
        tween.StartValue = Vector3.zero;
        tween.EndValueIsOffset = true;
        tween.EndValue = new Vector3(0,tweenY);
        GetComponent<dfControl>().BringToFront();
    }
    void OnValidate()
    {
        // A coroutine can only start on an active object, so inspector edits reposition only while
        // active.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(CommonUtility.LaterSetPos(GetComponent<dfControl>(), offset));
        }
    }
}
