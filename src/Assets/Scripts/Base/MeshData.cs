using UnityEngine;
using System.Collections.Generic;

// Vertex lists a mesh is built from, then handed to a MeshFilter at once.
public class MeshData {
	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();
	public List<Vector3> normals = new List<Vector3>();
	public List<int> triangles = new List<int>();

	public MeshData() {
	}

	public MeshData(Mesh mesh) {
		vertices.AddRange(mesh.vertices);
		uvs.AddRange(mesh.uv);
		normals.AddRange(mesh.normals);
		triangles.AddRange(mesh.triangles);
	}

	public void Clear() {
		vertices.Clear();
		uvs.Clear();
		normals.Clear();
		triangles.Clear();
	}

	public void Deploy(MeshFilter filter) {
		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.normals = normals.ToArray();
		mesh.triangles = triangles.ToArray();
		filter.mesh = mesh;
	}
}

// A child GameObject drawing one mesh: its filter and renderer.
public class RenderTeam {
	public GameObject gameObject;
	public MeshFilter filter;
	public MeshRenderer renderer;

	public RenderTeam(GameObject go) {
		gameObject = go;
		filter = go.AddComponent<MeshFilter>();
		renderer = go.AddComponent<MeshRenderer>();
	}

	public string name {
		get { return gameObject.name; }
		set { gameObject.name = value; }
	}
}
