/*
 * Slides the panel in on Open by tweening from tweenEnd to tweenStart, and slides it out on Close.
 * The base Close runs only after the tween's length, and only if no Open came in between.
 */
using UnityEngine;
using System.Collections;

public class TweenPanel : Panel
{
	public dfTweenVector3 tween;
	public Vector3 tweenStart;
	public Vector3 tweenEnd;
	private bool boolOpening;

	protected virtual void Start()
	{
		// Equal endpoints mean none were set, so they are taken from the current position, with
		// the tween's end value used as an offset.
		if(tween && tweenEnd == tweenStart)
		{
			tweenStart = GetComponent<dfControl>().Position;
			tweenEnd = GetComponent<dfControl>().Position + tween.EndValue;
		}
	}

	public override void Open()
	{
		base.Open();
		boolOpening = true;
		if(tween)
		{
			tween.StartValue = tweenEnd;
			tween.EndValue = tweenStart;
			tween.Stop();
			tween.Play();
		}
	}

	public override void Close()
	{
		boolOpening = false;
		if(tween && IsOpen)
		{
			tween.StartValue = tweenStart;
			tween.EndValue = tweenEnd;
			tween.Stop();
			tween.Play();
			StartCoroutine(LaterClose());
		}
		else
		{
			base.Close();
		}
	}

	IEnumerator LaterClose()
	{
		yield return new WaitForSeconds(tween.Length);
		if(!boolOpening)
		{
			base.Close();
			OnLaterClose();
		}
	}

	protected virtual void OnLaterClose()
	{

	}
}
