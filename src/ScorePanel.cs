/*
 * End-of-battle panel: the Win setter shows exactly one of the win and lose controls, and
 * AddReward shows the battery and gold amounts and credits them to the account.
 */
using UnityEngine;

public class ScorePanel : Panel
{
	public static ScorePanel Instance { get; private set;} 
	public dfControl winControl;
	public dfControl loseControl;
	public dfControl backUI;
	public dfRichTextLabel batteryLabel;
	public dfRichTextLabel goldLabel;
	public dfRichTextLabel diamondLabel;

	void Awake()
	{
        Instance = this;
		backUI.Click += (arg1, arg2) => 
		{
			Close();
		};
	}

	public override void Close()
	{
		base.Close();
	}

	public bool Win
	{
		set
		{
			winControl.IsVisible = value;
			loseControl.IsVisible = !value;
		}
	}
	
	public void AddReward(int battery, int gold)
	{
		batteryLabel.Text = battery.ToString();
		goldLabel.Text = gold.ToString();
		// Each call credits the account, so calling it twice pays twice.
		Account.Instance.AddReward(battery, gold);
	}
}
