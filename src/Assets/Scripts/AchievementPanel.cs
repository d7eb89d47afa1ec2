/*
 * Closes the achievement panel on a quit-button click; Awake sets the shared instance.
 */
using UnityEngine;

public class AchievementPanel : Panel {
    public static AchievementPanel Instance { get; private set; }

    public dfControl quitButton;

	// Use this for initialization
	void Awake ()
	{
	    Instance = this;
	    quitButton.Click += delegate { Close(); };
	}
}
