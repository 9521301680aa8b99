using UnityEngine;
using IxvoVo;

public class Grid : MonoBehaviour {
    public int rows = 100;
    public int columns = 100;
    public float spacingInInches = 1.0f;

    public Material material;

    public bool infinite;
    public float yOffset = 0.0f;

    // Use this for initialization
    void Start() {
        Debug.Log(gameObject.name + " started.");
    }

    // Update is called once per frame
    void Update() {
    }

    // Unity callback
    public void OnRenderObject() {
        material.SetPass(0);

        // map the grid into object space and make the gl commands relative to that:
        GL.PushMatrix();
        GL.MultMatrix(transform.localToWorldMatrix);

        GL.Begin(GL.LINES);
        GL.Color(Color.white);

        // Converts the inch spacing to the metre units used by the vertices.
        float trueSpacing = spacingInInches * MagicCamTriangulationCalibrator.INCHES_TO_METERS;

        // For infinite grids, round the camera position onto the trueSpacing
        float xRound = 0.0f;
        float zRound = 0.0f;
        if (infinite) {
            Vector3 pos = ClientChooser.getMainCamera().transform.position;

            // Snaps the offset to whole cells so the lines stay put as the camera moves, for
            // example x 0.1 with 0.0254 spacing gives 0.0762.
            xRound = (float)System.Math.Floor(pos.x / trueSpacing) * trueSpacing;
            zRound = (float)System.Math.Floor(pos.z / trueSpacing) * trueSpacing;
        }

        // Integer division runs first, so an odd count centres half a cell off; 100 columns start
        // 50 cells left.
        float x = -columns / 2 * trueSpacing + xRound;
        float z = -rows / 2 * trueSpacing + zRound;

        // Uses <= because N cells need N+1 lines.
        for (int i = 0; i <= columns; i++) {
            GL.Vertex3(i * trueSpacing + x, yOffset, z);
            GL.Vertex3(i * trueSpacing + x, yOffset, z + (rows * trueSpacing));
        }

        for (int i = 0; i <= rows; i++) {
            GL.Vertex3(x, yOffset, i * trueSpacing + z);
            GL.Vertex3(x + (columns * trueSpacing), yOffset, i * trueSpacing + z);
        }

        GL.End();
        GL.PopMatrix();
    }
}
