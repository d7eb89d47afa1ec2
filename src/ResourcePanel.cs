/*
 * Keeps the latest panel as a static instance and, on Refresh, copies the account's battery, gold
 * and diamond counts into its three labels.
 */
using UnityEngine;

public class ResourcePanel : Panel
{
	public static ResourcePanel Instance { get; private set;} 
	public dfRichTextLabel batteryLabel;
	public dfRichTextLabel goldLabel;
	public dfRichTextLabel diamondLabel;

	void Awake()
	{
        Instance = this;
	}

	public void Refresh()
	{
		batteryLabel.Text = Account.Instance.batteryNum.ToString();
		goldLabel.Text = Account.Instance.goldNum.ToString();
		diamondLabel.Text = Account.Instance.diamondNum.ToString();
	}
}
