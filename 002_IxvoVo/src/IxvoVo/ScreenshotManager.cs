/*
 * Turns screenshot requests into captures and forwards captured screenshots through a connection
 * command. scheduleScreenshot builds a ScheduledScreenshot from a camera pose, field of view and
 * size, then appends it to a locked list. Update takes at most one of these per frame, only once
 * SceneManager is not loading and more than three seconds have passed since tasks were last seen,
 * and hands it to Thumbnails for capture. Separately, Update removes at most one entry per frame
 * from the static screenshotList and sends it with the screenshot command invoker.
 */
using AldeVan;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace IxvoVo
{
    public class ScreenshotManager : MonoBehaviour
    {
        /// <summary>
        /// The wait is in seconds and is compared with SceneManager.SecondsSinceLastMessage, so a
        /// capture waits for a quiet scene.
        /// </summary>
        private readonly double LOADING_WAIT_TIME = 3;
        internal List<ScheduledScreenshot> screenshots = new List<ScheduledScreenshot>();
        public static ScreenshotManager Instance = null;

        static internal LinkedList<ScheduledScreenshot> screenshotList = new LinkedList<ScheduledScreenshot>();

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
            if (screenshots.Count > 0 && !SceneManager.Instance.IsLoading 
                && SceneManager.Instance.SecondsSinceLastMessage > LOADING_WAIT_TIME
                )
            {
                ScheduledScreenshot ss = null;
                lock (screenshots)
                {
                    ss = screenshots[0];
                    screenshots.RemoveAt(0);
                }

                if (ss != null)
                {
                    var renderWidth = ss.width;
                    var renderHeight = ss.height;
                    // The -1 checks only affect the field of view computed here. Entries built by
                    // scheduleScreenshot already have both sizes resolved.
                    if (renderWidth == -1)
                    {
                        renderWidth = Screen.width;
                    }
                    if (renderHeight == -1)
                    {
                        renderHeight = ClientChooser.getScreenHeightWithoutUI();
                    }
                    // The horizontal field of view is converted to a vertical one for the render
                    // aspect, so the horizontal extent matches whatever the output size.
                    var verticalFov = AldeVan.CameraControl.getVerticalFieldOfViewFromHorizontal(ss.horizontalFov, renderWidth, renderHeight);

                    // schedule for capture
                    //
                    Debug.Log("Going to schedule a screenshot for capture on Update thread: " + ss.id + " " + ss.width + "x" + ss.height);
                    Thumbnails.Instance.captureImage(ss.id, null, null, null, ss, Thumbnails.ThumbnailDestination.List, ss.width, ss.height, verticalFov);
                }
            }

            // Entries are handed on in insertion order, one per frame, from a list shared
            // statically across instances.
            if (screenshotList.Count > 0)
            {
                ScheduledScreenshot ss = null;
                lock (screenshotList)
                {
                    ss = screenshotList.First.Value;
                    screenshotList.RemoveFirst();
                }

                if (ss != null)
                {
                    Debug.Log("Captured a screenshot for capture going to send to ICE: " + ss.id + " " + ss.width + "x" + ss.height);
                    var invoker = ConnectionManager.Instance.getCommand(typeof(UnigineApp.Messaging.Command.Invoker.SendScreenshotCommandInvoker)) as UnigineApp.Messaging.Command.Invoker.SendScreenshotCommandInvoker;
                    if (invoker != null)
                    {
                        // The send is skipped when the connection has no screenshot command
                        // registered.
                        invoker.sendScreenshot(ss.id, ss);
                    }
                }
            }
        }

        internal void scheduleScreenshot(long id, float[] location, float fov, int[] dim, bool[] opts)
        {
            // schedule for capture
            //
            ScheduledScreenshot ss = new ScheduledScreenshot();
            ss.options = opts;
            ss.id = id;

            // location holds nine values: eye, look-at point and up vector. The third component of
            // each is negated on the way in, and only such an explicitly supplied pose is flagged
            // for transforming to the site.
            if (location != null)
            {
                ss.eye = new Vector3(location[0], location[1], -location[2]);
                var lookAt = new Vector3(location[3], location[4], -location[5]);
                ss.forward = lookAt - ss.eye;
                ss.forward.Normalize();
                ss.up = new Vector3(location[6], location[7], -location[8]);
                ss.needsToTransformToSite = true;
            }
            else
            {
                var cam = ClientChooser.getMainCamera();
                ss.eye = cam.transform.position;
                ss.forward = cam.transform.forward;
                ss.up = cam.transform.up;
            }

            // A negative fov means "use the current camera": its vertical field of view is
            // converted to a horizontal one.
            if (fov < 0)
            {
                Camera hmd = ClientChooser.getMainCamera().GetComponent<Camera>();
                ss.horizontalFov = AldeVan.CameraControl.getHorizontalFieldOfView((double)hmd.fieldOfView);
            }
            else
            {
                ss.horizontalFov = fov;
            }

            ss.width = dim[0] != -1 ? dim[0] : Screen.width;
            // If only the width is given, the height keeps the screen's aspect. For example, a
            // width of 800 on a 1920-wide screen with 1000 pixels of height outside the UI gives
            // 1000*800/1920 = 416.67, truncated to 416.
            if (dim[1] == -1 && dim[0] != -1)
            {
                ss.height = (int)((ClientChooser.getScreenHeightWithoutUI() * ss.width) / (float)Screen.width);
            }
            else
            {
                ss.height = dim[1] != -1 ? dim[1] : ClientChooser.getScreenHeightWithoutUI();
            }

            Debug.Log("Going to schedule a screenshot for capture on Task Execute thread: " + ss.id + " " + ss.width + "x" + ss.height);

            // Locked because this may run on a different thread from Update, which removes entries
            // under the same lock.
            lock (screenshots)
            {
                screenshots.Add(ss);
            }
        }

        internal class ScheduledScreenshot
        {
            internal long id;
            internal Vector3 eye;
            internal Vector3 forward;
            internal Vector3 up;
            internal int width;
            internal int height;
            internal Quaternion rotation;
            internal RenderTexture image;

            internal float horizontalFov;
            internal float verticalFov;

            internal bool[] options;
            internal bool needsToTransformToSite;
        }

        public enum ScreenshotOption
        {
            HasAlpha,
            HideGrid,
            HideFloor,
            HideIceGeometry
        }

    }
}
