/*
 * Registers the Unity vector types, Color and ObjectId with CustomBecodeType, each with a factory.
 * Registration is skipped whenever any custom type already exists.
 */
using UnityEngine;

public class BEcodeCustomTypeHelper
{

    public static void AddTypes()
    {

        if (CustomBecodeType.typeNum == 0)
        {
            CustomBecodeType.AddCustomType(typeof(Vector2), () => { return new Vector2(); });
            CustomBecodeType.AddCustomType(typeof(Vector3), () => { return new Vector3(); });
            CustomBecodeType.AddCustomType(typeof(Vector2Int), () => { return new Vector2Int(); });
            CustomBecodeType.AddCustomType(typeof(Vector3Int), () => { return new Vector3Int(); });
            CustomBecodeType.AddCustomType(typeof(ObjectId), () => { return new ObjectId(); });
            CustomBecodeType.AddCustomType(typeof(Color), () => { return new Color(); });
        }
    }

}
