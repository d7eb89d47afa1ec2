/*
 * Chat panel: Enter toggles the input box, submitted non-empty text goes to OnInput and clears the
 * box, and AddHistory shows the last maxMessageNum messages, oldest first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TalkPanel : Panel
{
	public static TalkPanel Instance { get; private set;} 
	public dfLabel history;
	public dfTextbox box;
	public System.Action<string> OnInput;
	public int maxMessageNum = 5;
	private Queue<string> historyText = new Queue<string>();

	void Start()
	{
        Instance = this;
		box.TextSubmitted += (control, msg) =>
		{
			if(!string.IsNullOrEmpty(msg))
			{
				if(OnInput != null)
					OnInput(msg);
				box.Text = string.Empty;
			}
		};
	}

	public void AddHistory(string msg)
	{
		historyText.Enqueue(msg);
		// With the default of 5, a sixth message drops the oldest; the label is rebuilt with each
		// message on its own line.
		if(historyText.Count > maxMessageNum)
			historyText.Dequeue();
		history.Text = string.Empty;
		foreach(var h in historyText.ToArray())
			history.Text += "\n" + h;
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Return))
		{
			ShowBox(!box.IsVisible);
		}
	}

	public void ShowBox(bool b)
	{
		box.IsVisible = b;
		if(b)
			Input.imeCompositionMode = IMECompositionMode.On;
		box.Focus();
	}
}
