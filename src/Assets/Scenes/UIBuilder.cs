using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Builds Daikon Forge screens in code, as the editor kept them in the scene: a script on a control whose
// inspector fields are filled by child controls named after the fields (arrays: name0, name1...; a [Serializable]
// group or a UI script field: a child panel holding its own controls). Fields named *Prefab are left to the builder.
public static class UIBuilder
{
	public static GameObject Go(string name, Transform parent = null, bool active = true)
	{
		var go = new GameObject(name);
		go.SetActive(active);
		if (parent) go.transform.parent = parent;
		return go;
	}

	// opts: a field name leaves that field alone; "field=N" gives an array N controls (2 by default: the two teams)
	public static T Panel<T>(Transform parent, string name = null, params string[] opts) where T : Component
	{
		return Panel<T, dfPanel>(parent, name, opts);
	}

	public static T Panel<T, C>(Transform parent, string name = null, params string[] opts) where T : Component where C : dfControl
	{
		var c = Control<C>(parent, name ?? typeof(T).Name);
		var t = c.gameObject.AddComponent<T>();
		Fill(t, c.transform, opts);
		return t;
	}

	public static C Control<C>(Transform parent, string name) where C : dfControl
	{
		return (C)Control(typeof(C), parent, name);
	}

	static dfControl Control(Type type, Transform parent, string name)
	{
		if (type == typeof(dfControl))
			type = name.EndsWith("Button") || name.EndsWith("Btn") ? typeof(dfButton) : name.StartsWith("scroll") ? typeof(dfScrollPanel) : typeof(dfPanel);
		var c = (dfControl)Go(name, parent).AddComponent(type);
		c.Size = new Vector2(100, 30);
		var scroll = c as dfScrollPanel;
		if (scroll) scroll.AutoLayout = true;
		var sprite = c as dfSprite;
		if (sprite) sprite.SpriteName = name; // missing art: the sprite is named after its field
		return c;
	}

	// a button the scene binds to a screen's Open, as a Daikon Forge event binding does
	public static dfButton Button(Transform parent, string name, Action click)
	{
		var b = Control<dfButton>(parent, name);
		b.Click += delegate { click(); };
		return b;
	}

	// controls that start unseen (set before the scene wakes)
	public static void Hide(params Component[] cs)
	{
		foreach (var c in cs) c.GetComponent<dfControl>().IsVisible = false;
	}

	// a prefab under root: a control T with children K named as its script Finds them ("avatar" is a texture)
	public static T Item<T, K>(Transform root, string name, params string[] kids) where T : dfControl where K : dfControl
	{
		var c = Control<T>(root, name);
		foreach (var k in kids)
			if (k == "avatar") Control<dfTextureSprite>(c.transform, k); else Control<K>(c.transform, k);
		return c;
	}

	static void Fill(object obj, Transform parent, string[] opts)
	{
		foreach (var f in Fields(obj.GetType()))
		{
			if (f.Name.Contains("Prefab") || opts.Contains(f.Name)) continue;
			string len = opts.FirstOrDefault(o => o.StartsWith(f.Name + "="));
			var v = Make(f.FieldType, f.Name, parent, len == null ? 2 : int.Parse(len.Substring(f.Name.Length + 1)));
			if (v != null) f.SetValue(obj, v);
		}
	}

	static object Make(Type t, string name, Transform parent, int n)
	{
		if (typeof(dfControl).IsAssignableFrom(t)) return Control(t, parent, name);
		if (t == typeof(Transform)) return Control(typeof(dfScrollPanel), parent, name).transform;
		if (t.IsArray && IsUI(t, true))
		{
			var a = Array.CreateInstance(t.GetElementType(), n);
			for (int i = 0; i < n; i++) a.SetValue(Make(t.GetElementType(), name + i, parent, n), i);
			return a;
		}
		bool script = typeof(MonoBehaviour).IsAssignableFrom(t);
		if (!(script || t.IsClass && t.IsSerializable) || t.Assembly != typeof(Panel).Assembly || !Fields(t).Any(f => IsUI(f.FieldType, false)))
			return null;
		var group = Control(typeof(dfPanel), parent, name);
		object v = script ? group.gameObject.AddComponent(t) : Activator.CreateInstance(t, true);
		Fill(v, group.transform, new string[0]);
		return v;
	}

	static bool IsUI(Type t, bool transform)
	{
		if (t.IsArray) t = t.GetElementType();
		return typeof(dfControl).IsAssignableFrom(t) || transform && t == typeof(Transform);
	}

	// the fields the inspector shows: public or [SerializeField], not [NonSerialized]
	static IEnumerable<FieldInfo> Fields(Type type)
	{
		for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized) yield return f;
	}
}
