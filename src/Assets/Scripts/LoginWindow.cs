/*
 * Login form that prefills email and password from Account when opened, and links to the
 * registration panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoginWindow : Panel {
    public static LoginWindow Instance { get; private set; }

    public dfTextbox textBox;
    public dfTextbox pwBox;
    public dfControl loginButton;
    public dfControl cancelButton;
    public dfControl registerButton;
    public dfRichTextLabel msgLable;

	void Awake()
	{
        Instance = this;
        // The login button is disabled after each click and re-enabled by the coroutine two
        // seconds later, which blocks repeated submissions.
        loginButton.Click += delegate
        {
            loginButton.Disable();
            StartCoroutine(LaterEnableButton());
        };
        // Registration opens its panel first and then closes this window.
        registerButton.Click += delegate { RegisterPanel.Instance.Open(); Close(); };
        cancelButton.Click += delegate { Close(); };
	}

    IEnumerator LaterEnableButton(float time=2)
    {
        yield return new WaitForSeconds(time);
        loginButton.Enable();
    }

    public override void Open()
    {
        base.Open();
        if (!string.IsNullOrEmpty(Account.Instance.email))
        {
            textBox.Text = Account.Instance.email;
        }
        if (!string.IsNullOrEmpty(Account.Instance.pw))
        {
            pwBox.Text = Account.Instance.pw;
        }
    }
}
