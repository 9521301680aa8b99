using UnityEngine;

public class AvatarGeometryManager : MonoBehaviour
{
    public static AvatarGeometryManager Instance;

    public SimpleAvatarGeometryContainer[] SimpleAvatarGeometry;

    void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Returns the first entry whose choice string matches exactly and case-sensitively, or null
    /// when none matches.
    /// </summary>
    public SimpleAvatarGeometryContainer GetSimpleAvatarGeometryPrefab(string avatarChoice)
    {
        // Assumes every array element and its avatarChoiceString are non-null.
        foreach (var v in SimpleAvatarGeometry)
        {
            if (v.avatarChoiceString.Equals(avatarChoice))
            {
                return v;
            }
        }

        return null;
    }
}
