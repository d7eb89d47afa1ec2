// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (the engine can't be had here):
// life cycle by reflection (Awake, OnEnable, Start, updates, OnDisable, OnDestroy), coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, engineActive;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component GetComponentInParent(Type type) => go.GetComponentInParent(type);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        public Rigidbody rigidbody => go.rigidbody;
        public Collider collider => go.collider;
        public Renderer renderer => go.renderer;

        // Called when the component becomes active and enabled in the hierarchy / stops being so (colliders register here).
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }

        internal virtual bool EnabledSelf => true;

        internal void Refresh()
        {
            if (destroyed) return;
            bool goActive = go.activeInHierarchy;
            var mb = this as MonoBehaviour;
            if (goActive && !awoken)
            {
                awoken = true;
                mb?.CallScript(mb.Methods.Awake);
                if (destroyed) return;
                goActive = go.activeInHierarchy;
            }
            bool want = goActive && EnabledSelf;
            if (want == engineActive) return;
            engineActive = want;
            if (want)
            {
                OnEngineEnable();
                mb?.CallScript(mb.Methods.OnEnable);
            }
            else
            {
                OnEngineDisable();
                mb?.CallScript(mb.Methods.OnDisable);
                if (!goActive) mb?.StopAllCoroutines();
            }
        }

        internal void Deactivate()
        {
            if (!engineActive) return;
            engineActive = false;
            OnEngineDisable();
            if (this is MonoBehaviour mb) mb.CallScript(mb.Methods.OnDisable);
        }

        internal void Finish()
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb)
            {
                if (awoken) mb.CallScript(mb.Methods.OnDestroy);
                mb.StopAllCoroutines();
            }
            destroyed = true;
        }

        internal void DestroyComponent()
        {
            Deactivate();
            Finish();
            go.components.RemoveAll(c => ReferenceEquals(c, this));
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (go != null) Refresh();
            }
        }

        internal override bool EnabledSelf => enabledField;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        ScriptMethods methods;

        internal ScriptMethods Methods => methods ??= ScriptMethods.For(GetType());

        public static void print(object message) => Debug.Log(message);

        internal object CallScript(MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal void CallMessage(string methodName, object value)
        {
            var m = ScriptMethods.Find(GetType(), methodName);
            if (m != null) CallScript(m, m.GetParameters().Length == 0 ? null : new[] { value });
        }

        internal void RunStart()
        {
            started = true;
            if (CallScript(Methods.Start) is IEnumerator routine && !destroyed) StartCoroutine(routine);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine };
            GameLoop.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in GameLoop.coroutines) if ((object)c.owner == this) c.done = true;
        }
    }

    internal sealed class ScriptMethods
    {
        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

        static readonly Dictionary<Type, ScriptMethods> cache = new Dictionary<Type, ScriptMethods>();
        static readonly Dictionary<(Type, string), MethodInfo> byName = new Dictionary<(Type, string), MethodInfo>();

        public static ScriptMethods For(Type t)
        {
            if (cache.TryGetValue(t, out var s)) return s;
            s = new ScriptMethods();
            foreach (var f in typeof(ScriptMethods).GetFields())
            {
                var m = Find(t, f.Name);
                if (m != null && m.GetParameters().Length == 0) f.SetValue(s, m);
            }
            return cache[t] = s;
        }

        // A script method by name (no parameter or one), searched from the script's class up to MonoBehaviour.
        public static MethodInfo Find(Type type, string name)
        {
            if (byName.TryGetValue((type, name), out var found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) { found = m; if (m.GetParameters().Length == 0) break; }
            return byName[(type, name)] = found;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Frame, Fixed, EndOfFrame }

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal Phase phase;
        int readyFrame, readyStep;
        double readyTime;
        Coroutine waitFor, waiter;

        internal bool Ready(Phase now)
        {
            if (done || now != phase) return false;
            if (phase == Phase.Fixed) return GameLoop.fixedSteps >= readyStep;
            return Time.frameCount >= readyFrame && Time.timeDouble >= readyTime && (waitFor == null || waitFor.done);
        }

        internal void Advance()
        {
            while (!done)
            {
                object current;
                try
                {
                    if (!routine.MoveNext()) { Finish(); return; }
                    current = routine.Current;
                }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                phase = Phase.Frame;
                readyFrame = Time.frameCount + 1;
                readyTime = 0;
                waitFor = null;
                switch (current)
                {
                    case WaitForSeconds w: readyTime = Time.timeDouble + w.seconds; break;
                    case WaitForFixedUpdate _: phase = Phase.Fixed; readyStep = GameLoop.fixedSteps + (Time.inFixedStep ? 0 : 1); break;
                    case WaitForEndOfFrame _: phase = Phase.EndOfFrame; readyFrame = Time.frameCount; break;
                    case Coroutine c: if (!Wait(c)) continue; break;
                    case IEnumerator e: if (!Wait(owner.StartCoroutine(e))) continue; break;
                }
                return;
            }
        }

        // Waits for a nested coroutine; the waiter resumes as soon as it ends. False when it has ended already.
        bool Wait(Coroutine c)
        {
            if (c == null || c.done) return false;
            waitFor = c;
            c.waiter = this;
            readyFrame = Time.frameCount;
            return true;
        }

        void Finish()
        {
            done = true;
            var w = waiter;
            waiter = null;
            if (w != null && !w.done && w.waitFor == this && Object.Alive(w.owner)) w.Advance();
        }
    }
}
