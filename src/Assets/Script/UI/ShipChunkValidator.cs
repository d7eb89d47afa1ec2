/*
 * Finds ship cubes cut off from the core. Check flood-fills occupied cells from the core's cell,
 * diagonals included, and every cube whose cell stays unflagged is returned. The +8 offset turns
 * local positions into array indices, and a ship without a core yields an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipChunkValidator : MonoBehaviour {
	public static List<Cube> GetSeperateCubes(Ship ship)
	{
		var seperatedCubes=new List<Cube>();
		if(!ship.core)
			return seperatedCubes;
		var flags=new bool[Chunk.chunkLength,Chunk.chunkLength];
		Check(ship.core.posX+8,ship.core.posZ+8,ref flags,ship.chunk);
		foreach(var i in ship.chunk.cubeList)
		{
			if(!flags[i.x+8,i.z+8])
			{
				seperatedCubes.Add(i);
			}
		}
		return seperatedCubes;
	}
	static void Check(int x,int z,ref bool[,] flags,Chunk chunk)
	{
		if(x<0||x>=Chunk.chunkLength||z<0||z>=Chunk.chunkLength)
			return;
		if(flags[x,z]||chunk.GetAtIndex(x,z)==null)
			return;
		flags[x,z]=true;
		Check(x-1,z-1,ref flags,chunk);
		Check(x-1,z,ref flags,chunk);
		Check(x-1,z+1,ref flags,chunk);
		Check(x,z+1,ref flags,chunk);
		Check(x+1,z+1,ref flags,chunk);
		Check(x+1,z,ref flags,chunk);
		Check(x+1,z-1,ref flags,chunk);
		Check(x,z-1,ref flags,chunk);
	}
}
