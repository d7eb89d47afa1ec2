// Stand-in for Daikon Forge GUI's controls (the asset can't be had here): labels, buttons, panels,
// text boxes, sprites, slider, checkbox and dropdown, keeping their values and raising their events.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

// the text shared by labels, buttons and text boxes; setting it raises TextChanged
public abstract class dfTextControl : dfControl
{
    [SerializeField] protected string text = "";

    public event PropertyChangedEventHandler<string> TextChanged;

    public string Text
    {
        get { return text; }
        set
        {
            if (value == text) return;
            text = value;
            if (TextChanged != null) TextChanged(this, value);
        }
    }
}

public class dfLabel : dfTextControl { }

public class dfButton : dfTextControl { }

public class dfTextbox : dfTextControl
{
    public event PropertyChangedEventHandler<string> TextSubmitted;

    public override bool CanFocus { get { return true; } }

    // what the player's typing and Enter do
    public void Submit(string value)
    {
        Text = value;
        if (TextSubmitted != null) TextSubmitted(this, text);
    }
}

public class dfRichTextLabel : dfTextControl
{
    public const float CharWidth = 8f, LineHeight = 16f;

    // the extent of the text without its markup, a fixed width per character
    public Vector2 ContentSize
    {
        get
        {
            var lines = Regex.Replace(text ?? "", @"\[[^\]]*\]", "").Split('\n');
            int longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * CharWidth, lines.Length * LineHeight);
        }
    }
}

public class dfPanel : dfControl { }

public class dfScrollPanel : dfControl
{
    [SerializeField] protected Vector2 scrollPosition;
    public bool AutoLayout;

    public void Reset() { scrollPosition = Vector2.zero; }

    public void ScrollToBottom()
    {
        float bottom = 0;
        foreach (var c in Controls)
            if (c.IsVisible) bottom = Math.Max(bottom, c.RelativePosition.y + c.Height);
        scrollPosition.y = Math.Max(0, bottom - Height);
    }

    // flows the visible children in z order from left to right, wrapping at the panel's width
    public override void PerformLayout()
    {
        if (!AutoLayout) return;
        float x = 0, y = 0, rowHeight = 0;
        foreach (var c in Controls)
        {
            if (!c.IsVisible) continue;
            if (x > 0 && x + c.Width > Width) { x = 0; y += rowHeight; rowHeight = 0; }
            c.RelativePosition = new Vector3(x, y, 0);
            x += c.Width;
            rowHeight = Math.Max(rowHeight, c.Height);
        }
    }

    void LateUpdate() { PerformLayout(); }
}

public class dfSprite : dfControl
{
    [SerializeField] protected string spriteName;
    [SerializeField] protected float fillAmount = 1f;

    public string SpriteName { get { return spriteName; } set { spriteName = value; } }
    public float FillAmount { get { return fillAmount; } set { fillAmount = Mathf.Clamp01(value); } }
}

public class dfSlicedSprite : dfSprite { }

public class dfRadialSprite : dfSprite { }

public class dfTextureSprite : dfControl
{
    [SerializeField] protected Texture texture;

    public Texture Texture { get { return texture; } set { texture = value; } }
}

public class dfSlider : dfControl
{
    [SerializeField] protected float maxValue = 100f, rawValue;

    public event PropertyChangedEventHandler<float> ValueChanged;

    public float MaxValue { get { return maxValue; } set { maxValue = value; Value = rawValue; } }

    public float Value
    {
        get { return rawValue; }
        set
        {
            value = Mathf.Clamp(value, 0, maxValue);
            if (value == rawValue) return;
            rawValue = value;
            if (ValueChanged != null) ValueChanged(this, value);
        }
    }
}

public class dfCheckbox : dfControl
{
    [SerializeField] protected bool isChecked;

    public event PropertyChangedEventHandler<bool> CheckChanged;

    public bool IsChecked
    {
        get { return isChecked; }
        set
        {
            if (value == isChecked) return;
            isChecked = value;
            if (CheckChanged != null) CheckChanged(this, value);
        }
    }

    protected override void OnClick(dfMouseEventArgs args)
    {
        base.OnClick(args);
        IsChecked = !IsChecked;
        args.Use();
    }
}

public class dfDropdown : dfControl
{
    [SerializeField] protected string[] items = new string[0];
    [SerializeField] protected int selectedIndex = -1;

    public event PropertyChangedEventHandler<int> SelectedIndexChanged;

    public void AddItem(string item)
    {
        Array.Resize(ref items, items.Length + 1);
        items[items.Length - 1] = item;
    }

    public int SelectedIndex
    {
        get { return selectedIndex; }
        set
        {
            value = Math.Max(-1, Math.Min(items.Length - 1, value));
            if (value == selectedIndex) return;
            selectedIndex = value;
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, value);
        }
    }

    public string SelectedValue { get { return selectedIndex < 0 ? null : items[selectedIndex]; } }
}
