// Stand-in for Unity's UnityEngine.GameObject (the engine can't be had here): components, activation,
// hierarchy lookups, messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool dontDestroyOnLoad;
        Transform trans;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            GameLoop.gameObjects.Add(this);
            trans = new Transform();
            Attach(trans);
        }

        public Transform transform => trans;

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (trans.parent == null || trans.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfField || destroyed) return;
            activeSelfField = value;
            RefreshTree();
        }

        // Brings every component of this tree in line with its active/enabled state (Awake/OnEnable/OnDisable).
        internal void RefreshTree()
        {
            foreach (var c in components.ToArray()) c.Refresh();
            foreach (var child in trans.children.ToArray()) child.gameObject.RefreshTree();
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            GameLoop.components.Add(c);
            if (c is MonoBehaviour mb) GameLoop.behaviours.Add(mb);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.Refresh();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var child in trans.children.ToArray())
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }

        public Component GetComponentInParent(Type type)
        {
            for (var t = trans; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(type) is Component c) return c;
            return null;
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();
        public Renderer renderer => GetComponent<Renderer>();
        public Light light => GetComponent<Light>();

        // ---- messages ----

        internal void SendMessage(string methodName, object value)
        {
            if (activeInHierarchy)
                foreach (var c in components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) mb.CallMessage(methodName, value);
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (name.StartsWith("/"))
            {
                string[] parts = name.Substring(1).Split(new[] { '/' }, 2);
                foreach (var go in Roots())
                    if (go.name == parts[0])
                    {
                        var t = parts.Length == 1 ? go.trans : go.trans.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            string[] path = name.Split(new[] { '/' }, 2);
            foreach (var go in GameLoop.gameObjects.ToArray())
            {
                if (!Alive(go) || go.name != path[0] || !go.activeInHierarchy) continue;
                var t = path.Length == 1 ? go.trans : go.trans.Find(path[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        internal static IEnumerable<GameObject> Roots() => GameLoop.gameObjects.Where(g => Alive(g) && g.trans.parent == null).ToArray();

        // ---- destruction ----

        internal void DestroyTree()
        {
            var all = new List<GameObject>();
            Collect(all);
            foreach (var go in all)
                foreach (var c in go.components.ToArray()) c.Deactivate();
            foreach (var go in all)
                foreach (var c in go.components.ToArray()) c.Finish();
            foreach (var go in all) go.destroyed = true;
            trans.AttachTo(null);
        }

        void Collect(List<GameObject> all)
        {
            all.Add(this);
            foreach (var child in trans.children) child.gameObject.Collect(all);
        }
    }
}
