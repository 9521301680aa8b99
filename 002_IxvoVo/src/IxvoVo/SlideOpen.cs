/*
 * Slides an object between its starting local position and a fixed offset over three seconds,
 * easing with a sine curve, and plays an open or close sound when a slide begins. startAnimation
 * begins a slide only while idle and picks the direction from isOpen; Update then moves the object
 * each frame and returns to idle at the end. Start must capture the closed position before any
 * slide, since both endpoints derive from it. Opening sets isOpen and the Open state right away,
 * while closing clears them only when the slide finishes.
 */
using UnityEngine;

namespace IxvoVo
{
    public class SlideOpen : InteractiveObjectBehavior
    {
        public enum AnimatingType { NotAnimating, AnimatingOpen, AnimatingClose };
        /// <summary>
        /// Awake overwrites this each time, so with several SlideOpen objects it refers to the most
        /// recently awakened one.
        /// </summary>
        public static SlideOpen Instance = null;
        public AudioClip OpenSoundClip;
        public AudioClip CloseSoundClip;

        public bool isOpen;
        /// <summary>
        /// Ranges from 0 (closed) to 1 (open) and is written by Update only during a slide.
        /// </summary>
        public float percentOpen;

        public AnimatingType animating = AnimatingType.NotAnimating;

        private float animationStartTime;
        private Vector3 closePosition;
        private Vector3 openPosition;

        /// <summary>
        /// Text is hidden for the whole duration of a slide in either direction.
        /// </summary>
        public override bool shouldShowText()
        {
            if (animating == AnimatingType.NotAnimating)
            {
                return true;
            }

            return false;
        }

        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        private void Start()
        {
            setState(InteractableState.Default);
            closePosition = gameObject.transform.localPosition;
            // The open target is fixed relative to the start position: 0.83 along local z and
            // 0.005 along local x.
            openPosition = gameObject.transform.localPosition + new Vector3(0.005f, 0, 0.83f);
        }

        public void startAnimation()
        {
            // Calls made during a slide are ignored, so a slide cannot reverse partway through.
            if (animating == AnimatingType.NotAnimating)
            {
                if (isOpen)
                {
                    AudioSource audioSource = GetComponent<AudioSource>();

                    audioSource.clip = CloseSoundClip;
                    audioSource.PlayOneShot(CloseSoundClip, 0.25f);
                    animating = AnimatingType.AnimatingClose;
                }
                else
                {
                    AudioSource audioSource = GetComponent<AudioSource>();

                    audioSource.clip = OpenSoundClip;
                    audioSource.PlayOneShot(OpenSoundClip, 0.25f);
                    animating = AnimatingType.AnimatingOpen;
                }

                animationStartTime = Time.time;
            }
        }

        private void Update()
        {
            if (animating == AnimatingType.AnimatingClose)
            {
                float timeSinceAnimationStarted = Time.time - animationStartTime;
                float midAnim = 0;

                if (timeSinceAnimationStarted < 3.0)
                {
                    midAnim = timeSinceAnimationStarted / 3.0f;
                    // Sine easing means the motion is fast at first and slows near the end. At 1.5
                    // s, t = 0.5 and sin(π/4) ≈ 0.707, so a closing door is 70.7% of the way to
                    // closed and percentOpen is about 0.293.
                    midAnim = Mathf.Sin(midAnim * Mathf.PI / 2);
                }
                else
                {
                    midAnim = 1;
                    isOpen = false;

                    setState(InteractableState.Default);

                    animating = AnimatingType.NotAnimating;
                }

                percentOpen = 1.0f - midAnim;

                gameObject.transform.localPosition = closePosition * midAnim + openPosition * (1 - midAnim);
            }
            else if (animating == AnimatingType.AnimatingOpen)
            {
                // These are reassigned on every frame of the opening slide, so the object already
                // counts as open while it is still moving.
                isOpen = true;

                setState(InteractableState.Open);
                float timeSinceAnimationStarted = Time.time - animationStartTime;
                float midAnim = 0;

                if (timeSinceAnimationStarted < 3.0)
                {
                    midAnim = timeSinceAnimationStarted / 3.0f;
                    midAnim = Mathf.Sin(midAnim * Mathf.PI / 2);
                }
                else
                {
                    midAnim = 1;
                    animating = AnimatingType.NotAnimating;
                }

                percentOpen = midAnim;

                gameObject.transform.localPosition = openPosition * midAnim + closePosition * (1 - midAnim);
            }
        }
    }
}
