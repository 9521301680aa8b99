/*
 * Holds a room's name, numeric id and corner points, converting the flat float array into Unity
 * vectors once in the constructor.
 */
using Assets.IxvoVo.Scripts.Utilities;
using UnityEngine;

public class AudioRoom
{
    public string Name { get; private set; }

    public long Uid { get; private set; }

    public Vector3[] Corners { get; private set; }

    public AudioRoom(string name, long uid, float[] cornerFloats)
    {
        Name = name;
        Uid = uid;

        Corners = ConversionUtilities.ICEarrayToUnityVector3(cornerFloats);
    }
}
