using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class handles 2D debug drawing (lines and circles).
/// </summary>
public class Visualizer : MonoBehaviour
{
    /// <summary>
    /// The single active instance is set in Start. Every static call throws until a Visualizer has
    /// started.
    /// </summary>
    private static Visualizer visualizerScript = null;
    private List<GameObject> lines = new List<GameObject>();

    void Start()
    {
        Debug.Log(gameObject.name + " started.");
        visualizerScript = this;
    }

    void Update()
    {}

    /// <summary>
    /// Draws a 2D line from the points given. This method can be called multiple times
    /// to draw multiple lines, and the Clear() method must be called to remove all the lines.
    /// </summary>
    /// <param name="color">Color of line(s)</param>
    /// <param name="thickness">Thickness of line(s) in pixels</param>
    /// <param name="lines">Points on screen to connect in line(s). These points can go from 
    /// top left (0, 0) to bottom right(Screen.width, Screen.height), and are provided in 
    /// screen space.</param>
    /// <returns>The GameObject which holds the line points. Pass this into DrawLine2D to 
    /// modify the points of the line.</returns>
    public static GameObject DrawLine2D(Color color, int thickness, params Vector3[] lines)
    {
        if (visualizerScript == null)
        {
            throw new InvalidOperationException("The Visualizer script must be initialized before this can be called.");
        }
        if (lines == null || lines.Length < 2)
        {
            throw new ArgumentException("Must call DrawLine method with at least two vertices.");
        }

        GameObject obj;
        LineRenderer lineRenderer;
        CreateLineRenderer2D(color, thickness, out obj, out lineRenderer);

        // The overload below also adds obj to the list, so a new line is stored twice. Clear then
        // destroys the same object twice.
        DrawLine2D (obj, color, thickness, lines);

        visualizerScript.lines.Add(obj);
        return obj;
    }

    /// <summary>
    /// Given the object which contains line renderer points, modify the line renderer points.
    /// This method is faster than Clearing and Drawing a new line, since it reuses GameObject.
    /// </summary>
    /// <param name="obj">The object which contains line renderer points.</param>
    /// <param name="color">Color of line(s)</param>
    /// <param name="thickness">Thickness of line(s) in pixels</param>
    /// <param name="lines">Points on screen to connect in line(s). These points can go from 
    /// top left (0, 0) to bottom right(Screen.width, Screen.height), and are provided in 
    /// screen space.</param>
    public static void DrawLine2D(GameObject obj, Color color, int thickness, params Vector3[] lines)
    {
        if (visualizerScript == null)
        {
            throw new InvalidOperationException("The Visualizer script must be initialized before this can be called.");
        }
        if (lines == null || lines.Length < 2)
        {
            throw new ArgumentException("Must call DrawLine method with at least two vertices.");
        }

        LineRenderer lineRenderer = obj.GetComponent<LineRenderer>();
        lineRenderer.material.SetColor("_Color", color);

        lineRenderer.positionCount = lines.Length;
        for (int i = 0; i < lines.Length; ++i)
        {
            lineRenderer.SetPosition(i, ScreenToCameraSpace(lines[i]));
        }

        // Each update call adds obj to the list again, even when obj is already tracked.
        visualizerScript.lines.Add(obj);
    }

    private static Vector3 ScreenToCameraSpace(Vector3 p)
    {
        // Screen pixels become units of screen height, centred horizontally, with y flipped. For
        // example, on a 1920 by 1080 screen, pixel (960, 0) maps to (0, 0.5).
        return new Vector3((p.x - 0.5f * Screen.width) / Screen.height, 0.5f - p.y / Screen.height);
    }

    private static void CreateLineRenderer2D(Color color, int thickness, out GameObject obj, out LineRenderer lineRenderer)
    {
        obj = new GameObject();
        // The object goes on the layer named Visualizer2D. NameToLayer returns -1 if that layer
        // does not exist.
        obj.layer = LayerMask.NameToLayer("Visualizer2D");
        obj.name = "LineObject" + visualizerScript.lines.Count;
        lineRenderer = obj.AddComponent<LineRenderer>();

        lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lineRenderer.receiveShadows = false;
        //Converting thickness to camera space, and then making a LineRenderer to do this.
        float cameraSpaceThickness = ComputeCameraSpaceThickness(thickness);
        lineRenderer.startWidth = cameraSpaceThickness;
        lineRenderer.endWidth = cameraSpaceThickness;
        lineRenderer.material = (Material)Resources.Load("Materials/Utilities/Visualizer/LineColor", typeof(Material));
        lineRenderer.endColor = color;
        lineRenderer.startColor = color;
    }

