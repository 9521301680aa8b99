/*
 * Holds one saved camera view (name, eye origin, look-at target, up vector and horizontal field of
 * view) together with per-view wait and fly-to times, an annotation, a thumbnail and
 * depth-of-field settings. Setters store values directly, except that timing setters clamp their
 * input and text setters ignore null. Editing the annotation clears this instance's
 * texture-updated flag and raises a static refresh flag shared by every bookmark;
 * shouldDoAnnoRefresh reports that flag until beganAnnoRefresh clears it, and
 * updateAnnotationTexture later sets the instance flag again. A separate dirty flag follows
 * requestUpdate, needsUpdate and finishedUpdate.
 */
using IxvoVo;
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace AldeVan
{
    [Serializable]
    public class BookmarkScene
    {
        public const int TARGET_DIMENSION = 128;
        public const float DEFAULT_FLY_TO_TIME = 5f;
        public const float DEFAULT_WAIT_TIME = 2f;
        public const bool DEFAULT_USE_FLY_TO_TIME = false;
        public const bool DEFAULT_USE_WAIT_TIME = false;
        public const float DEFAULT_FOV_HORZ_ANGLE = 70f;
        public const string DEFAULT_ANNOTATION = "";

        /// <summary>
        /// Camera pose of the bookmark; getOrientation derives a rotation from origin, target and
        /// upv.
        /// </summary>
        string name = "";
        Vector3 origin = new Vector3();
        Vector3 target = new Vector3();
        Vector3 upv = new Vector3();
        float fov_horz_angle = DEFAULT_FOV_HORZ_ANGLE;

        /// <summary>
        /// Excluded from serialization, like useLocalFlyToTime and filename below, while the
        /// localWaitTime and localFlyToTime values themselves are serialized.
        /// </summary>
        [NonSerialized]
        bool useLocalWaitTime = DEFAULT_USE_WAIT_TIME;
        [NonSerialized]
        bool useLocalFlyToTime = DEFAULT_USE_FLY_TO_TIME;

        float localWaitTime = DEFAULT_WAIT_TIME;
        float localFlyToTime = DEFAULT_FLY_TO_TIME;

        Texture2D screenShotThumbnail = null;

        string annotation = DEFAULT_ANNOTATION;

        [NonSerialized]
        string filename = "screenshots/notgenerated.gif";

        bool saveInProposal = false;

        DOFEffectSettings dofSettings = new DOFEffectSettings();

        public static int annoTextImageW = 1024;
        public static int annoTextImageH = 128;

        Texture2D annotationTexture = null;
        /// <summary>
        /// Starts true; setAnnotation clears it and updateAnnotationTexture sets it back.
        /// </summary>
        bool annoTextureUpdated = true;

        public void setFilename(string f)
        {
            filename = f;
        }

        public string getFilename()
        {
            return filename;
        }

        public int getScreenshotWidth()
        {
            // Fixed size, independent of any instance state.
            return 394;
        } 

        public int getScreenshotHeight()
        {
            return 167;
        }

        /// <summary>
        /// Static, so any bookmark's setAnnotation raises it and it stays raised until
        /// beganAnnoRefresh, letting one poller notice edits on every bookmark.
        /// </summary>
        static bool doAnnoRefresh = true;
        public static bool shouldDoAnnoRefresh()
        {
            return doAnnoRefresh;
        }
        public static void beganAnnoRefresh()
        {
            doAnnoRefresh = false;
        }
        Color annoColor = new Color(255, 255, 204);

        /// <summary>
        /// Per-instance dirty flag, changed in this class only by requestUpdate and finishedUpdate.
        /// </summary>
        bool doesNeedUpdate = false;
        
        private static object lockHandlers = new object();
        private static List<ScreenshotHandler> handlers = new List<ScreenshotHandler>();
        private static List<BookmarkScene> bookmarks = new List<BookmarkScene>();
        public static int currentbookmarkindex = -1;

        public BookmarkScene()
        {
        }

        public BookmarkScene(string name, Vector3 origin, Vector3 target, Vector3 upv, float fov)
        {
            this.name = name;
            this.origin = origin;
            this.target = target;
            this.upv = upv;
            this.fov_horz_angle = fov;
        }

        /// <summary>
        /// Copies pose, timing, annotation, saveInProposal and the thumbnail reference; the DOF
        /// values are copied into this instance's own settings object, so later edits to the
        /// source's settings do not reach the copy. Filename, annotation texture and the dirty flag
        /// keep their initial values.
        /// </summary>
        public BookmarkScene(BookmarkScene src)
        {
            this.name = src.name;
            this.origin = src.origin;
            this.target = src.target;
            this.upv = src.upv;
            this.fov_horz_angle = src.fov_horz_angle;
            useLocalWaitTime = src.useLocalWaitTime;
            localWaitTime = src.localWaitTime;
            useLocalFlyToTime = src.useLocalFlyToTime;
            localFlyToTime = src.localFlyToTime;
            screenShotThumbnail = src.screenShotThumbnail;
            annotation = src.annotation;
            saveInProposal = src.saveInProposal;
            dofSettings.copy(src.getDOFSettings());
        }

        public DOFEffectSettings getDOFSettings()
        {
            return dofSettings;
        }

        /// <summary>
        /// Stores the passed object itself, so the caller and this bookmark share one settings
        /// instance afterwards.
        /// </summary>
        public void setDOFEffectSettings(DOFEffectSettings dof)
        {
            dofSettings = dof;
        }

        public void requestUpdate()
        {
            doesNeedUpdate = true;
        }

        public bool needsUpdate()
        {
            return doesNeedUpdate;
        }

        public void finishedUpdate()
        {
            doesNeedUpdate = false;
        }

        public bool isAnnoTextureUpdated()
        {
            return annoTextureUpdated;
        }

        public void setName(string newName)
        {
            // A null name is ignored and the previous name kept.
            if (newName != null)
            {
                this.name = newName;
            }
        }

        public string getName()
        {
            return name;
        }

        public void setAnnotation(string newAnnotation)
        {
            if (newAnnotation != null)
            {
                annotation = newAnnotation;
            }

            // Both flags are set even when a null annotation left the text unchanged.
            annoTextureUpdated = false;
            doAnnoRefresh = true;
        }

        public void updateAnnotationTexture(GL gl)
        {
            int anoLength = annotation.Length;

            // Net effect: the texture is dropped only when the text is empty and a texture exists;
            // in every other case it is left as is.
            if (!((anoLength == 0) && (annotationTexture == null)))
            {
                if ((anoLength == 0) && (annotationTexture != null))
                {
                    annotationTexture = null;
                }
            }

            annoTextureUpdated = true;
        }

        /// <summary>
        /// Longer text gets a smaller size: 0–100 characters gives 34, 101–180 gives 30, 181–220
        /// gives 25, 221–280 gives 24, over 280 gives 23; for example 200 characters gives 25.
        /// </summary>
        int getFontsize(int length)
        {
            int fontSize = 34;

            if (length > 280)
            {
                fontSize = 23;
            }
            else if (length > 220)
            {
                fontSize = 24;
            }
            else if (length > 180)
            {
                fontSize = 25;
            }
            else if (length > 100)
            {
                fontSize = 30;
            }

            return fontSize;
        }

        public string getAnnotation()
        {
            return annotation;
        }

        public void setOrigin(Vector3 orig)
        {
            this.origin = orig;
        }

        public void setTarget(Vector3 tar)
        {
            this.target = tar;
        }

        public void setUpv(Vector3 upv)
        {
            this.upv = upv;
        }

        public void setFov(float fov)
        {
            this.fov_horz_angle = fov;
        }

        public Vector3 getOrigin()
        {
            return origin;
        }

        public Vector3 getTarget()
        {
            return target;
        }

        public Vector3 getUp()
        {
            return upv;
        }
        public float getFov()
        {
            return fov_horz_angle;
        }

        public Quaternion getOrientation()
        {
            // Builds a temporary scene object, sets its up and then its forward toward the
            // normalized target-minus-origin direction, reads back the resulting rotation and
            // destroys the object.
            GameObject gameObject = new GameObject();
            Transform transform = gameObject.transform;
            transform.up = this.upv;
            Vector3 objectVector = target - origin;
            objectVector.Normalize();
            transform.forward = objectVector;
            Quaternion orientation = transform.rotation;
            UnityEngine.Object.Destroy(gameObject);
            return orientation;
        }

        public void setWaitTime(float w)
        {
            // Negative wait times become 0; all others are stored unchanged.
            if (w < 0.0f)
            {
                w = 0.0f;
            }
            this.localWaitTime = w;
        }

        public float getWaitTime()
        {
            return this.localWaitTime;
        }

        public void setUseWaitTime(bool use)
        {
            this.useLocalWaitTime = use;
        }

        public bool getUseWaitTime()
        {
            return this.useLocalWaitTime;
        }

        public void setSaveInProposal(bool save)
        {
            this.saveInProposal = save;
        }

        public bool getSaveInProposal()
        {
            return this.saveInProposal;
        }

        public void setFlyToTime(float f)
        {
            // Positive values below 0.1 are raised to 0.1 and negatives become 0, so 0.05 gives
            // 0.1, -2 gives 0, and 0 stays 0.
            if (f < 0.1f && f > 0.0f)
            {
                f = 0.1f;
            }
            else if (f < 0.0f)
            {
                f = 0.0f;
            }
            this.localFlyToTime = f;
        }

        public float getFlyToTime()
        {
            return this.localFlyToTime;
        }

        public void setUseFlyToTime(bool use)
        {
            this.useLocalFlyToTime = use;
        }

        public bool getUseFlyToTime()
        {
            return this.useLocalFlyToTime;
        }

        /// <summary>
        /// Names must match exactly; vectors, field of view and times are compared with tolerance
        /// 0.001. Thumbnail, annotation, DOF settings and saveInProposal are not compared.
        /// otherBookmark must be non-null.
        /// </summary>
        public bool isIdenticalTo(BookmarkScene otherBookmark)
        {
            if (!name.Equals(otherBookmark.name)) return false;

            float ep = 0.001f;

            if (!origin.EpsilonEquals(otherBookmark.origin, ep)) return false;
            if (!target.EpsilonEquals(otherBookmark.target, ep)) return false;
            if (!upv.EpsilonEquals(otherBookmark.upv, ep)) return false;

            // For example 70 and 70.0005 count as equal, but 70 and 70.001 do not, because a
            // difference equal to the tolerance fails.
            if (Mathf.Abs(this.fov_horz_angle - otherBookmark.fov_horz_angle) >= ep) return false;

            if (useLocalWaitTime != otherBookmark.useLocalWaitTime) return false;
            // Wait times are compared only when local wait time is in use on both, since the flags
            // already had to match; the fly-to check below works the same way.
            if (useLocalWaitTime && (Mathf.Abs(this.localWaitTime - otherBookmark.localWaitTime) >= ep)) return false;

            if (useLocalFlyToTime != otherBookmark.useLocalFlyToTime) return false;
            if (useLocalFlyToTime && (Mathf.Abs(this.localFlyToTime - otherBookmark.localFlyToTime) >= ep)) return false;

            return true;
        }


    }
}
