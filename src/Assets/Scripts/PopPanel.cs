/*
 * Shared confirmation dialog: Show stores an OK callback, fills in the message and registers the
 * dialog as TouchManager's pop-up.
 */
using System;
using UnityEngine;

public class PopPanel : Panel, EscapeHandler {


    public dfLabel label;
    public dfControl okButton;
    public dfControl cancelButton;
    private Action onOK;
    public static PopPanel instance;

    void Start()
    {
        instance = this;
        okButton.Click += delegate(dfControl obj, dfMouseEventArgs e)
        {
            // The dialog closes before the callback runs, so the callback can call Show again
            // without its settings being cleared.
            Close();
            if (onOK != null)
            {
                onOK();
            }
        };
        cancelButton.Click += delegate(dfControl obj, dfMouseEventArgs e)
        {
            Close();
        };
    }

    public static void Show(string messge, Action onOK)
    {
        Screen.lockCursor = false;
        instance.onOK = onOK;
        instance.label.Text = messge;
        instance.Open();
        // Scrolls back to the top for each new message.
        instance.GetComponent<dfScrollPanel>().Reset();
        TouchManager.popUI = instance;
    }

    public override void Close()
    {
        base.Close();
        TouchManager.popUI = null;
        // The cursor is locked again only while ship control is active.
        if (ShipControl.Instance)
        {
            Screen.lockCursor = true;
        }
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
