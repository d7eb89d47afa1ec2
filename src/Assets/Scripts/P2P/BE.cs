using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

// The game's tree of named, typed values: every network message, save file and ship/map file.
// Each node has a name, an optional value and any number of children (names may repeat).
// Reads and writes work on the focused node: A(...) appends children to it, Read reads its value,
// GetSon/FindNode/A(name) move the focus down, ToParent moves it up (no-op at the root).
// Binary form of a node: type tag, name, value, child count, children.
public class BE {
    public class Node {
        public string name;
        public object value;
        public Node parent;
        public List<Node> sons = new List<Node>();

        public Node(string name, object value) {
            this.name = name;
            this.value = value;
        }

        public Node Clone() {
            var n = new Node(name, value);
            foreach (var s in sons)
                n.Add(s.Clone());
            return n;
        }

        public Node Add(Node son) {
            son.parent = this;
            sons.Add(son);
            return son;
        }
    }

    static BE() { BEcodeCustomTypeHelper.AddTypes(); }

    Node root;
    public Node focus { get; private set; }
    public string NodeName { get { return focus.name; } }

    public BE(string name) {
        root = focus = new Node(name, null);
    }

    public BE(byte[] bytes) {
        using (var r = new BinaryReader(new MemoryStream(bytes)))
            root = focus = ReadNode(r);
    }

    public static BE New(string name) {
        return new BE(name);
    }

    public static BE New<T>(string name, T value) {
        var be = new BE(name);
        be.root.value = Store(value);
        return be;
    }

    public static BE Load(string file) {
        return new BE(File.ReadAllBytes(file));
    }

    // a child holding value, added to the focused node
    public BE A<T>(string name, T value) {
        focus.Add(new Node(name, Store(value)));
        return this;
    }

    // opens a child without value: the focus moves to it until ToParent()
    public BE A(string name) {
        focus = focus.Add(new Node(name, null));
        return this;
    }

    // a copy of another tree (its root, with its name) as child
    public BE A(BE tree) {
        focus.Add(tree.root.Clone());
        return this;
    }

    public BE AddForiegnNode(Node node) {
        focus.Add(node.Clone());
        return this;
    }

    public void Read<T>(out T v) {
        v = Convert<T>(focus);
    }

    // reads the first child named name into v; v stays untouched when there is none
    public bool ReadSon<T>(string name, ref T v, bool warnIfMissing = false) {
        var son = Son(name, warnIfMissing);
        if (son == null)
            return false;
        v = Convert<T>(son);
        return true;
    }

    public BE GetSon(int i) {
        focus = focus.sons[i];
        return this;
    }

    public int GetSonNum() {
        return focus.sons.Count;
    }

    public BE ToParent() {
        if (focus.parent != null)
            focus = focus.parent;
        return this;
    }

    // focuses the first child named name and returns it; null (focus unchanged) when there is none
    public Node FindNode(string name, bool warnIfMissing = false) {
        var son = Son(name, warnIfMissing);
        if (son != null)
            focus = son;
        return son;
    }

