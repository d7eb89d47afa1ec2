/*
 * Implements a panel for choosing the map size. Each text box feeds width or height, ignores text
 * that is not an integer and clamps to 1 to 10. OK passes the size to MapData.Instance.SetRange
 * and then closes the panel. Opening clears MapData and sets the panel as TouchManager.popUI, and
 * closing clears popUI again.
 */
using UnityEngine;

public class MapSettingPanel : Panel,EscapeHandler
{
    public static MapSettingPanel Instance
    {
        get;
        private set;
    }
    // Use this for initialization
    void Start()
    {
        Instance = this;
        // The default is 4x4, and Refresh shows it before the change handlers are attached.
        width = height = 4;
        Refresh();
        widthTextBox.TextChanged += (control, text) => OnChangeWidth(text);
        heightTextBox.TextChanged += (control, text) => OnChangeHeight(text);
        okButton.Click += (obj, e) =>
        {
            MapData.Instance.SetRange(width, height, null);
            Close();
        };
    }
    public dfTextbox widthTextBox;
    public dfTextbox heightTextBox;
    public dfControl okButton;

    int width;
    int height;

    public override void Open()
    {
        base.Open();
        MapData.Instance.Clear();
        TouchManager.popUI = Instance;
    }

    public override void Close()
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

    public void Refresh()
    {
        widthTextBox.Text = width.ToString();
        heightTextBox.Text = height.ToString();
    }

    void OnChangeWidth(string text)
    {
        int v;
        if (!int.TryParse(text, out v))
        {
            return;
        }
        // The clamped value is not written back to the box, so typing 25 stores 10 while the box
        // still shows 25.
        width = Mathf.Clamp(v, 1, 10);
    }

    void OnChangeHeight(string text)
    {
        int v;
        if (!int.TryParse(text, out v))
        {
            return;
        }
        height = Mathf.Clamp(v, 1, 10);
    }
}
