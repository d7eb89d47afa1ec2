/*
 * Numbers each device prefab by its position in the array when the object wakes, and looks prefabs
 * up by that index or by name, returning null when nothing matches.
 */
using UnityEngine;

public class PartsManager : MonoBehaviour {

	public static PartsManager Instance { get; private set; }
	public Device[] partsPrefabs;

	private int typeIndex = 0;

	void Awake()
	{
		Instance = this;
		foreach(Device dev in partsPrefabs)
		{
			AllocateTypeIndex(dev);
		}
	}

	void AllocateTypeIndex(Device d)
	{
		d.typeIndex = typeIndex ++;
	}

	public Device Get(int index)
	{
		if(index < partsPrefabs.Length) return partsPrefabs[index];
		return null;
	}

	public Device FindPartsByName(string name)
	{
		foreach(Device d in partsPrefabs)
		{
			if(d.name == name) return d;			
		}
		return null;
	}
}
