/*
 * Holds a globally reachable action mode, which is set to home at start.
 */
using UnityEngine;

public class ActionModeManager : MonoBehaviour {

	public ActionModeType mode;
	public static ActionModeManager Instance { get; private set;}

	void Awake(){
		Instance = this;
	}

	void Start () {
		Instance.mode = ActionModeType.home;
	}
}