    private static float ComputeCameraSpaceThickness(int screenThickness)
    {
        // Thickness uses the same height-based units as the points. For example, 2 pixels on a
        // 1080-high screen gives about 0.00185.
        return screenThickness / (float)Screen.height;
    }

    /// <summary>
    /// Draws a 2D circle centered at screenCenter with radius radius. This method can be called multiple times
    /// to draw multiple circles, and the Clear() method must be called to remove all the circles.
    /// </summary>
    /// <param name="color">Color of circle(s)</param>
    /// <param name="thickness">Thickness of circle(s) in pixels</param>
    /// <param name="screenCenter">Center of circle(s) in screen space</param>
    /// <param name="radius">Radius of circle(s) in pixels</param>
    /// <returns>The GameObject which holds the circle points. Pass this into DrawCircle2D to 
    /// modify the circle center and radius.</returns>
    public static GameObject DrawCircle2D(Color color, int thickness, Vector3 screenCenter, float radius)
    {
        if (visualizerScript == null)
        {
            throw new InvalidOperationException("The Visualizer script must be initialized before this can be called.");
        }

        GameObject obj;
        LineRenderer lineRenderer;
        CreateLineRenderer2D(color, thickness, out obj, out lineRenderer);

        DrawCircle2D(obj, color, thickness, screenCenter, radius);

        visualizerScript.lines.Add(obj);
        return obj;
    }

    /// <summary>
    /// Given the object which contains circle renderer points, modify the line renderer points.
    /// This method is faster than Clearing and Drawing a new line, since it reuses GameObject.
    /// </summary>
    /// <param name="obj">The object which contains circle renderer points.</param>    
    /// <param name="color">Color of circle(s)</param>
    /// <param name="thickness">Thickness of circle(s) in pixels</param>
    /// <param name="screenCenter">Center of circle(s) in screen space</param>
    /// <param name="radius">Radius of circle(s) in pixels</param>
    public static void DrawCircle2D(GameObject obj, Color color, int thickness, Vector3 screenCenter, float radius)
    {
        if (visualizerScript == null)
        {
            throw new InvalidOperationException("The Visualizer script must be initialized before this can be called.");
        }

        LineRenderer lineRenderer = obj.GetComponent<LineRenderer>();
        lineRenderer.material.SetColor("_Color", color);

        // Roughly one side per two pixels of half-circumference, with a minimum of 4. For example,
        // radius 100 gives 157 sides.
        int sides = Mathf.Max((int)(radius * Mathf.PI) / 2, 4);
        int numPositions = sides + 1;

        Vector3 cameraCenter = ScreenToCameraSpace(screenCenter);
        // Both radii divide by screen height so the circle stays round regardless of aspect ratio.
        float cameraRadiusX = radius / Screen.height, cameraRadiusY = radius / Screen.height;

        lineRenderer.positionCount = numPositions;
        float angleDeltaRadians = Mathf.PI * 2 / sides;
        float angleRadians = 0;

        // One extra position closes the loop. The angle advances before use, so the first and last
        // points both fall at one full step.
        for (int i = 0; i < numPositions; ++i)
        {
            angleRadians += angleDeltaRadians;
            Vector3 p = new Vector3(Mathf.Cos(angleRadians) * cameraRadiusX, Mathf.Sin(angleRadians) * cameraRadiusY) + cameraCenter;
            lineRenderer.SetPosition(i, p);
        }
    }

    /// <summary>
    /// Removes all currently drawn points from DrawLine and DrawCircle methods.
    /// </summary>
    public static void Clear()
    {
        if (visualizerScript == null)
        {
            throw new InvalidOperationException("The Visualizer script must be initialized before this can be called.");
        }

        foreach (GameObject obj in visualizerScript.lines)
        {
            // Destroy is deferred to the end of the frame, so the objects still exist until then.
            Destroy(obj);
        }
        visualizerScript.lines.Clear();
    }
}
