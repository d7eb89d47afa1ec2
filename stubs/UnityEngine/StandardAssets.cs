// Stand-in for Unity's standard-asset components the scene carries (CombineChildren, FastBloom,
// ColorCorrectionCurves): they only batch meshes or filter the picture, which nothing here draws, so the scripts
// only add, find, enable and disable them.
namespace UnityEngine
{
    public class CombineChildren : MonoBehaviour { }

    public class FastBloom : MonoBehaviour { }

    public class ColorCorrectionCurves : MonoBehaviour { }
}
