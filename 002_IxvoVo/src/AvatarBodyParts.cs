using UnityEngine;

/// <summary>
/// Inspector-assigned references to an avatar's left and right hand meshes.
/// </summary>
public class AvatarBodyParts : MonoBehaviour
{
    public GameObject LeftHand; // left hand mesh
    public GameObject RightHand; // right hand mesh
}
