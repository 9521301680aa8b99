/// <summary>
/// Bone naming conventions with implicit ordinals Motive = 0, FBX = 1 and BVH = 2.
/// </summary>
public enum OptitrackBoneNameConvention
{
    Motive,
    FBX,
    BVH
}
