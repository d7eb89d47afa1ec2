/*
 * Lazily wraps this object's MeshFilter mesh in a MeshData on first access.
 */
using UnityEngine;
public class BlockMesh : MonoBehaviour {

	MeshData _meshData;
	public MeshData meshData
	{
		get
		{
			if(_meshData == null)
			{
				_meshData = new MeshData(GetComponent<MeshFilter>().mesh);
			}
			return _meshData;
		}
	}
	
}
