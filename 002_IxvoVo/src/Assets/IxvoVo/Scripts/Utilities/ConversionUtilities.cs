using System;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.IxvoVo.Scripts.Utilities
{
public class ConversionUtilities{
    /// <summary>
    /// 0.0254 m per inch, so METERS_TO_INCHES is about 39.37.
    /// </summary>
    public static readonly float INCHES_TO_METERS = 0.0254f;
    public static readonly float METERS_TO_INCHES = 1f / INCHES_TO_METERS;


    /// <summary>
    /// Converts an float array to a vector3 array, scaling each component by negateScale.
    /// </summary>
    /// <param name="values">float array you wish to convert.</param>
    /// <returns>Vector3 array created from the float array.</returns>
    public static Vector3[] arrayToVector3(float[] values, Vector3 negateScale)
    {

		// Integer division drops a trailing partial triple. For example, 7 floats give 2 vectors
		// and the 7th float is ignored.
		Vector3[] v = new Vector3[values.Length / 3];
		
		for(int i = 0; i < v.Length; i++)
		{
			v[i] = new Vector3(values[i*3] * negateScale.x 
			                                       , values[i*3+1] * negateScale.y, 
			                                   values[i*3+2] * negateScale.z );
		}
			return v;

    }

    /// <summary>
    /// Swaps the second and third components, so (1, 2, 3) becomes (1, 3, 2). No scaling or
    /// negation is applied.
    /// </summary>
    public static Vector3[] ICEarrayToUnityVector3(float[] values)
    {
        Vector3[] v = new Vector3[values.Length / 3];

        for (int i = 0; i < v.Length; i++)
        {
            v[i] = new Vector3(values[i * 3], values[i*3+2], values[i * 3 + 1]);
        }
        return v;

    }

		
	/// <summary>
	/// Converts an float array to an array of Vector2.
	/// </summary>
	/// <param name="values">float array you wish to convert.</param>
	/// <returns>Vector2 array created from the float array.</returns>
	public static Vector2[] arrayToVector2(float[] values)
	{
		// An odd-length input drops its last float.
		Vector2[] v = new Vector2[values.Length/2];
		
		for(int i = 0; i < v.Length; i++)
		{
			v[i] = new Vector2(values[i*2],values[i*2+1]);
		}
		
		return v;
	}

    /// <summary>
    /// Converts a float array into an array of colors.
    /// </summary>
    /// <param name="values">float array you wish to convert.</param>
    /// <returns>Color array created from the float array.</returns>
    public static Color[] arrayToColorRGBA(float[] values)
    {
        // Four floats make one colour, in r, g, b, a order. An input of 8 floats gives 2 colours.
        Color[] v = new Color[values.Length / 4];

        for (int i = 0; i < values.Length - 1; i += 4)
        {
            v[i / 4] = new Color(values[i], values[i + 1], values[i + 2], values[i + 3]);
        }

        return v;
    }

	/// <summary>
	/// Returns true if the colors stored in array are within EPSILON of color within a Color.
	/// </summary>
	/// <param name="colorArray">Contains color components of the first color</param>
	/// <param name="color">The second color</param>
	/// <param name="EPSILON">How close the channels value need to be to be considered equal</param>
	/// <returns>True if the colors equal each other within a tolerance EPSILON.</returns>
	public static bool IsEqual(float[] colorArray, Color color, float EPSILON = 0.01f)
	{
	    // Alpha is ignored, and the comparison is strict, so a difference of exactly EPSILON
	    // counts as unequal. colorArray needs at least three entries.
	    if(Mathf.Abs(colorArray[0] - color.r) < EPSILON && 
           Mathf.Abs(colorArray[1] - color.g) < EPSILON && 
            Mathf.Abs(colorArray[2] - color.b) < EPSILON ){
			    return true;
		}

		return false;
	}

    public static string ConvertFilenameToTitle(string filename)
    {
        
        String result = filename;
        // Only a trailing ".ice" is removed, compared case-insensitively with the current culture.
        // For example, "Scene.ICE" becomes "Scene", while "Scene.txt" is returned unchanged.
        if (result.EndsWith(".ice",StringComparison.CurrentCultureIgnoreCase))
        {
            result = result.Substring(0, result.LastIndexOf('.'));
        }

        return result;
    }

	/// <summary>
	/// Divides each vector by the source scale when sourceNegative is true, then multiplies it by
	/// the destination scale when destNegative is true. With a scale of (1, 1, −1) at both ends, a
	/// vector's z sign flips twice and ends where it started. A zero scale component makes the
	/// division produce infinity or NaN.
	/// </summary>
	internal static Vector3[] negateVectors(Vector3[] vertices, bool sourceNegative, Vector3 sourceNegativeScale, bool destNegative, Vector3 destNegativeScale)
	{
		Vector3[] result = new Vector3[vertices.Length];

        //negate from LH to RH & back!
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 toInsert;
            if (sourceNegative)
            {
                toInsert = new Vector3(vertices[i].x / sourceNegativeScale.x, vertices[i].y / sourceNegativeScale.y, vertices[i].z / sourceNegativeScale.z);
            }
            else
            {
                toInsert = new Vector3(vertices[i].x, vertices[i].y, vertices[i].z);
            }
            if (destNegative)
            {
                 toInsert.Set(toInsert.x * destNegativeScale.x, toInsert.y * destNegativeScale.y, toInsert.z * destNegativeScale.z);
            }
            result[i] = toInsert;
        }

		return result;
	}

	internal static int[] negateIndices(int[] indices)
	{
        // create a copy, no shared references!
        int[] result = new int[indices.Length];

        // Reverses each triangle's winding: (0, 1, 2) becomes (2, 1, 0). The length must be a
        // multiple of 3, or the last group reads past the end of the array.
        for (int i = 0; i < indices.Length; i += 3)
        {
            result[i] = indices[i + 2];
            result[i + 1] = indices[i + 1];
            result[i + 2] = indices[i];
        }

        return result;
    }
}

    public static class CameraTypeExtensions
     {
        /// <summary>
        /// Returns 1.5 for the virtual camera and 0 for Rift and composite cameras. Any other value
        /// also falls through to 0.
        /// </summary>
        public static float getDefaultCameraHeight(this IceCameraType camType)
        {
            float camHeight = 0.0f;

            switch (camType)
            {
                case IceCameraType.VirtualCamera:
                    camHeight = 1.5f;
                    break;
                case IceCameraType.RiftCamera:
                    camHeight = 0.0f;
                    break;
                case IceCameraType.CompositeCamera:
                    camHeight = 0.0f;
                    break;
            }
            return camHeight;
        }
    }
}
