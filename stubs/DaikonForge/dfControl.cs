// Stand-in for Daikon Forge GUI's dfControl (the asset can't be had here): the base of every control,
// a MonoBehaviour whose children are its child GameObjects. It keeps the values the scripts set and
// read and raises their events; the host drives input through DoClick, DoMouseDown, ... .
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);
public delegate void FocusEventHandler(dfControl control, dfFocusEventArgs args);
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

// numbered row by row from the top left (the default); the game sets the centre
public enum dfPivotPoint { TopLeft, MiddleCenter = 4 }

public class dfControlEventArgs
{
    public bool Used { get; private set; }
    public void Use() { Used = true; }
}

public class dfFocusEventArgs : dfControlEventArgs { }

public class dfMouseEventArgs : dfControlEventArgs
{
    public Vector2 Position { get; set; } = Input.mousePosition;
}

public class dfControl : MonoBehaviour
{
    [SerializeField] protected Vector3 relativePosition;
    [SerializeField] protected Vector2 size;
    [SerializeField] protected int zOrder;
    [SerializeField] protected Color32 color = new Color32(255, 255, 255, 255);
    [SerializeField] protected string tooltip;
    [SerializeField] protected bool isEnabled = true;
    [SerializeField] protected bool isInteractive = true;
    [SerializeField] protected dfPivotPoint pivot;

    bool visibleRaised;

    public event MouseEventHandler Click, DoubleClick, MouseDown, MouseUp, MouseMove, MouseEnter, MouseLeave;
    public event FocusEventHandler GotFocus;
    public event PropertyChangedEventHandler<bool> IsVisibleChanged;
    public event PropertyChangedEventHandler<Vector2> SizeChanged;

    // ---- state ----

    // Visibility is the control's own flag, as in Daikon Forge: a hidden control's scripts keep running.
    [SerializeField] bool isVisible = true;
    public bool IsVisible
    {
        get { return this != null && isVisible && gameObject.activeInHierarchy && (Parent == null || Parent.IsVisible); }
        set
        {
            if (isVisible == value) return;
            isVisible = value;
            RaiseVisible(IsVisible);
        }
    }

    protected virtual void OnEnable() { RaiseVisible(IsVisible); }
    protected virtual void OnDisable() { RaiseVisible(false); }

    void RaiseVisible(bool visible)
    {
        if (visible == visibleRaised) return;
        visibleRaised = visible;
        if (IsVisibleChanged != null) IsVisibleChanged(this, visible);
        foreach (var c in Controls) c.RaiseVisible(c.IsVisible); // as Daikon Forge, the children hear it too
    }

    public void Show() { IsVisible = true; }

