/*
 * Keeps a 16×16 grid of cubes for one vehicle. The grid is indexed 0..15, while each Cube stores
 * local coordinates -8..7, so every grid lookup adds 8 to a cube's x or z. AddInternal creates and
 * registers cubes, Remove and Clear drop them, and the add, remove and height callbacks report
 * grid indices to listeners. ChunkData packs the same grid into a flat byte array holding height,
 * device and rotation per cell; GetDatas fills it, and the static GetWeight reads it back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



public class Chunk : MonoBehaviour {

	public Transform trans;
	/// <summary>
	/// Holds the same cubes as the cubes grid, in insertion order; AddInternal and Remove update
	/// both.
	/// </summary>
	public LinkedList<Cube> cubeList = new LinkedList<Cube>();

	public event Action<int, int> onRemoveCube;
	public event Action<Vector3Int> onAddCube;
	/// <summary>
	/// Being a field rather than an event, it can be invoked by Cube's height setter, which passes
	/// grid indices and the new height.
	/// </summary>
	public Action<Vector3Int> onChangeHeight;

	public Cube[,] cubes {
		get;
		private set;
	}
	
	public LinkedList<Cube> GetList() {
		return cubeList;
	}
	
	public IntRect rect;
	
	public int maxHeight;
	
	public const int FixedMin = -8;
	public const int FixedMax = 7;
	public const int size = 16, chunkLength = 16;
	
	[Datasource]
	public int heightLimit;
	
	public bool boolStatic;
	
	public Vehicle vehicle;
	
	public BlockHull hull;

	void Awake() {
		
		trans = transform;

		// The grid is only allocated here, so GetAtIndex or AddInternal cannot be used before
		// Awake has run.
		cubes = new Cube[chunkLength,chunkLength];
	}

	public void Remove(Cube cube) {
		cubeList.Remove(cube);
		// Cube coordinates run from -8 to 7, so adding 8 gives the 0..15 grid index; for example,
		// x = -8 maps to column 0.
		cubes[cube.x + 8, cube.z + 8] = null;
		if(onRemoveCube != null)
			onRemoveCube(cube.x + 8, cube.z + 8);
	}

	public void Clear() {
		// Starts the bounds at extreme values so the first AddInternal comparisons overwrite them
		// with that cube's position; after that, rect and maxHeight only grow until the next
		// Clear.
		rect = new IntRect(int.MaxValue, int.MinValue, int.MaxValue, int.MinValue);
		maxHeight = 0;
		
		cubeList.Clear();
		cubes = new Cube[chunkLength, chunkLength];
	}

	public Cube GetAtIndex(int ix, int iz) {
		return cubes[ix, iz];
	}
	
	/// <summary>
	/// Takes local coordinates -8..7 and returns null outside that range instead of indexing out of
	/// bounds.
	/// </summary>
	public Cube GetLocalPos(int x, int z) {
		if(x < FixedMin || z < FixedMin || x > FixedMax || z > FixedMax) {
			return null;
		}
		return GetAtIndex(x + 8, z + 8);
	}
	
	/// <summary>
	/// v is a grid index with v.y as the height, and the cube is stored at local v.x - 8, v.z - 8;
	/// for example, (0, 3, 15) becomes a cube at x -8, z 7 with height 3. A second add to the same
	/// cell replaces the grid entry, but the earlier cube stays in cubeList.
	/// </summary>
	public Cube AddInternal(Vector3Int v) {
		Cube c = new Cube(v.x + FixedMin, v.y, v.z + FixedMin);
		c.vehicle = vehicle;
		c.trans = trans;
		c.chunk = this;
		cubes[v.x, v.z] = c;
		
		cubeList.AddLast(c);
		
		if(rect.xMin > c.x)
			rect.xMin = c.x;
		if(rect.xMax < c.x)
			rect.xMax = c.x;
		if(rect.zMin > c.z)
			rect.zMin = c.z;
		if(rect.zMax < c.z)
			rect.zMax = c.z;
		
		if(maxHeight < c.height)
			maxHeight = c.height;
		
		if(onAddCube != null)
			onAddCube(v);

		return c;
	}
	
	public ChunkData.Data GetData(int ix, int iz) {
		Cube c = cubes[ix, iz];
		if(c != null)
			return c.GetData();
		// An empty cell encodes as height 0 with Device.noneDevice and rotation 0.
		return new ChunkData.Data(0, Device.noneDevice, 0);
	}
	
	public ChunkData GetDatas() {
		ChunkData cd = new ChunkData();
		for(int i = 0; i < chunkLength; ++ i)
			for(int j = 0; j < chunkLength; ++ j) {
				cd.Set(i, j, GetData(i, j));
		}
		return cd;
	}

	/// <summary>
	/// Sums max(0, height - startHeight) × cubeWeight over every cube, plus each top device's
	/// weight; for example, height 3, startHeight 1, cubeWeight 10 and a device of weight 50 give
	/// 70.
	/// </summary>
	public int GetWeight(int cubeWeight, int startHeight = 0) {
		int w = 0;
		for(LinkedListNode<Cube> node = cubeList.First; node != null; node = node.Next) {
			Cube c = node.Value;
			w += Mathf.Max(0, c.height - startHeight) * cubeWeight;
			if(c.topDevice)
				w += c.topDevice.weight;
		}
		return w;
	}

	/// <summary>
	/// Gives the same kind of total from serialized bytes, with no startHeight and with
	/// Device.DefaultWeight for each cell whose device byte isn't noneDevice; data must hold at
	/// least ByteSize bytes.
	/// </summary>
	public static int GetWeight(byte[] data, int cubeWeight) {
		int w = 0;
		ChunkData cd = new ChunkData();
		cd.bytes = data;
		for(int i = 0; i < chunkLength; ++ i)
			for(int j = 0; j < chunkLength; ++ j) {
				ChunkData.Data d = cd.Get(i, j);
				w += d.height * cubeWeight;
				if(d.device != Device.noneDevice)
					w += Device.DefaultWeight;
			}
		return w;
	}
}

public class ChunkData {
	public byte[] bytes = new byte[ByteSize];

	public const int DataSize = 3;
	/// <summary>
	/// 16 × 16 cells × 3 bytes gives 768 bytes.
	/// </summary>
	public const int ByteSize = Chunk.chunkLength*Chunk.chunkLength*DataSize;

	public ChunkData() {
	}

	public void Set(int ix, int iz, ChunkData.Data d) {
		// Cells are laid out in rows by z, so cell (ix, iz) starts at (ix + iz × 16) × 3; for
		// example, (2, 1) occupies bytes 54..56 as height, device and rotation.
		bytes[(ix + iz * Chunk.chunkLength) * DataSize] = d.height;
		bytes[(ix + iz * Chunk.chunkLength) * DataSize + 1] = d.device;
		bytes[(ix + iz * Chunk.chunkLength) * DataSize + 2] = d.rotation;
	}

	/// <summary>
	/// Copies the first DataSize bytes of bs into the cell, in the same height, device, rotation
	/// order.
	/// </summary>
	public void Set(byte ix, byte iz, byte[] bs) {
		for(int i = 0; i < DataSize; ++ i)
			bytes[(ix + iz * Chunk.chunkLength) * DataSize + i] = bs[i];
	}

	public Data Get(int ix, int iz) {
		return new Data(bytes, (ix + iz * Chunk.chunkLength) * DataSize);
	}

	public struct Data{
		public byte height;
		public byte device;
		public byte rotation;

		public Data(byte height, byte device, byte rotation) {
			this.height = height;
			this.device = device;
			this.rotation = rotation;
		}

		public Data(byte[] bytes, int offset) {
			height = bytes[offset];
			device = bytes[offset + 1];
			rotation = bytes[offset + 2];
		}

		public override bool Equals(object other) {
			return base.Equals (other);
		}
		
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		
		public byte[] GetBytes() {
			return new byte[DataSize]{height, device, rotation};
		}
		
		/// <summary>
		/// Compares the three bytes field by field.
		/// </summary>
		public static bool operator ==(Data l, Data r) {
			return l.height == r.height && l.device == r.device && l.rotation == r.rotation;
		}
		
		public static bool operator !=(Data l, Data r) {
			return !(l == r);
		}
	}
}
