using System;
using UnityEngine;

// Whole-block positions and areas on the x-z plane of chunks, islands and the world map.
[Serializable]
public struct Vector2Int : IEquatable<Vector2Int> {
	public int x;
	public int z;

	public Vector2Int(int x, int z) {
		this.x = x;
		this.z = z;
	}

	public static Vector2Int operator +(Vector2Int a, Vector2Int b) { return new Vector2Int(a.x + b.x, a.z + b.z); }
	public static bool operator ==(Vector2Int a, Vector2Int b) { return a.x == b.x && a.z == b.z; }
	public static bool operator !=(Vector2Int a, Vector2Int b) { return !(a == b); }
	public bool Equals(Vector2Int o) { return this == o; }
	public override bool Equals(object o) { return o is Vector2Int && this == (Vector2Int)o; }
	public override int GetHashCode() { return HashCode.Combine(x, z); }
	public override string ToString() { return "(" + x + ", " + z + ")"; }
}

[Serializable]
public struct Vector3Int {
	public int x;
	public int y;
	public int z;

	public Vector3Int(int x, int y, int z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}
}

// Bounds in blocks, both ends included: a rect from xMin 2 to xMax 3 is 2 blocks wide.
[Serializable]
public struct IntRect {
	public int xMin;
	public int xMax;
	public int zMin;
	public int zMax;

	public IntRect(int xMin, int xMax, int zMin, int zMax) {
		this.xMin = xMin;
		this.xMax = xMax;
		this.zMin = zMin;
		this.zMax = zMax;
	}

	public int width { get { return xMax - xMin + 1; } }
	public int height { get { return zMax - zMin + 1; } }
	// middle of the covered blocks (x, z), blocks centred on their integer positions
	public Vector2 center { get { return new Vector2((xMin + xMax) * 0.5f, (zMin + zMax) * 0.5f); } }
}
