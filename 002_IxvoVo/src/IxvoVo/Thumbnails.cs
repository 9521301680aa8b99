/*
 * Renders offscreen thumbnails and screenshots one at a time through a single shared thumbnail
 * camera. captureImage either serves a Button or List request from the texture cache or queues it.
 * Update waits until EntityManager's safe render time has passed and no render is pending, then
 * sets up the camera for the request at the head of the queue and sets waitingForRender. The
 * camera calls StoreRenderedTexture when it finishes, which dequeues that same head request and
 * sends the texture to a button image (copied and cached), the screenshot list, or a JPG file. The
 * head stays queued until its render returns, so requests finish in enqueue order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BeautifyEffect;
using AldeVan;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Valve.VR;

namespace IxvoVo
{
    public class Thumbnails : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last Thumbnails to wake is the one other code reaches.
        /// </summary>
        public static Thumbnails Instance;
        public Camera AnnotationCamera;
        public GameObject ThumbnailCameraPrefab;
        private const string IMAGE_EXT = ".jpg";
        /// <summary>
        /// True from the moment a request's camera is set up until its texture comes back. While it
        /// is true, Update starts no new capture, so only one render is in flight.
        /// </summary>
        private bool waitingForRender;

        /// <summary>
        /// Chooses where StoreRenderedTexture sends the result: a button's RawImage, the screenshot
        /// list, or a file on disk.
        /// </summary>
        public enum ThumbnailDestination
        {
            Button,
            List,
            VideoFrame
        }

        /// <summary>
        /// Created lazily from ThumbnailCameraPrefab by EnsureThumbnailCamera, activated for each
        /// capture and deactivated once the queue empties.
        /// </summary>
        private ThumbnailCamera ThumbnailCamera;

        /// <summary>
        /// Holds the arguments of one captureImage call so they can be replayed into
        /// setupCameraForCapture when the request reaches the head of the queue.
        /// </summary>
        private class ThumbnailCapturer
        {
            public ThumbnailDestination type;
            public long key;
            public GameObject source;
            public VRDestination vrDestSource;
            public GameObject button;
            public ScreenshotManager.ScheduledScreenshot ss;
            public int width, height;
            public float verticalFov;


            public ThumbnailCapturer(long key, GameObject source, VRDestination vrDestSource, GameObject button,  ScreenshotManager.ScheduledScreenshot ss, ThumbnailDestination type, int width, int height, float verticalFov)
            {
                this.type = type;

                this.key = key;
                this.source = source;
                this.vrDestSource = vrDestSource;
                this.button = button;
                this.ss = ss;
                this.width = width;
                this.height = height;
                this.verticalFov = verticalFov;
            }
        }

        /// <summary>
        /// While waitingForRender is true, the head entry is the request being rendered; only
        /// StoreRenderedTexture removes it. Every access is wrapped in a lock on the queue itself.
        /// </summary>
        private Queue<ThumbnailCapturer> thumbnailQueue = new Queue<ThumbnailCapturer>();
        /// <summary>
        /// Keyed by the caller's key. Only Button results are written here, and an existing entry
        /// is replaced, so each key holds its latest texture.
        /// </summary>
        private Dictionary<long, Texture> thumbnailCache = new Dictionary<long, Texture>();

        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start ()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // Three gates: the entity manager's safe time has passed, no render is pending, and
            // there is work queued.
            if (Time.time > EntityManager.Instance.SafeTimeToRender && !waitingForRender && thumbnailQueue.Count > 0)
            {
                lock (thumbnailQueue)
                {
                    EnsureThumbnailCamera();

                    // Peek rather than Dequeue: the request must stay at the head so
                    // StoreRenderedTexture can find it when the render returns.
                    ThumbnailCapturer param = thumbnailQueue.Peek();
                    setupCameraForCapture(param.key, param.source, param.vrDestSource, param.button, param.ss, param.type, param.width, param.height, param.verticalFov);
                    waitingForRender = true;
                }
            }
        }

        /// <summary>
        /// Instantiates the prefab only when no camera is held, so repeated calls reuse one camera.
        /// </summary>
        private void EnsureThumbnailCamera()
        {
            if(ThumbnailCamera == null)
            {
                GameObject cameraObj = Instantiate(ThumbnailCameraPrefab);
                ThumbnailCamera = cameraObj.GetComponent<ThumbnailCamera>();
            }
        }

        /// <summary>
        /// Callback handed to ThumbnailCamera.CaptureTexture. It assumes the finished render
        /// belongs to the request at the head of the queue, which holds because only one render is
        /// started at a time.
        /// </summary>
        public void StoreRenderedTexture(RenderTexture texture)
        {
            lock(thumbnailQueue)
            {
                ThumbnailCapturer param = thumbnailQueue.Dequeue();
                if(param.type == ThumbnailDestination.Button)
                {
                    if (param.button != null)
                    {
                        RawImage rawImage = param.button.GetComponentInChildren<RawImage>();

                        // The Button path copies the RenderTexture into a CPU-side RGB24 Texture2D
                        // by making it the active render target and reading its pixels. The
                        // RenderTexture is then released and destroyed, so the cache and the
                        // button keep only the copy.
                        Texture2D img2 = new Texture2D(texture.width, texture.height, TextureFormat.RGB24, false);

                        RenderTexture.active = texture;
                        img2.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
                        img2.Apply();
                        rawImage.texture = img2;
                        // Clearing the material lets the RawImage draw the texture with the
                        // default UI material.
                        rawImage.material = null;

                        // Remove then Add replaces a stale entry; Add alone would throw on a
                        // duplicate key.
                        if (thumbnailCache.ContainsKey(param.key))
                            thumbnailCache.Remove(param.key);
  
                        thumbnailCache.Add(param.key, img2);

                        RenderTexture.active = null;
                        texture.Release();
                        Destroy(texture);
                    }
                }
                else if(param.type == ThumbnailDestination.List)
                {
                    lock (ScreenshotManager.screenshotList)
                    {
                        // The List path hands the RenderTexture itself to the screenshot record
                        // without copying or releasing it. The screenshot list is locked while
                        // appending and then holds the texture.
                        param.ss.image = texture;
                        ScreenshotManager.screenshotList.AddLast(param.ss);
                    }
                }
                else if(param.type == ThumbnailDestination.VideoFrame)
                {
                    // The VideoFrame path writes the frame to disk as vid_<id>.jpg, tells
                    // CameraControl the screenshot was acquired, then frees the render texture.
                    param.ss.image = texture;
                    this.OutputToFile(param.ss.id, param.ss.image);
                    CameraControl.setScreenShotAcquired(true);
                    param.ss.image.Release();
                    Destroy(param.ss.image);

                    if(AnnotationCamera != null)
                    {
                        AnnotationCamera.targetTexture = null;
                    }
                }

                // During a capture the annotation camera renders into the same target as the
                // thumbnail camera, so it is detached once nothing else is queued.
                if(thumbnailQueue.Count == 0 && AnnotationCamera != null)
                {
                    AnnotationCamera.targetTexture = null;
                }

                // Clearing the flag lets the next Update pick up the following request; the camera
                // is switched off only when the queue is empty.
                waitingForRender = false;
                if(thumbnailQueue.Count == 0)
                {
                    ThumbnailCamera.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Reads the RenderTexture into a temporary default-format Texture2D, because JPG encoding
        /// works on a Texture2D, and destroys the copy after writing.
        /// </summary>
        private void OutputToFile(long id, RenderTexture image)
        {
            Texture2D txt2D = new Texture2D(image.width, image.height);
            RenderTexture.active = image;
            txt2D.ReadPixels(new Rect(0, 0, image.width, image.height), 0, 0);
            txt2D.Apply();

            OutputToFile(id, txt2D);
            Destroy(txt2D);
        }

        static void OutputToFile(long id, Texture2D myTexture2D)
        {

            // Example: id 42 gives vid_42.jpg in CameraControl's VideoFrameOutputFolder, and a
            // repeated id overwrites the earlier file.
            string fileName = "vid_" + id + IMAGE_EXT;


            byte[] bytes = myTexture2D.EncodeToJPG();
            File.WriteAllBytes(CameraControl.Instance.VideoFrameOutputFolder + Path.DirectorySeparatorChar + fileName, bytes);
        }

        /// <summary>
        /// Entry point for callers. The defaults give a 300 by 300 capture with a 55 degree
        /// vertical field of view. Camera effects are copied from the main camera now, at enqueue
        /// time, not when the render runs.
        /// </summary>
        internal void captureImage(long key, GameObject source, VRDestination vrDestSource, GameObject button, ScreenshotManager.ScheduledScreenshot ss, ThumbnailDestination type, int width = 300, int height = 300, float verticalFov = 55)
        {
            EnsureThumbnailCamera();

            //Set up anti aliasing so thumbnail looks nice
            GameObject mainCam = ClientChooser.getMainCamera();
            if (mainCam != null)
                CopyCameraEffects(ThumbnailCamera.gameObject, mainCam.GetComponent<Camera>());

            bool captureNewImage = true;
            lock (thumbnailCache)
            {
                // VideoFrame requests bypass the cache, so every frame is rendered. A cached key
                // stops a new capture for Button and List alike, but only a Button gets the cached
                // texture assigned, and button must be non-null there.
                if (type != ThumbnailDestination.VideoFrame && thumbnailCache.ContainsKey(key))
                {
                    captureNewImage = false;
                    if (type == ThumbnailDestination.Button)
                    {
                        button.GetComponentInChildren<RawImage>().texture = thumbnailCache[key];
                    }
                }
            }

            if (captureNewImage)
            {
                lock (thumbnailQueue)
                {
                    ThumbnailCapturer param = new ThumbnailCapturer(key, source, vrDestSource, button, ss, type, width, height, verticalFov);
                    thumbnailQueue.Enqueue(param);
                }
            }
        }

        /// <summary>
        /// Mirrors the main camera's Beautify and JiffycrewPPLine components onto the thumbnail
        /// camera. When the source component exists and is enabled, the destination is added if
        /// missing and enabled; Beautify also gets the same bloom, anamorphic flare, depth of
        /// field, night vision and thermal vision settings. Otherwise any destination component is
        /// disabled.
        /// </summary>
        private void CopyCameraEffects(GameObject to, Camera from)
        {
            BeautifyEffect.Beautify beautify = from.GetComponent<BeautifyEffect.Beautify>();
            BeautifyEffect.Beautify destBeautify = to.GetComponent<BeautifyEffect.Beautify>();
            if (beautify != null && beautify.enabled)
            {
                if (destBeautify == null)
                    destBeautify = to.AddComponent<BeautifyEffect.Beautify>();

                destBeautify.enabled = true;
                destBeautify.bloom = beautify.bloom;
                destBeautify.bloomIntensity = beautify.bloomIntensity;
                destBeautify.bloomThreshold = beautify.bloomThreshold;

                destBeautify.anamorphicFlares = beautify.anamorphicFlares;
                destBeautify.anamorphicFlaresIntensity = beautify.anamorphicFlaresIntensity;
                destBeautify.anamorphicFlaresThreshold = beautify.anamorphicFlaresThreshold;

                destBeautify.anamorphicFlares = beautify.anamorphicFlares;
                destBeautify.anamorphicFlaresIntensity = beautify.anamorphicFlaresIntensity;
                destBeautify.anamorphicFlaresThreshold = beautify.anamorphicFlaresThreshold;

                destBeautify.depthOfField = beautify.depthOfField;
                destBeautify.depthOfFieldAutofocus = beautify.depthOfFieldAutofocus;
                destBeautify.depthOfField = beautify.depthOfField;
                destBeautify.depthOfFieldAutofocus = beautify.depthOfFieldAutofocus;
                destBeautify.depthOfFieldAperture = beautify.depthOfFieldAperture;
                destBeautify.depthOfFieldFocalLength = beautify.depthOfFieldFocalLength;

                destBeautify.nightVision = beautify.nightVision;
                destBeautify.thermalVision = beautify.thermalVision;
            }
            else
            {
                if (destBeautify != null)
                    destBeautify.enabled = false;
            }

            JiffycrewPPLine jiffy = from.GetComponent<JiffycrewPPLine>();
            JiffycrewPPLine destJiffy = to.GetComponent<JiffycrewPPLine>();
            if (jiffy != null && jiffy.enabled)
            {
                if (destJiffy == null)
                    destJiffy = to.AddComponent<JiffycrewPPLine>();

                destJiffy.enabled = true;
            }
            else
            {
                if (destJiffy != null)
                    destJiffy.enabled = false;
            }
        }

        /// <summary>
        /// Prepares the thumbnail camera for one request and starts its render. It picks a
        /// placement from the request's inputs, builds a fresh render target sized width by height,
        /// and matches most camera settings to the first main camera. It then calls CaptureTexture
        /// with StoreRenderedTexture as the callback.
        /// </summary>
        private void setupCameraForCapture(long key, GameObject source, VRDestination vrDestSource, GameObject button, ScreenshotManager.ScheduledScreenshot ss, ThumbnailDestination type, int width, int height, float verticalFov)
        {
            ThumbnailCamera.gameObject.SetActive(true);

            if (ss != null)
            {
                // Converts the screenshot's eye, forward and up in place from entity-root local
                // space to world space, so the ss object itself is changed.
                if (ss.needsToTransformToSite)
                {
                    GameObject entityRoot = EntityManager.Instance.getIceEntitiesRootObject();
                    ss.eye = entityRoot.transform.TransformPoint(ss.eye);
                    ss.forward = entityRoot.transform.TransformDirection(ss.forward);
                    ss.up = entityRoot.transform.TransformDirection(ss.up);
                }

                // Option index 3 controls hiding geometry. Shorter or missing option arrays leave
                // the camera's current setting unchanged.
                if (ss.options != null && ss.options.Length > 3)
                {
                    bool hideGeometry = ss.options[3];
                    ThumbnailCamera.setHideIceGeometry(hideGeometry);
                }
            }

            //Create fake source and destination for captures without them
            if (source == null && vrDestSource == null && ss == null)
            {
                //The source is actually the center of the scene
                //  this happens when VR right hand commands a capture but does not use the destination
                source = new GameObject("Center of Layout");
                // With no source, destination or screenshot, a new placeholder object is placed at
                // the center of geometry. Its presence then routes the request through the VR
                // placement below.
                source.transform.localPosition = Vector3.zero;
                source.transform.localRotation = Quaternion.identity;
                Vector3 pos = EntityManager.Instance.getCenterOfGeometry();

                source.transform.localPosition = pos;
            }

            // Element 0 of this list is used for the post-processing layer and most camera
            // settings, so at least one main camera must exist.
            List<Camera> mainCameras = ClientChooser.getMainCameras();

            /*Copy post processing layer */
            PostProcessLayer ppLayer = ThumbnailCamera.GetComponent<PostProcessLayer>();
            PostProcessLayer mainPPLayer = mainCameras[0].GetComponent<PostProcessLayer>();
            if (ppLayer != null && mainPPLayer != null)
            {
                ppLayer.volumeLayer = mainPPLayer.volumeLayer;
                ppLayer.antialiasingMode = mainPPLayer.antialiasingMode;

                // Video frames use FXAA whatever antialiasing mode the main camera has.
                if (type == ThumbnailDestination.VideoFrame)
                    ppLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
            }

            // Oculus Rift clients get an 8-sample multisampled target bound as MS; all other
            // clients use a single sample. Width and height come straight from the request, for
            // example 300 by 300 by default.
            RenderTextureDescriptor rtDesc = new RenderTextureDescriptor();
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT)
                rtDesc.msaaSamples = 8;
            else
                rtDesc.msaaSamples = 1;

            rtDesc.width = width * 1;
            rtDesc.height = height * 1;
            rtDesc.depthBufferBits = 24;
            rtDesc.colorFormat = RenderTextureFormat.ARGB32;
            rtDesc.sRGB = true;
            rtDesc.volumeDepth = 1;
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT)
                rtDesc.bindMS = true;
            rtDesc.dimension = UnityEngine.Rendering.TextureDimension.Tex2D;

            // A new RenderTexture is made for each capture; afterwards StoreRenderedTexture or the
            // screenshot list handles it.
            RenderTexture renderTex = new RenderTexture(rtDesc);

            if (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT)
                renderTex.antiAliasing = 8;
            else
                renderTex.antiAliasing = 1;

            // The annotation camera renders into the same texture for the duration of this
            // capture.
            if (AnnotationCamera != null)
            {
                AnnotationCamera.targetTexture = renderTex;
            }

            Camera cam = ThumbnailCamera.GetComponent<Camera>();
            cam.targetTexture = renderTex;
            cam.depth = 90;
            // The field of view starts at the requested value; the VR placement below overrides it
            // with 60.
            cam.fieldOfView = verticalFov;
            cam.clearFlags = mainCameras[0].clearFlags;
            cam.backgroundColor = mainCameras[0].backgroundColor;
            Debug.LogError("BackgroundColor=" + cam.backgroundColor);
            cam.renderingPath = mainCameras[0].renderingPath;
            cam.cullingMask =
                1 << LayerMask.NameToLayer("Default") |
                1 << LayerMask.NameToLayer("Water") |
                1 << LayerMask.NameToLayer("PostProcess") |
                1 << LayerMask.NameToLayer("PostProcessing") |
                1 << LayerMask.NameToLayer("SkyBox Light");

            cam.allowHDR = mainCameras[0].allowHDR;
            cam.allowMSAA = mainCameras[0].allowMSAA;
            cam.nearClipPlane = mainCameras[0].nearClipPlane;
            cam.farClipPlane = mainCameras[0].farClipPlane;


            // isVR is set when there is a source object or a destination of Camera type. The final
            // else branch is therefore reached only with a non-Camera destination and no
            // screenshot, because an all-null request received a placeholder source above.
            bool isVR = false;
            if (source != null || (vrDestSource != null && vrDestSource.destinationType == VRDestination.DestinationType.Camera))
            {
                isVR = true;
            }

            GameObject iceSitesOriginObj = ICEscapesManager.Instance.getIceScapesOriginObject();
            // Reset to the origin and identity rotation before placement, so each branch starts
            // from the same pose regardless of the previous capture.
            ThumbnailCamera.transform.position = Vector3.zero;
            ThumbnailCamera.transform.rotation = Quaternion.identity;

            if (isVR)
            {
                cam.fieldOfView = 60; //make it look pretty

                if (source != null)
                {
                    //First we adjust the camera pos & rotation to look at the site from above
                    ThumbnailCamera.transform.up = new Vector3(0, 0, 1);
                    // Looking straight down with +Z as screen up gives a top-down view of the
                    // site.
                    ThumbnailCamera.transform.forward = new Vector3(0, -1, 0);
                }

                if (vrDestSource != null)
                {
                    //Now we rotate it around the y-axis based on the cameras position
                    Vector3 vrDir = vrDestSource.getUnityDirection();
                    vrDir = iceSitesOriginObj.transform.TransformDirection(vrDir);

                    // Signed angle from +Z to the destination direction about the Y axis: acos of
                    // the dot product gives the size and the x component gives the sign. Example:
                    // (1,0,0) gives +90 degrees and (-1,0,0) gives -90. The angle is exact only
                    // when vrDir has unit length.
                    float radians = Mathf.Acos(Vector3.Dot(vrDir, new Vector3(0, 0, 1)));
                    if (Vector3.Dot(vrDir, new Vector3(1, 0, 0)) < 0)
                    {
                        radians = -radians;
                    }

                    // The 90 degree X rotation tilts the camera to look down. Applying the Y
                    // rotation after it turns that top-down view toward the destination's heading.
                    Matrix4x4 matrix1 = Matrix4x4.Rotate(Quaternion.Euler(90, 0, 0));
                    Matrix4x4 m2 = (Matrix4x4.Rotate(Quaternion.Euler(0, radians * Mathf.Rad2Deg, 0)) * matrix1);
                    Quaternion destRotation;
                    destRotation = TransformationUtilities.ExtractRotationFromMatrix(ref m2);
                    ThumbnailCamera.transform.rotation = destRotation;
                }

                //Move us to the center of the site
                Vector3 totalPosition = Vector3.zero;
                // Position comes from the source when present, otherwise from the destination eye.
                // It is then mapped through the site origin and raised by the destination floor
                // height plus 2. Example: a mapped y of 0 with floorHeight 3 ends at y 5; with no
                // destination only 2 is added.
                if (source != null)
                {
                    totalPosition = source.transform.position;
                }
                else if (vrDestSource != null)
                {
                    totalPosition = vrDestSource.getUnityEye();
                }

                //Do not need to scale, we are putting things in site coordinate system
                totalPosition = iceSitesOriginObj.transform.TransformPoint(totalPosition);
                totalPosition.y += (vrDestSource != null ? vrDestSource.floorHeight : 0) + 2;
                ThumbnailCamera.transform.position = totalPosition;
            }
            else if (ss != null)
            {
                // Screenshots set up and forward from their stored vectors, while video frames use
                // the stored rotation directly.
                if (type != ThumbnailDestination.VideoFrame)
                {
                    ThumbnailCamera.transform.up = ss.up;
                    ThumbnailCamera.transform.forward = ss.forward;
                    ThumbnailCamera.transform.position = ss.eye;
                }
                else
                {
                    ThumbnailCamera.transform.position = ss.eye;
                    ThumbnailCamera.transform.rotation = ss.rotation;
                }
            }
            else
            {
                // Non-camera destinations look along the destination direction from its eye,
                // raised 1.5 above its floor height rather than the 2 used in the VR branch.
                ThumbnailCamera.transform.up = new Vector3(0, 1, 0);

                Vector3 vrDir = vrDestSource.getUnityDirection();
                vrDir = iceSitesOriginObj.transform.TransformDirection(vrDir);
                ThumbnailCamera.transform.forward = vrDir;

                //Do not need to scale, we are putting things in site coordinate system
                Vector3 totalPosition = vrDestSource.getUnityEye();
                totalPosition = iceSitesOriginObj.transform.TransformPoint(totalPosition);
                totalPosition.y += vrDestSource.floorHeight + 1.5f;
                ThumbnailCamera.transform.position = totalPosition;
            }

            // Rendering continues asynchronously from here; StoreRenderedTexture runs when the
            // camera reports the texture.
            ThumbnailCamera.CaptureTexture(StoreRenderedTexture);
        }
    }
}
