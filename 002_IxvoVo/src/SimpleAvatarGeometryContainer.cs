using UnityEngine;
using static IxvoVo.EntityManager;

/// <summary>
/// The script that lets other scripts (like the PlayerGeometryManager) grab a copy of the simple avatar parts.
/// </summary>
public class SimpleAvatarGeometryContainer : MonoBehaviour
{
    public string avatarChoiceString;
    public GameObject Head;
    public GameObject Body;//this will be the actual body
    public GameObject HandLeft;
    public GameObject HandRight;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Makes a copy of the relevant simple avatar body part and returns it.
    /// </summary>
    public GameObject GetCopyOfSimpleAvatarBodyPart(AvatarPart avatarPart)
    {
        // Stays null when avatarPart matches none of the four checks, so the caller gets null and
        // nothing is registered.
        GameObject avatarCopy = null;

        if (avatarPart == AvatarPart.Head)
        {
            avatarCopy = GameObject.Instantiate(Head);
        }

        if (avatarPart == AvatarPart.Body)
        {
            avatarCopy = GameObject.Instantiate(Body);
        }
        if (avatarPart == AvatarPart.LeftHand)
        {
            avatarCopy = GameObject.Instantiate(HandLeft);
        }
        if (avatarPart == AvatarPart.RightHand)
        {
            avatarCopy = GameObject.Instantiate(HandRight);
        }

        // Only a real copy goes to SceneAnalyzer, so every copy returned has already had its
        // vertices added.
        if (avatarCopy != null)
            SceneAnalyzer.Instance.addVertices(avatarCopy);
        return avatarCopy;
    }
}
