/*
 * Message popup with a title, text and icon, closed by its OK button.
 */
using UnityEngine;

public class NewDevicePopup : Panel {
    public static NewDevicePopup Instance { get; private set; }

    public dfRichTextLabel label;
    public dfRichTextLabel title;
    public dfControl okButton;
    public dfSprite sprite;
    // Use this for initialization
    void Start()
    {
        Instance = this;
        okButton.Click += delegate(dfControl obj, dfMouseEventArgs e)
        {
            Close();
        };
    }

    /// <summary>
    /// Works only after Start has set Instance; the fields are filled before Open shows the panel.
    /// </summary>
    public static void Show(string title, string messge,string icon)
    {
        Instance.title.Text = title;
        Instance.label.Text = messge;
        Instance.sprite.SpriteName = icon;
        Instance.Open();
    }
}
