using System.Collections.Generic;
using UnityEngine;
using System;

namespace DigitalRuby.FastLineRenderer
{
    public class FastLineRendererDemoList : MonoBehaviour
    {
        public FastLineRenderer LineRenderer;

        private void CreateContinuousLineFromList()
        {
            // reset line renderer, in case anything is still there from a previous run
            LineRenderer.Reset();

            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < 50; i++)
            {
                // This builds a zigzag: even i gives y = 100 and odd i gives y = -50, with x
                // running from -200 to 290 in steps of 10.
                points.Add(new Vector3(-200.0f + (i * 10.0f), 100.0f + (150.0f * -(i % 2)), 0.0f));
            }

            FastLineRendererProperties props = new FastLineRendererProperties();

            props.Radius = 0.1f;
            props.LineJoin = FastLineRendererLineJoin.Round;

            // The callback edits the shared props, so the radius grows by 0.05 each time it runs
            // and the change carries over to later points.
            LineRenderer.AddLine(props, points, (_props) =>
            {
                // set a random color and radius for each line
                props.Color = new Color32((byte)UnityEngine.Random.Range(0, 256), (byte)UnityEngine.Random.Range(0, 256),
                    (byte)UnityEngine.Random.Range(0, 256), 255);
                props.Radius += 0.05f;
            }, true, true);

            LineRenderer.Apply();
        }
    

        private void CreateDistinctSegmentsFromList()
        {
            // any two points in the list form an individual line
            List<Vector3> points = new List<Vector3>();
            // Each pass adds two points, giving 10 independent segments.
            for (int i = 0; i < 10; i++)
            {
                float x = UnityEngine.Random.Range(-150.0f, 150.0f);
                float y = UnityEngine.Random.Range(-100.0f, 100.0f);
                points.Add(new Vector3(x, y, 0.0f));
                x = UnityEngine.Random.Range(-150.0f, 150.0f);
                y = UnityEngine.Random.Range(-100.0f, 100.0f);
                points.Add(new Vector3(x, y, 0.0f));
            }

            FastLineRendererProperties props = new FastLineRendererProperties();

            LineRenderer.AddLines(props, points, (_props) =>
            {
                // set a random color and radius for each line segment
                props.Color = new Color32((byte)UnityEngine.Random.Range(0, 256), (byte)UnityEngine.Random.Range(0, 256),
                    (byte)UnityEngine.Random.Range(0, 256), 255);
                props.Radius = UnityEngine.Random.Range(0.25f, 1.0f);
            }, true, true);

            LineRenderer.Apply();
        }

        // Start is called before the first frame update
        void Start()
        {
            // Only the first call resets the renderer, so the segments are drawn together with the
            // continuous line.
            CreateContinuousLineFromList();
            CreateDistinctSegmentsFromList();
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
