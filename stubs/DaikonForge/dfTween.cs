// Stand-in for Daikon Forge GUI's tweens (the asset can't be had here): components that move a
// field or property of another component from StartValue to EndValue over Length seconds of game
// time, linear or cubic, once or back and forth.
using System;
using System.Reflection;
using UnityEngine;

public enum dfEasingType { Linear, CubicEaseIn }

public enum dfTweenLoopType { Once, PingPong }

// a member (field or property) of a component, by name
[Serializable]
public class dfComponentMemberInfo
{
    public Component Component;
    public string MemberName;

    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public object GetValue()
    {
        var type = Component.GetType();
        var p = type.GetProperty(MemberName, Flags);
        return p != null ? p.GetValue(Component, null) : type.GetField(MemberName, Flags).GetValue(Component);
    }

    public void SetValue(object value)
    {
        var type = Component.GetType();
        var p = type.GetProperty(MemberName, Flags);
        if (p != null) p.SetValue(Component, value, null);
        else type.GetField(MemberName, Flags).SetValue(Component, value);
    }
}

public abstract class dfTweenComponent<T> : MonoBehaviour
{
    public dfComponentMemberInfo Target;
    public T StartValue, EndValue;
    public bool StartValueIsOffset, EndValueIsOffset;
    public float Length = 1f;
    public dfEasingType Function;
    public dfTweenLoopType LoopType;
    public bool AutoRun;

    T from, to;
    float elapsed;

    public bool IsPlaying { get; private set; }

    protected abstract T Add(T a, T b);
    protected abstract T Lerp(T a, T b, float t);

    protected virtual void Start()
    {
        if (AutoRun && !IsPlaying) Play();
    }

    public void Play()
    {
        if (StartValueIsOffset || EndValueIsOffset)
        {
            var current = (T)Target.GetValue();
            from = StartValueIsOffset ? Add(current, StartValue) : StartValue;
            to = EndValueIsOffset ? Add(current, EndValue) : EndValue;
        }
        else
        {
            from = StartValue;
            to = EndValue;
        }
        elapsed = 0;
        IsPlaying = true;
        Target.SetValue(from);
    }

    public void Stop() { IsPlaying = false; }

    protected virtual void Update()
    {
        if (!IsPlaying) return;
        elapsed += Time.deltaTime;
        float t;
        if (LoopType == dfTweenLoopType.Once || Length <= 0)
        {
            t = Length <= 0 ? 1 : Mathf.Min(1, elapsed / Length);
            if (t >= 1) IsPlaying = false;
        }
        else
        {
            float p = elapsed % (2 * Length) / Length;
            t = p <= 1 ? p : 2 - p;
        }
        if (Function == dfEasingType.CubicEaseIn) t = t * t * t;
        Target.SetValue(Lerp(from, to, t));
    }
}

public class dfTweenVector2 : dfTweenComponent<Vector2>
{
    protected override Vector2 Add(Vector2 a, Vector2 b) { return a + b; }
    protected override Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
}

public class dfTweenVector3 : dfTweenComponent<Vector3>
{
    protected override Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
    protected override Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
}

public class dfTweenColor32 : dfTweenComponent<Color32>
{
    static byte Clamp(float v) { return (byte)Mathf.Clamp(Mathf.Round(v), 0, 255); }

    protected override Color32 Add(Color32 a, Color32 b)
    {
        return new Color32(Clamp(a.r + b.r), Clamp(a.g + b.g), Clamp(a.b + b.b), Clamp(a.a + b.a));
    }

    protected override Color32 Lerp(Color32 a, Color32 b, float t)
    {
        return new Color32(Clamp(a.r + (b.r - a.r) * t), Clamp(a.g + (b.g - a.g) * t),
            Clamp(a.b + (b.b - a.b) * t), Clamp(a.a + (b.a - a.a) * t));
    }
}
