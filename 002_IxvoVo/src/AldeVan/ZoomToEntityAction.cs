using System.Collections;
using IxvoVo;
using UnityEngine;

namespace AldeVan
{
    public class ZoomToEntityAction
    {
        public static readonly Vector3 WORLD_UP = new Vector3(0.0f, 1.0f, 0.0f);

        public ZoomToEntityAction()
        {
        }

        public IEnumerator zoomToCoroutine(ZoomToEntitySettings settings)
        {
            Animation smoothFlight = getSmoothZoomToAnimation(settings);
            CameraControl.Instance.playBookmarks(smoothFlight, null, null, true, PlayOptions.DEFAULT);

            // The flight time is in milliseconds, so 2000 means a 2 s wait before the UI is
            // updated.
            yield return new WaitForSeconds(settings.GetFlightTime3d() / 1000.0f);

            //update our ideal camera pos for the webui
            System.Collections.Generic.List<BookmarkScene> bookmarks = smoothFlight.getBookmarks();
            FloatingHUDUIActions.Instance.Show(bookmarks[bookmarks.Count - 1].getOrigin(), bookmarks[bookmarks.Count - 1].getTarget());

            yield break;
        }

        /*
         * Assume the boundingCube is in the world space
         * Note that we are performing the same transformations on the camera's vectors as on the bounding cube's center and the world-up vector,
         * so they are all implicitly transformed into camera's parent's local space
         */
        protected Animation getSmoothZoomToAnimation(ZoomToEntitySettings settings)
        {
            Bounds boundingCube = settings.GetBounds();
            Vector3 lookVector = settings.GetLookVector();

            Vector3 center = boundingCube.center;
            // Only the height of the box feeds the FOV-based distance.
            float boundingBoxSize = boundingCube.size.y;

            Animation smoothFlight = new Animation();
            GameObject mainCamera = ClientChooser.getMainCamera();
            float fov = CameraControl.getHorizontalFieldOfView(mainCamera);
            Vector3 mainCamLocalPos = mainCamera.transform.localPosition;
            Vector3 mainCamRootPos = mainCamera.transform.localPosition + (mainCamera.transform.forward * settings.GetMinimumViewDistance());
            Vector3 allUp = WORLD_UP;

            if (!settings.ShouldRotateCamera())
            {
                lookVector = mainCamera.transform.forward;
            }

            Vector3 xyLookVector = lookVector;
            //setting lookVector's magnitude to the smallest y-perpendicular distance from the camera to the bounding cube;
            float distance = boundingBoxSize / (2.0f * Mathf.Tan(fov));

            // this error occurs when the camera is positioned too close to the top of the object
            // in this case it looks up, away from the object,
            // so fudge instead and fly close to height when distance is too small
            if (distance < settings.GetMinimumViewDistance())
            {
                distance = settings.GetMinimumViewDistance();
            }

            if (distance < boundingCube.size.x)
            {
                distance = boundingCube.size.x;
            }
            if (distance < boundingCube.size.y)
            {
                distance = boundingCube.size.y;
            }

            // Without rotation, the midpoint looks along the look vector with a vertical slant
            // derived from the peak height.
            Vector3 verticalSlantRatioOrNormal = new Vector3(xyLookVector.x, (-1.0f) * Mathf.Sin(Mathf.Atan(settings.GetFlightPeakHeight() / distance) - fov), xyLookVector.z);
            xyLookVector *= distance;

            BookmarkScene finishScene = new BookmarkScene("finish", new Vector3(center.x - xyLookVector.x, settings.GetEndingFlightHeight(), center.z - xyLookVector.z), center,
                                                                           allUp, fov);
            Vector3 halfwayPoint = new Vector3((mainCamLocalPos[0] + (center.x - xyLookVector.x)) / 2.0f,
                                                                            settings.GetFlightPeakHeight(),
                                                                            (mainCamLocalPos[2] + (center.z - xyLookVector.z)) / 2.0f);
            // Horizontal direction of the camera's forward, projected onto the xz plane.
            Vector3 intermediateToRootVector = new Vector3(mainCamRootPos[0] - mainCamLocalPos[0], 0.0f, mainCamRootPos[2] - mainCamLocalPos[2]);
            intermediateToRootVector = intermediateToRootVector.normalized;

            // When the look direction nearly reverses the camera's heading (dot product below
            // -0.9), the midpoint is pushed sideways by the bump so that the flight does not pass
            // straight through.
            if (Vector3.Dot(intermediateToRootVector, lookVector) < -0.9f)
            {
                Vector3 verticalAvoidanceVector = Vector3.Cross(new Vector3(center.x - mainCamLocalPos.x, 0.0f, center.z - mainCamLocalPos.z), allUp).normalized;
                halfwayPoint.x += verticalAvoidanceVector.x * settings.GetVerticalAvoidanceBump();
                halfwayPoint.z += verticalAvoidanceVector.z * settings.GetVerticalAvoidanceBump();
            }

            if (settings.ShouldRotateCamera())
            {
                Vector3 perpendiculartotop = new Vector3(center.x - halfwayPoint[0], settings.GetEndingFlightHeight() - halfwayPoint[1], center.z - halfwayPoint[2]);
                verticalSlantRatioOrNormal = perpendiculartotop.normalized;
            }

            BookmarkScene intermediateBookmark =
                 new BookmarkScene("midpoint",
                                                   halfwayPoint,
                                                  new Vector3(halfwayPoint[0] + verticalSlantRatioOrNormal[0] * distance,
                                                       halfwayPoint[1] + verticalSlantRatioOrNormal[1] * distance,
                                                       halfwayPoint[2] + verticalSlantRatioOrNormal[2] * distance),
                                                  allUp, fov);

            smoothFlight.copyAndAddBookmark(intermediateBookmark);
            smoothFlight.copyAndAddBookmark(finishScene);

            //arbitrarily set some times for these bookmarks
            smoothFlight.setFlyToTime(settings.GetFlightTime3d() / 2000.0f);

            return smoothFlight;
        }
    }
}
