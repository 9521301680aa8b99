using System.Collections.Generic;
using IxvoVo;
using UnityEngine;

namespace AldeVan
{
    /// <summary>
    /// Slides the camera vertically so that it is level with the center of the selection.
    /// </summary>
    internal class LevelOnEntityAction
    {
        public LevelOnEntityAction()
        {
        }

        public void actionPerformed()
        {
            List<GameObject> entities = EntityManager.Instance.GetSelectedEntities();
            // A null or empty selection leaves the camera untouched.
            if (entities != null && entities.Count > 0)
            {
                Animation flyAnimation = GetLevelAnimation(entities);
                CameraControl.Instance.playBookmarks(flyAnimation, null, null, true, PlayOptions.DEFAULT);

                //update our ideal camera pos for the webui
                List<BookmarkScene> bookmarks = flyAnimation.getBookmarks();
                // The last bookmark is the pose the flight finishes at, which is what the UI gets
                // as the ideal camera.
                BookmarkScene ideal = bookmarks[bookmarks.Count - 1];
                if (Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
                {
                    FloatingHUDUIActions.Instance.SetIdealCamera(ideal.getOrigin(), ideal.getTarget());
                }
            }
        }

        private Animation GetLevelAnimation(List<GameObject> entities)
        {
            GameObject mainCamera = ClientChooser.getMainCamera();
            Transform parentTransform = mainCamera.transform.parent;
            Bounds boundingVolume = GameObjectUtilities.GetBoundingVolumeOfGameObjects(entities);

            Vector3 center = boundingVolume.center;
            // Bookmarks are in the camera parent's local space, so the world center is converted
            // into that space.
            center = parentTransform.InverseTransformPoint(center);

            //we only need to set the y-tilt (axis that points up out of the grid) so we use the up vector of the camera, hence the variables being named 'up'
            Vector3 up = parentTransform.InverseTransformVector(mainCamera.transform.up);
            Animation anim = new Animation();
            float fov = CameraControl.getHorizontalFieldOfView(mainCamera);
            Vector3 mainCamLocalPos = mainCamera.transform.localPosition;

            //we only need to change to camera's Y position
            Vector3 pos = new Vector3(mainCamLocalPos.x, center.y, mainCamLocalPos.z);
            BookmarkScene levelBookmark = new BookmarkScene("finish", pos, center, up, fov);

            anim.copyAndAddBookmark(levelBookmark);
            // The fly-to time is 0.33 s, which is above the 0.1 s floor applied by setFlyToTime.
            anim.setFlyToTime((float)0.33);
            return anim;
        }
    }
}
