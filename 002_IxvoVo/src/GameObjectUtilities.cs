using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectUtilities
{

	/// <summary>
	/// Caches the result of hasNonZeroVolume per meshId; true means the mesh was found flat.
	/// Entries are never removed, so a mesh id reused for different geometry keeps its first
	/// answer.
	/// </summary>
	internal static Dictionary<long, bool> zeroVolumeMeshes = new Dictionary<long, bool>();
	public static readonly float EPSILON = 0.001f;

	/**
	 * Sets the material of a game object.
	 * 
	 * @param	go	The game object
	 * @param	material	The material to set
	 */
	public static void setMaterial(GameObject go, Material material, Texture texture)
	{
		// If neither this object nor any child has a MeshRenderer, mr stays null and the
		// assignment below throws.
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		if (mr == null)
		{
			// may be added in a parent
			mr = go.GetComponentInChildren<MeshRenderer>();
		}
		// A copy is made so that changing the colour or texture touches only this renderer and not
		// every object sharing the source material.
		Material m = new Material(material);

		if (texture != null)
		{
			m.mainTexture = texture;
		}
		mr.material = m;
	}

	/**
	 * Sets the material and color of a game object.
	 * 
	 * @param	go	The game object
	 * @param	material	The material to set
	 */
	public static void setMaterialAndColor(GameObject go, Material material, float[] color, float alpha, Texture texture = null)
	{
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		if (mr == null)
		{
			// may be added in a parent
			mr = go.GetComponentInChildren<MeshRenderer>();
		}
		Material m = new Material(material);
		// color of material
		Color c = new Color(color[0], color[1], color[2], alpha);
		m.SetColor("_Color", c);

		if (texture != null)
		{
			m.mainTexture = texture;
		}
		mr.material = m;
	}

	public static void setMaterialColor(GameObject go, float[] color)
	{
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		if (mr == null)
		{
			// may be added in a parent
			mr = go.GetComponentInChildren<MeshRenderer>();
		}
		// Reading mr.material already gives this renderer its own instance; the extra copy leaves
		// that instance unused.
		Material m = new Material(mr.material);
		// color of material
		Color c = new Color(color[0], color[1], color[2]);
		m.SetColor("_Color", c);
		mr.material = m;
	}


	/**
	 * Builds a texture from the details of a texture asset.
	 * 
	 * @param	numMipMaps	The number of mip maps in the data
	 * @param	width	The width of the texture
	 * @param	height	The height of the texture
	 * @param	data	The texture data
	 * @return	The built texture
	 */
	public static Texture2D buildTexture(int numMipMaps, int width, int height, byte[] data, bool convertColorToAlpha=false)
	{
		Texture2D newTexture = null;
		if (IxvoVo.Settings.loadTexturesCompressed)
		{
			// Compressed data is decoded by LoadImage, which replaces the given width and height
			// with the image's own.
			newTexture = new Texture2D(width, height);
			newTexture.LoadImage(data);
		}
		else
		{
			// Raw data must be RGBA32 with mipmaps, 4 bytes per pixel, matching the byte count
			// worked out below.
			newTexture = new Texture2D(width, height, TextureFormat.RGBA32, true, false);
			byte[] texData = data;
			// all mip maps should be stored in the file
			// the client older versions may have stored just the base texture and indicated 1 mip map
			//  this is no longer supported
			// if clients send a file without any mip maps, we will assume this is a newer version of client software
			//  and we will fix the mip maps here
			// the texture will then be generated on reload
			if (numMipMaps <= 1)
			{
				int dataNeeded = 0;
				int w = width;
				int h = height;
				while (w > 1 || h > 1)
				{
					w /= 2;
					h /= 2;
					if (w <= 0)
					{
						w = 1;
					}
					if (h <= 1)
					{
						h = 1;
					}
					dataNeeded += (w * h * 4);
				}
				texData = new byte[data.Length + dataNeeded];
				// copy base texture and the rest will be filled in on reload
				Array.Copy(data, texData, data.Length);
			}

			newTexture.LoadRawTextureData(texData);
			newTexture.Apply();
		}

		if (convertColorToAlpha)
		{
			Texture2D transparencyMap = new Texture2D(width, height, TextureFormat.RGBA32, true, false);
			Color[] pixels = newTexture.GetPixels(0, 0, width, height);
			for (int i = 0; i < pixels.Length; i++)
			{
				// Each pixel becomes grey with alpha equal to its brightness, so black turns fully
				// transparent and white fully opaque.
				float i_color_sum = (pixels[i].r + pixels[i].g + pixels[i].b) / 3.0f;
				pixels[i].r = i_color_sum;
				pixels[i].g = i_color_sum;
				pixels[i].b = i_color_sum;
				pixels[i].a = i_color_sum;
			}
			transparencyMap.SetPixels(0, 0, width, height, pixels);
			transparencyMap.Apply();
			newTexture = transparencyMap;
		}

		return newTexture;
	}

	/**
	 * Calculate the position of a game object as if the supplied ancestor (in the hierarchy)
	 * were not its parent.
	 * 
	 * @param gameObject The game object
	 * @param ancestor The ancestor in the hierarchy 
	 */
	public static Vector3 getPositionOfGameObjectIgnoringAncestorsParent(GameObject gameObject, GameObject ancestor)
	{
		// assume it may always need updated when at least one HingeJoint is on the part
		// calculate position with trailing two hinge joints ignoring the effects of:
		//  - potentially a stationary hinge joint above the ancestor in the hierarchy
		//  - potentially a trailing hinge joint above the ancestor in the hierarchy
		Transform ancestorOriginalParent = ancestor.transform.parent;
		// removing from hierarchy and changing local position of hinge says it causes the
		//  adjustments caused by it after it in the hierarchy to not exist (anymore)
		ancestor.transform.SetParent(null, false);
		Vector3 position = gameObject.transform.position;
		// put back in hierarchy since it doesn't actually change the game object's position in world space
		ancestor.transform.SetParent(ancestorOriginalParent, false);
		return position;
	}

	/**
	 * Calculate the bounding box of a GameObject.
	 * 
	 * @param gameObject The game object
	 * @param min the min vector to fill in
	 * @param max the max vector to fill in
	 * @param worldSpace whether or not to use an object's world space coordinates
	 */
	public static void calculateBoundingBoxMinMax(GameObject gameObject, ref Vector3 min, ref Vector3 max, bool worldSpace = false)
	{
		// Starting at +/- infinity lets the first vertex set both bounds; if no mesh or vertex is
		// found, min stays +infinity and max -infinity.
		min.x = Mathf.Infinity;
		min.y = Mathf.Infinity;
		min.z = Mathf.Infinity;
		max.x = Mathf.NegativeInfinity;
		max.y = Mathf.NegativeInfinity;
		max.z = Mathf.NegativeInfinity;

		MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
		if (meshFilters != null)
		{
			for (int k = 0; k < meshFilters.Length; k++)
			{
				for (int j = 0; j < meshFilters[k].sharedMesh.vertexCount; j++)
				{
					// Reading vertices inside the loop copies the whole vertex array on each step;
					// hoisting it changes only cost, not the result.
					Vector3 vertex = meshFilters[k].sharedMesh.vertices[j];
					if (worldSpace)
					{
						vertex = meshFilters[k].gameObject.transform.TransformPoint(vertex);
					}
					// min
					IxvoVo.MathUtilities.Min(ref min, vertex);
					// max
					IxvoVo.MathUtilities.Max(ref max, vertex);
				}
			}
		}
	}

	/**
     * Do the min and max vectors of this mesh's bounding volume differ on at least
     * two axes?
     * 
     * MeshRenderer.bounds and others do not work for GameObjects that are not enabled/or do not meet some criteria
     * This is a simpler version that will work on anything.
     */
	internal static bool hasNonZeroVolume(MeshFilter mf, IxvoVo.MeshComponent mc)
	{
		bool hasUniqueXValue = false;
		bool hasUniqueYValue = false;
		bool hasUniqueZValue = false;
		int numAxesWithUniqueValues = 0;

		// The cached answer is keyed by mc.meshId alone, so mf is not read when the id is already
		// known.
		if (zeroVolumeMeshes.ContainsKey(mc.meshId))
		{
			return !zeroVolumeMeshes[mc.meshId];
		}

		Vector3 firstVertex = Vector3.zero;

		Mesh m = mf.sharedMesh;
		Vector3[] vertices = m.vertices;
		for (int j = 0; j < m.vertexCount; j++)
		{
			if (j == 0)
			{
				firstVertex = vertices[j];
			}
			else
			{
				Vector3 thisVertex = vertices[j];
				if (!hasUniqueXValue)
				{
					if (thisVertex.x != firstVertex.x)
					{
						hasUniqueXValue = true;
						numAxesWithUniqueValues++;
					}
				}
				if (!hasUniqueYValue)
				{
					if (thisVertex.y != firstVertex.y)
					{
						hasUniqueYValue = true;
						numAxesWithUniqueValues++;
					}
				}
				if (!hasUniqueZValue)
				{
					if (thisVertex.z != firstVertex.z)
					{
						hasUniqueZValue = true;
						numAxesWithUniqueValues++;
					}
				}
			}

			// stop at two
			if (numAxesWithUniqueValues >= 2)
			{
				zeroVolumeMeshes[mc.meshId] = false;
				return true;
			}

		}
		// Meshes with zero or one vertex, or varying on fewer than two axes, are recorded as zero
		// volume.
		zeroVolumeMeshes[mc.meshId] = true;
		return false;
	}


	/// <summary>
	/// Only renderer centres are enclosed, not their full extents, so the result can be smaller
	/// than the visible objects.
	/// </summary>
	public static Bounds GetBoundingVolumeOfGameObjects(List<GameObject> entities)
	{
		if (entities == null || entities.Count == 0)
		{
			// Throws on null or empty input; a list whose objects have no renderers returns a
			// zero-size Bounds at the origin.
			throw new System.ArgumentException("Cannot find bounds of a null or empty set of objects");
		}

		Bounds bounds = new Bounds();
		bool isFirstComponent = true;

		foreach (GameObject go in entities)
		{
			foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
			{	
				// see: http://answers.unity3d.com/questions/105836/calculate-an-object-bounding-box-including-children.html

				Vector3 o = r.bounds.center;

				if (isFirstComponent)
				{
					bounds.SetMinMax(o, o);
				}
				else
				{
					bounds.Encapsulate(o);
				}

				isFirstComponent = false;
			}
		}
		
		return bounds;
	}
	
}