    public byte[] SaveBytes() {
        var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms))
            WriteNode(w, root);
        return ms.ToArray();
    }

    public void Save(string file) {
        File.WriteAllBytes(file, SaveBytes());
    }

    Node Son(string name, bool warnIfMissing) {
        foreach (var s in focus.sons)
            if (s.name == name)
                return s;
        if (warnIfMissing)
            Debug.LogWarning("BE: no node '" + name + "' under '" + focus.name + "'");
        return null;
    }

    static object Store<T>(T value) {
        object v = value;
        if (v is Enum)
            v = System.Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
        if (v != null)
            Tag(v.GetType());
        return v;
    }

    // numbers are read leniently: a value stored as one numeric type is converted to the one asked for
    static T Convert<T>(Node n) {
        object v = n.value;
        if (v == null)
            return default(T);
        if (v is T)
            return (T)v;
        Type t = typeof(T);
        if (t.IsEnum)
            return (T)Enum.ToObject(t, v);
        if (v is IConvertible && !(v is string) && t.IsPrimitive)
            return (T)System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        throw new InvalidCastException("BE: node '" + n.name + "' holds " + v.GetType().Name + ", not " + t.Name);
    }

    // tags 1.. are the plain types below, CustomBecodeType.firstTag.. the registered custom types
    static readonly Type[] plainTypes = {
        null, typeof(byte), typeof(bool), typeof(int), typeof(long), typeof(ulong), typeof(float), typeof(string),
        typeof(byte[]), typeof(sbyte), typeof(short), typeof(ushort), typeof(uint), typeof(double)
    };

    static byte Tag(Type t) {
        int i = Array.IndexOf(plainTypes, t);
        if (i > 0)
            return (byte)i;
        i = CustomBecodeType.IndexOf(t);
        if (i >= 0)
            return (byte)(CustomBecodeType.firstTag + i);
        throw new ArgumentException("BE: can't hold a " + t.Name);
    }

    static void WriteNode(BinaryWriter w, Node n) {
        byte tag = n.value == null ? (byte)0 : Tag(n.value.GetType());
        w.Write(tag);
        w.Write(n.name ?? "");
        if (tag >= CustomBecodeType.firstTag)
            CustomBecodeType.Write(w, tag - CustomBecodeType.firstTag, n.value);
        else if (tag > 0)
            WritePlain(w, n.value);
        w.Write7BitEncodedInt(n.sons.Count);
        foreach (var s in n.sons)
            WriteNode(w, s);
    }

    static Node ReadNode(BinaryReader r) {
        byte tag = r.ReadByte();
        var n = new Node(r.ReadString(), null);
        if (tag >= CustomBecodeType.firstTag)
            n.value = CustomBecodeType.Read(r, tag - CustomBecodeType.firstTag);
        else if (tag > 0)
            n.value = ReadPlain(r, plainTypes[tag]);
        for (int i = r.Read7BitEncodedInt(); i > 0; i--)
            n.Add(ReadNode(r));
        return n;
    }

    internal static void WritePlain(BinaryWriter w, object v) {
        switch (v) {
            case byte x: w.Write(x); break;
            case bool x: w.Write(x); break;
            case int x: w.Write(x); break;
            case long x: w.Write(x); break;
            case ulong x: w.Write(x); break;
            case float x: w.Write(x); break;
            case string x: w.Write(x); break;
            case byte[] x: w.Write7BitEncodedInt(x.Length); w.Write(x); break;
            case sbyte x: w.Write(x); break;
            case short x: w.Write(x); break;
            case ushort x: w.Write(x); break;
            case uint x: w.Write(x); break;
            case double x: w.Write(x); break;
            default: throw new ArgumentException("BE: can't write a " + v.GetType().Name);
        }
    }

    internal static object ReadPlain(BinaryReader r, Type t) {
        if (t == typeof(byte)) return r.ReadByte();
        if (t == typeof(bool)) return r.ReadBoolean();
        if (t == typeof(int)) return r.ReadInt32();
        if (t == typeof(long)) return r.ReadInt64();
        if (t == typeof(ulong)) return r.ReadUInt64();
        if (t == typeof(float)) return r.ReadSingle();
        if (t == typeof(string)) return r.ReadString();
        if (t == typeof(byte[])) return r.ReadBytes(r.Read7BitEncodedInt());
        if (t == typeof(sbyte)) return r.ReadSByte();
        if (t == typeof(short)) return r.ReadInt16();
        if (t == typeof(ushort)) return r.ReadUInt16();
        if (t == typeof(uint)) return r.ReadUInt32();
        if (t == typeof(double)) return r.ReadDouble();
        throw new ArgumentException("BE: can't read a " + t.Name);
    }
}

// Struct types a BE can hold besides the plain ones: each is written as its instance fields
// (plain types) in declaration order and read back into an instance made by its factory.
public static class CustomBecodeType {
    internal const int firstTag = 32;
    static readonly List<Type> types = new List<Type>();
    static readonly List<Func<object>> factories = new List<Func<object>>();
    static readonly List<FieldInfo[]> fields = new List<FieldInfo[]>();

    public static int typeNum { get { return types.Count; } }

    public static void AddCustomType(Type type, Func<object> factory) {
        var fs = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        Array.Sort(fs, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
        types.Add(type);
        factories.Add(factory);
        fields.Add(fs);
    }

    internal static int IndexOf(Type t) {
        return types.IndexOf(t);
    }

    internal static void Write(BinaryWriter w, int index, object value) {
        foreach (var f in fields[index])
            BE.WritePlain(w, f.GetValue(value));
    }

    internal static object Read(BinaryReader r, int index) {
        object o = factories[index]();
        foreach (var f in fields[index])
            f.SetValue(o, BE.ReadPlain(r, f.FieldType));
        return o;
    }
}
