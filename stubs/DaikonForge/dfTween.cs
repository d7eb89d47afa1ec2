// Stand-in for Daikon Forge GUI's tweens (the asset can't be had here): components that move a
// field or property of another component from StartValue to EndValue over Length seconds of game
// time, with an easing curve and a loop type.
using System;
using System.Reflection;
using UnityEngine;

public enum dfEasingType
{
    Linear, Bounce, Spring,
    BackEaseIn, BackEaseOut, BackEaseInOut,
    CircEaseIn, CircEaseOut, CircEaseInOut,
    CubicEaseIn, CubicEaseOut, CubicEaseInOut,
    ElasticEaseIn, ElasticEaseOut, ElasticEaseInOut,
    ExpoEaseIn, ExpoEaseOut, ExpoEaseInOut,
    QuadEaseIn, QuadEaseOut, QuadEaseInOut,
    QuartEaseIn, QuartEaseOut, QuartEaseInOut,
    QuintEaseIn, QuintEaseOut, QuintEaseInOut,
    SineEaseIn, SineEaseOut, SineEaseInOut
}

public enum dfTweenLoopType { Once, Loop, PingPong }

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

    public void Reset()
    {
        IsPlaying = false;
        Target.SetValue(from);
    }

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
        else if (LoopType == dfTweenLoopType.Loop)
            t = elapsed % Length / Length;
        else
        {
            float p = elapsed % (2 * Length) / Length;
            t = p <= 1 ? p : 2 - p;
        }
        Target.SetValue(Lerp(from, to, dfEasing.Evaluate(Function, t)));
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

// the easing curves: each "In" curve, its mirror "Out" and the two joined "InOut"
static class dfEasing
{
    public static float Evaluate(dfEasingType type, float t)
    {
        if (type == dfEasingType.Linear) return t;
        if (type == dfEasingType.Bounce) return BounceOut(t);
        if (type == dfEasingType.Spring) return 1 - Mathf.Cos(t * 4.5f * Mathf.PI) * Mathf.Exp(-6 * t);
        string name = type.ToString();
        int i = name.IndexOf("Ease");
        string kind = name.Substring(0, i), mode = name.Substring(i + 4);
        if (mode == "In") return In(kind, t);
        if (mode == "Out") return 1 - In(kind, 1 - t);
        return t < 0.5f ? In(kind, 2 * t) / 2 : 1 - In(kind, 2 - 2 * t) / 2;
    }

    static float In(string kind, float t)
    {
        switch (kind)
        {
            case "Quad": return t * t;
            case "Cubic": return t * t * t;
            case "Quart": return t * t * t * t;
            case "Quint": return t * t * t * t * t;
            case "Sine": return 1 - Mathf.Cos(t * Mathf.PI / 2);
            case "Expo": return t <= 0 ? 0 : Mathf.Pow(2, 10 * (t - 1));
            case "Circ": return 1 - Mathf.Sqrt(1 - t * t);
            case "Back": return t * t * (2.70158f * t - 1.70158f);
            default: // Elastic
                return t <= 0 || t >= 1 ? t : -Mathf.Pow(2, 10 * (t - 1)) * Mathf.Sin((t - 1.075f) * 2 * Mathf.PI / 0.3f);
        }
    }

    static float BounceOut(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1 / d) return n * t * t;
        if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
