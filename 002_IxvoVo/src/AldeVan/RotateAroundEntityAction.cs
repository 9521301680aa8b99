/*
 * Turns the camera 90 degrees about the centre of the selected entities, clockwise or
 * counterclockwise. It builds a two-bookmark animation: a 45-degree pose, then the 90-degree pose,
 * both aimed at the centre of the selection's combined bounds. It plays the animation on
 * CameraControl and, for a directly connected NORMAL_3D client, sends the final pose to the
 * floating HUD as the ideal camera. All positions are computed in the local space of the camera's
 * parent.
 */
using System.Collections.Generic;
using IxvoVo;
using UnityEngine;

namespace AldeVan
{
    public class RotateAroundEntityAction
    {
        public enum RotateAmount
        {
            CLOCKWISE90,
            COUNTERCLOCKWISE90
        };
        /// <summary>
        /// Set once in the constructor; it only picks the sign of the 45- and 90-degree yaw angles.
        /// </summary>
        private RotateAmount mRotation;

        public RotateAroundEntityAction(string displayName, RotateAmount rotation)
        {
            mRotation = rotation;
        }

        public void actionPerformed()
        {
            List<GameObject> entitiesSelected = EntityManager.Instance.GetSelectedEntities();
            // A null or empty selection makes the action do nothing, so no animation plays and no
            // ideal camera is sent.
            if (entitiesSelected != null && entitiesSelected.Count > 0)
            {
                Animation rotateAnimation = getRotateAnimation(entitiesSelected);
                CameraControl.Instance.playBookmarks(rotateAnimation, null, null, true, PlayOptions.DEFAULT);

                //update our ideal camera pos for the webui
                List<BookmarkScene> bookmarks = rotateAnimation.getBookmarks();
                // The last bookmark is the 90-degree pose, where the camera ends up.
                BookmarkScene ideal = bookmarks[bookmarks.Count - 1];
                // The ideal camera is pushed only when both conditions hold; otherwise the HUD
                // keeps its previous value.
                if (Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
                {
                    FloatingHUDUIActions.Instance.SetIdealCamera(ideal.getOrigin(), ideal.getTarget());
                }
            }
        }

        private Animation getRotateAnimation(List<GameObject> entities)
        {
            GameObject mainCamera = ClientChooser.getMainCamera();
            Transform parentTransform = mainCamera.transform.parent;
            Bounds boundingVolume = GameObjectUtilities.GetBoundingVolumeOfGameObjects(entities);

            // ICE-306 we want to rotate locally
            Vector3 center = boundingVolume.center;
            // The bounds come back in world space, so the centre is moved into the camera parent's
            // local space to match transform.localPosition.
            center = parentTransform.InverseTransformPoint(center);
            Vector3 up = parentTransform.InverseTransformVector(mainCamera.transform.up);

            Animation anim = new Animation();
            float fov = CameraControl.getHorizontalFieldOfView(mainCamera);
            Vector3 currentlocalPos = mainCamera.transform.localPosition;
            Vector3 currentToCenter = up;
            // Holds the offset from the camera to the centre; rotating it and subtracting it from
            // the centre swings the camera around the centre at the same distance.
            Vector3 vecPerpToGround = center - currentlocalPos;
            Vector3 newSrcop = Vector3.zero;
            Vector3 newTopop = Vector3.zero;
            Vector3 newSrcop2 = Vector3.zero;
            Vector3 newTopop2 = Vector3.zero;

            //rotate the rest of it now
            if (mRotation == RotateAmount.CLOCKWISE90)
            {
                // Example: with an offset of (0,0,10), a 45-degree yaw about Y gives (7.07,0,7.07)
                // and a 90-degree yaw gives (10,0,0). The camera then ends at centre minus
                // (10,0,0).
                Quaternion verticalRotation = Quaternion.Euler(0f, 45.0f, 0f);
                newSrcop = verticalRotation * vecPerpToGround;
                // The up vector turns by the same yaw so the camera's roll stays consistent with
                // its new heading.
                newTopop = verticalRotation * currentToCenter;

                Quaternion verticalRotation2 = Quaternion.Euler(0f, 90.0f, 0f);
                newSrcop2 = verticalRotation2 * vecPerpToGround;
                newTopop2 = verticalRotation2 * currentToCenter;
            }
            else if (mRotation == RotateAmount.COUNTERCLOCKWISE90)
            {
                Quaternion verticalRotation = Quaternion.Euler(0f, -45.0f, 0f);
                newSrcop = verticalRotation * vecPerpToGround;
                newTopop = verticalRotation * currentToCenter;

                Quaternion verticalRotation2 = Quaternion.Euler(0f, -90.0f, 0f);
                newSrcop2 = verticalRotation2 * vecPerpToGround;
                newTopop2 = verticalRotation2 * currentToCenter;
            }

            // Y rotation leaves the offset's y unchanged, so the camera keeps its height and
            // distance and only moves around the vertical axis.
            Vector3 newLocSrcop = center - newSrcop;
            Vector3 newLocSrcop2 = center - newSrcop2;

            // Both bookmarks target the centre. The 45-degree one gives the flight an intermediate
            // stop on the way to the 90-degree pose.
            BookmarkScene bms = new BookmarkScene("finish", newLocSrcop, center, newTopop, fov);
            BookmarkScene bms2 = new BookmarkScene("finish", newLocSrcop2, center, newTopop2, fov);

            anim.copyAndAddBookmark(bms);
            anim.copyAndAddBookmark(bms2);
            anim.setFlyToTime((float)0.13);
            return anim;
        }
    }
}
