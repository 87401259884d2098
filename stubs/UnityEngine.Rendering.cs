// Stand-in for Unity's UnityEngine.Rendering: the shadow modes of a renderer.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode
{
    Off,
    On,
    TwoSided,
    ShadowsOnly
}
