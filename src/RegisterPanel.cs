/*
 * Checks a registration form field by field as the user types, marks each field with a right or
 * wrong sprite and message, and enables the register button only when all four fields pass.
 * Clicking register sends the email, nickname and password over the network and locks the button
 * for two seconds.
 */
using System.Text.RegularExpressions;
using Lidgren.Network;
using UnityEngine;
using System.Collections;

public class RegisterPanel : Panel
{
	[System.Serializable]
	public class Suit
	{
		public dfTextbox box;
		public dfTextbox msg;
		public dfSprite okSprite;
		private bool mBoolPass;
		public bool boolPass 
		{ 
			get
			{
				return mBoolPass;
			}
			// Setting the flag also shows the sprite and picks its image; a pass clears the
			// message, and a fail leaves the message for the caller to set.
			set
			{
				okSprite.IsVisible = true;
				okSprite.SpriteName = value ? "UI_remind_right" : "UI_remind_wrong";
				if(value)
				{
					msg.Text = string.Empty;
				}
				mBoolPass = value;
			}
		}
	}
	
	public static RegisterPanel Instance { get; private set;} 
	public dfControl registerButton;
	public dfControl cancelButton;
	public Suit email;
	public Suit nickName;
	public Suit pw;
	public Suit pw2;

	void Awake()
	{
        Instance = this;
		
		email.box.TextChanged += (c, args) => 
		{ 
			var b = IsEmail(email.box.Text);
			email.boolPass = b;
			if(!b)
				email.msg.Text = "请输入正确的邮箱";
			CheckAllPass();
		};
		
		nickName.box.TextChanged += (c, args) => 
		{ 
			// Lengths 3 to 14 pass: 2 fails, 14 passes and 15 fails.
			var b = nickName.box.Text.Length > 2 && nickName.box.Text.Length < 15;
			nickName.boolPass = b;
			if(!b)
				nickName.msg.Text = "名字长度在3到14个字母或汉字之间";
			CheckAllPass();
		};
		
		pw.box.TextChanged += (c, args) => 
		{ 
			var b = IsPW(pw.box.Text);
			pw.boolPass = b;
			// Once the confirm field has been checked (its sprite is visible), it is checked
			// again, so editing the first password updates the match state.
			if(pw2.okSprite.IsVisible)
				pw2.boolPass = pw2.box.Text == pw.box.Text;
			if(!b)
				pw.msg.Text = "以字母开头，长度在6~18之间，只能是字母,数字,_";
			CheckAllPass();
		};
		
		pw2.box.TextChanged += (c, args) => 
		{ 
			var b = pw2.box.Text == pw.box.Text;
			pw2.boolPass = b;
			if(!b)
				pw2.msg.Text = "两次密码不一致";
			CheckAllPass();
		};
		
		registerButton.Click += (arg1, arg2) => 
		{
			registerButton.Disable();
			StartCoroutine(LaterEnableButton());
			var o = new BE("register")
				.A("email", email.box.Text)
				.A("nickname", nickName.box.Text)
				.A("pw", pw.box.Text);
			
			Net.TrySend(o, NetDeliveryMethod.ReliableOrdered);
		};
		
		cancelButton.Click += (arg1, arg2) => 
		{
			Close();
		};
		
		
		// Every field starts as failed, with its mark hidden, until it is edited.
		registerButton.Disable();
		email.okSprite.IsVisible = nickName.okSprite.IsVisible = pw.okSprite.IsVisible = pw2.okSprite.IsVisible = false;
    }

	private void CheckAllPass()
	{
		registerButton.IsEnabled = email.boolPass &&
			nickName.boolPass &&
			pw.boolPass &&
			pw2.boolPass;
	}

	bool IsPW(string input)
	{
		// A letter followed by 5 to 17 word characters, so 6 to 18 in all; a leading digit fails.
		var MatchPasswordPattern = @"^[a-zA-Z]\w{5,17}$";
		Regex rx = new Regex(MatchPasswordPattern);
		return rx.IsMatch(input);
	}

	bool IsEmail(string input)
	{
		string MatchEmailPattern = @"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
		Regex rx = new Regex(MatchEmailPattern);
		return rx.IsMatch(input);
	}

	//防止因为网络延时多次点击按钮
	private IEnumerator LaterEnableButton()
	{
		yield return new WaitForSeconds(2f);
		registerButton.Enable();
	}
}