    public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }
    public void Enable() { IsEnabled = true; }
    public void Disable() { IsEnabled = false; }

    public bool IsInteractive { get { return isInteractive; } set { isInteractive = value; } }
    public string Tooltip { get { return tooltip; } set { tooltip = value; } }
    public Color32 Color { get { return color; } set { color = value; } }
    public dfPivotPoint Pivot { get { return pivot; } set { pivot = value; } }

    public Vector2 Size
    {
        get { return size; }
        set
        {
            if (value == size) return;
            // the pivot point stays where it is, as Daikon Forge keeps it
            int p = (int)pivot;
            Vector2 delta = value - size;
            relativePosition -= new Vector3(delta.x * (p % 3) / 2f, delta.y * (p / 3) / 2f, 0f);
            size = value;
            if (SizeChanged != null) SizeChanged(this, value);
        }
    }

    public float Width { get { return size.x; } }
    public float Height { get { return size.y; } }

    // pixels from the parent's top left corner, y growing downwards
    public Vector3 RelativePosition { get { return relativePosition; } set { relativePosition = value; } }

    // the same offset with y growing upwards, as Daikon Forge's Position
    public Vector3 Position
    {
        get { return new Vector3(relativePosition.x, -relativePosition.y, relativePosition.z); }
        set { relativePosition = new Vector3(value.x, -value.y, value.z); }
    }

    public Vector3 GetAbsolutePosition()
    {
        Vector3 pos = Vector3.zero;
        for (dfControl c = this; c != null; c = c.Parent) pos += c.relativePosition;
        return pos;
    }

    public int ZOrder { get { return zOrder; } set { zOrder = value; } }

    // ---- hierarchy ----

    public dfControl Parent
    {
        get { return transform.parent == null ? null : transform.parent.GetComponent<dfControl>(); }
    }

    public List<dfControl> Controls
    {
        get
        {
            var list = new List<dfControl>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var c = transform.GetChild(i).GetComponent<dfControl>();
                if (c != null) list.Add(c);
            }
            list.Sort((a, b) => a.zOrder.CompareTo(b.zOrder));
            return list;
        }
    }

    public dfGUIManager GetManager()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            var m = t.GetComponent<dfGUIManager>();
            if (m != null) return m;
        }
        return null;
    }

    public dfControl Find(string name)
    {
        var t = FindDescendant(transform, name);
        return t == null ? null : t.GetComponent<dfControl>();
    }

    static Transform FindDescendant(Transform root, string name)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            var child = root.GetChild(i);
            if (child.name == name) return child;
            var found = FindDescendant(child, name);
            if (found != null) return found;
        }
        return null;
    }

    public void AddControl(dfControl child)
    {
        child.transform.parent = transform;
        child.zOrder = NextZOrder(transform, child);
    }

    public dfControl AddPrefab(GameObject prefab) { return AddPrefab(transform, prefab); }

    internal static dfControl AddPrefab(Transform parent, GameObject prefab)
    {
        var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        go.transform.parent = parent;
        var c = go.GetComponent<dfControl>();
        if (c != null) c.zOrder = NextZOrder(parent, c);
        return c;
    }

    static int NextZOrder(Transform parent, dfControl added)
    {
        int z = 0;
        for (int i = 0; i < parent.childCount; i++)
        {
            var c = parent.GetChild(i).GetComponent<dfControl>();
            if (c != null && c != added) z = Math.Max(z, c.zOrder + 1);
        }
        return z;
    }

    public void BringToFront() { Reorder(true); }
    public void SendToBack() { Reorder(false); }

    void Reorder(bool front)
    {
        var parent = Parent;
        if (parent == null) return;
        var list = parent.Controls;
        list.Remove(this);
        if (front) list.Add(this); else list.Insert(0, this);
        for (int i = 0; i < list.Count; i++) list[i].zOrder = i;
        if (front) transform.SetAsLastSibling(); else transform.SetAsFirstSibling();
    }

    public virtual void PerformLayout()
    {
        var parent = Parent as dfScrollPanel;
        if (parent != null && parent.AutoLayout) parent.PerformLayout();
    }

    public void ResetLayout() { PerformLayout(); }

    // ---- focus and mouse ----

    public virtual bool CanFocus { get { return false; } }

    public bool ContainsMouse
    {
        get { return dfInputManager.ControlUnderMouse != null && dfInputManager.ControlUnderMouse.transform.IsChildOf(transform); }
    }

    public void Focus()
    {
        var old = dfGUIManager.ActiveControl;
        if (old == this) return;
        dfGUIManager.ActiveControl = this;
        var args = new dfFocusEventArgs();
        if (GotFocus != null) GotFocus(this, args);
    }

    public void DoClick() { DoClick(new dfMouseEventArgs()); }
    public void DoDoubleClick() { DoDoubleClick(new dfMouseEventArgs()); }

    // mouse events go to this (enabled) control and then to its parents, until a handler uses them
    public void DoClick(dfMouseEventArgs args) { Bubble(c => c.OnClick(args), args); }
    public void DoDoubleClick(dfMouseEventArgs args) { Bubble(c => c.Raise(c.DoubleClick, args), args); }

    public void DoMouseUp(dfMouseEventArgs args = null)
    {
        args = args ?? new dfMouseEventArgs();
        Bubble(c => c.Raise(c.MouseUp, args), args);
    }

    public void DoMouseMove(dfMouseEventArgs args = null)
    {
        args = args ?? new dfMouseEventArgs();
        Bubble(c => c.Raise(c.MouseMove, args), args);
    }

    public void DoMouseDown(dfMouseEventArgs args = null)
    {
        args = args ?? new dfMouseEventArgs();
        if (CanFocus && isEnabled) Focus();
        Bubble(c => c.Raise(c.MouseDown, args), args);
    }

    public void DoMouseEnter(dfMouseEventArgs args = null) { Raise(MouseEnter, args ?? new dfMouseEventArgs()); }
    public void DoMouseLeave(dfMouseEventArgs args = null) { Raise(MouseLeave, args ?? new dfMouseEventArgs()); }

    protected virtual void OnClick(dfMouseEventArgs args) { Raise(Click, args); Signal("OnClick", this, args); }

    void Bubble(Action<dfControl> raise, dfMouseEventArgs args)
    {
        if (!isEnabled) return;
        for (dfControl c = this; c != null && !args.Used; c = c.Parent)
            if (c.isEnabled) raise(c);
    }

    void Raise(MouseEventHandler handler, dfMouseEventArgs args)
    {
        if (handler != null) handler(this, args);
    }

    // calls the method of that name on this control's other components, as Daikon Forge's Signal (the game's scripts
    // define OnClick only)
    protected void Signal(string method, params object[] args)
    {
        foreach (var component in GetComponents<MonoBehaviour>())
        {
            if (component == this || component == null || !component.enabled) continue;
            for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m == null || m.GetParameters().Length != args.Length) continue;
                try { m.Invoke(component, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                break;
            }
        }
    }
}
