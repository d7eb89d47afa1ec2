/*
 * A modal text prompt. Open registers it as TouchManager's pop-up and turns IME composition on,
 * Close clears that, and confirming by button or Enter passes the text to onEnter once.
 */
using UnityEngine;
using System;

public class NamePanel : Panel,EscapeHandler
{
    public dfControl okButton;
	public dfControl cancelButton;
    public dfTextbox textBox;
    public Action<string> onEnter;

    public static NamePanel Instance
    {
        get;
        private set;
    }

    protected virtual void Awake()
    {
        Instance = this;
    }

    protected virtual void Start ()
    {
        // OK and submit both call onEnter, which must be set by then, then clear it so a later
        // confirm needs a new callback.
        this.okButton.Click += (x, y) =>
        {
            this.onEnter(this.textBox.Text);
            onEnter = null;
            Show(false);
        };
        this.textBox.TextSubmitted += (x, y) =>
        {
            this.onEnter(this.textBox.Text);
            onEnter = null;
            Show(false);
        };
        // Focusing the box wipes its text, so each entry starts empty.
        this.textBox.GotFocus += (obj, arg) =>
        {
            this.textBox.Text = string.Empty;
        };
		// Cancel closes the prompt without calling onEnter, and the callback stays set.
		this.cancelButton.Click += (x, y) =>
        {
            Show(false);
        };
	}

    public NamePanel Show(bool b=true)
    {
        if (b)
            this.Open();
        else
            this.Close();
        return this;
    }

    public override void Open()
    {
        base.Open();
        TouchManager.popUI = Instance;
        Input.imeCompositionMode = IMECompositionMode.On;
    }

    public override void  Close()
    {
        base.Close();
        TouchManager.popUI = null;
    }

    public bool OnEscape()
    {
        Close();
        return false;
    }

    public void OnEscapeTo()
    {
        
    }
}
