/*
 * Declares an island subtype that adds nothing to IslandBase and has an empty constructor.
 */
using UnityEngine;

public class Island_c : IslandBase
{
	public Island_c()
    {
        
    }
}
