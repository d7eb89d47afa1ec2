/*
 * Holds a block type's materials, layer name and dead-body rigidbody; Initial copies the two
 * default materials into a runtime pack only on its first call.
 */
using UnityEngine;
public class BlockSetting : MonoBehaviour {
	public Rigidbody deadBody;
	public Material defaultTopMaterial;
	public Material defaultSideMidMaterial;
	public string layerName;

	[System.NonSerialized]bool boolInitial;
	[System.NonSerialized]public BlockMaterialPack defaultMaterialPack = new BlockMaterialPack();
	public void Initial()
	{
		if(boolInitial)
			return;
		boolInitial = true;
		defaultMaterialPack.topMaterial = defaultTopMaterial;
		defaultMaterialPack.sideMidMaterial = defaultSideMidMaterial;
	}
	public struct BlockMaterialPack
	{
		public Material topMaterial;
		public Material sideMidMaterial;
	}

}
