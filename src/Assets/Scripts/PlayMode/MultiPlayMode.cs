/*
 * A play mode with no extra behaviour; it only exposes itself as a singleton.
 */
using UnityEngine;

public class MultiPlayMode : PlayMode {

	public static MultiPlayMode Instance { get; private set;}
	
	protected override void Start ()
	{
		base.Start ();
		Instance = this;
	}
}
