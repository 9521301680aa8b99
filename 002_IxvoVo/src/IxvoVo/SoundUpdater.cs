using UnityEngine;
using IxvoVo.Multiplayer;
using static IxvoVo.SlideOpen;

namespace IxvoVo
{
    /// <summary>
    /// Class to update the volume level of the background audio recording in our office delivery experience
    /// based on your proximity to the open office door.  If you're not in any of our 3 conference
    /// rooms, or if you're in any of our three conference rooms and the door is closed, no background ambient noise.
    /// 
    /// If you're in the conference room and the door is open, the background noise is very soft.  If you're
    /// out in the hall, the background noise is still louder.  If you're at the threshold of the door, it's 
    /// at full volume, as if you were standing in the office.
    /// 
    /// </summary>
    public class SoundUpdater : MonoBehaviour
    {
        GameObject roomContainer0;
        GameObject roomContainer1;
        GameObject roomContainer2;

        GameObject moveDoor0;
        GameObject moveDoor1;
        GameObject moveDoor2;

        /// <summary>
        /// -1 means not yet set, 0 outside all rooms, 1 inside a room; volume is only rewritten on
        /// a change, or while the door is animating.
        /// </summary>
        private int isInside = -1;

        // Start is called before the first frame update
        void Start()
        {
            // Each find and GetComponent assumes the named object exists in the scene; a missing
            // one throws here or every frame in Update.
            roomContainer0 = GameObject.Find("RoomContainer0");
            roomCollider0 = roomContainer0.GetComponent<Collider>();
            roomContainer1 = GameObject.Find("RoomContainer1");
            roomCollider1 = roomContainer1.GetComponent<Collider>();
            roomContainer2 = GameObject.Find("RoomContainer2");
            roomCollider2 = roomContainer2.GetComponent<Collider>();

            moveDoor0 = GameObject.Find("MoveDoor0");
            moveDoor1 = GameObject.Find("MoveDoor1");
            moveDoor2 = GameObject.Find("MoveDoor2");

            audioSource = GameObject.Find("Audio Source");
        }

        Collider roomCollider0;
        Collider roomCollider1;
        Collider roomCollider2;

        GameObject audioSource;

        // Update is called once per frame
        void Update()
        {
            var cameraObject = ClientChooser.getMainCamera();
            var cameraTransform = cameraObject.transform;

            Bounds boundsRoom0 = roomCollider0.bounds;
            Bounds boundsRoom1 = roomCollider1.bounds;
            Bounds boundsRoom2 = roomCollider2.bounds;
            if (boundsRoom0.Contains(cameraTransform.position) ||
                boundsRoom1.Contains(cameraTransform.position) ||
                boundsRoom2.Contains(cameraTransform.position))
            {
                SlideOpen slideOpen = null;
                // Rooms are tested in order 0, 1, 2; if bounds overlap, the lower-numbered room's
                // door wins.
                Bounds boundsRoom = roomCollider0.bounds;
                if (boundsRoom.Contains(cameraTransform.position))
                {
                    slideOpen = moveDoor0.GetComponent<SlideOpen>();
                }
                else
                {
                    boundsRoom = roomCollider1.bounds;
                    if (boundsRoom.Contains(cameraTransform.position))
                    {
                        slideOpen = moveDoor1.GetComponent<SlideOpen>();
                    }
                    else
                    {
                        boundsRoom = roomCollider2.bounds;
                        if (boundsRoom.Contains(cameraTransform.position))
                        {
                            slideOpen = moveDoor2.GetComponent<SlideOpen>();
                        }
                    }
                }

                // Once inside and the door is idle, the volume stays fixed until the door moves
                // again, so it tracks the door only while it slides.
                if ((isInside == -1 || isInside == 0 || slideOpen.animating != AnimatingType.NotAnimating))
                {
                    isInside = 1;
                    // Scaled by how open the door is: for example half open gives 0.2 × 0.5 = 0.1,
                    // and a closed door gives 0.
                    audioSource.GetComponent<AudioSource>().volume = .2f * slideOpen.percentOpen;
                    audioSource.GetComponent<AudioSource>().spatialize = true;
                }
            }
            else
            {
                if(isInside == -1 || isInside == 1)
                {
                    isInside = 0;
                    // Outside any room the ambience is non-spatial at a fixed 0.1.
                    audioSource.GetComponent<AudioSource>().volume = .1f;
                    audioSource.GetComponent<AudioSource>().spatialize = false;
                }
            }
        }
    }
}
