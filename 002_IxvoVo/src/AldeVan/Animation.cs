using System;
using System.Collections.Generic;
using IxvoVo;
using UnityEngine;
using AldeVan;

namespace AldeVan
{
	/// <summary>
	/// Static state tracks the animation currently selected and playing. Instances hold one
	/// bookmark path.
	/// </summary>
	public class Animation
    {
        public enum PathType
        {
            LINEAR,
            LINEAR_PLUS,
            SPLINE
        };

        public static readonly string PLAY_TYPE = "PLAY";
        public static readonly string STOP_TYPE = "STOP";
        public static readonly string GOTO_TYPE = "GOTO";
        public static readonly string UPDATE_BOOKMARK_TYPE = "UPDB";
        public static readonly string UPDATE_PLAY_OPTIONS = "UPDPO";
        public static readonly string PAUSE_TYPE = "PAUSE";
        public static readonly string SKIP_BACK_TYPE = "SBACK";
        public static readonly string SKIP_FORWARD_TYPE = "SFWD";

        public static int currentDirection = 1;
        /// <summary>
        /// This is set by any instance that starts playing and cleared only through stopPlaying,
        /// not when playback stops on its own.
        /// </summary>
        private static volatile bool atLeastOnePlaying = false;
        public static bool waitTimeUp = false;

        private static Animation m_currentAnimation;
        private static Animation m_previousAnimation;
        public static int tskipindex = 0;
        public static bool tskipped = false;
        public static bool tstopped = false;
        public static bool tplaying = false;
        public static UnityEngine.Object playLock = new UnityEngine.Object();
        public static bool continuePlaying = false;
        internal static volatile bool isPlayingThroughBookmarks = false;
        /**
         * This keeps track of all our animations incase someone wants to play them later
         */
        public static List<Animation> animations = new List<Animation>();

        /// <summary>
        /// These nodes belong to the current animation only and are rebuilt whenever
        /// currentAnimation is set.
        /// </summary>
        private static List<TrackingNode> trackingNodes = new List<TrackingNode>();//TrackingNodes aren't necessarily configured for all Animations, only for the currently selected Animation (may be a previously played Animation, in which case it would need to recalculate this should the user select to edit it)

        public const float DEFAULT_FLY_TO_TIME = 5.0f;//seconds
        public const float DEFAULT_WAIT_TIME = 0.0f;//seconds
        public const PathType DEFAULT_PATH_TYPE = PathType.SPLINE;
        public const bool DEFAULT_USE_FLY_TO_TIME = true;
        public const bool DEFAULT_USE_WAIT_TIME = true;

        public const float SKIP_TO_PREVIOUS_THRESHOLD_SECONDS = 1f;

        private static float totalwaittime = 0;
        public static float waitdelta = 0;

        private class TrackingNode
        {
            public int Index
            {
                get;
                private set;
            }
            //Start value, in seconds, offset from start of animation
            public float StartValue
            {
                get;
                private set;
            }
            public float ActualFlyTime
            {
                get;
                private set;
            }
            public float ActualWaitTime
            {
                get;
                private set;
            }

            public TrackingNode(int index, float startvalue, float actualFlyTime, float actualWaitTime)
            {
                this.Index = index;
                this.StartValue = startvalue;
                this.ActualFlyTime = actualFlyTime;
                this.ActualWaitTime = actualWaitTime;
            }
        }

        public static Animation currentAnimation
        {
            get
            {
                return m_currentAnimation;
            }
            set
            {
                // Saving the previous animation lets RestorePreviousAnimation go back one step.
                // Only one level is kept.
                m_previousAnimation = m_currentAnimation;
                m_currentAnimation = value;

                // Assigning null throws here, because the recalculation reads the animation's
                // bookmarks.
                RecalculateAnimationLength();
            }
        }

        public static float CurrentAnimationLength { get; private set; }

        //so we can tell if we need to refresh the camera
        //if we haven't added a bookmark
        //we know we don't need to update the camera xD
        public bool addedNewBmk = true;

        private string name;
        private List<BookmarkScene> bookmarks = new List<BookmarkScene>();
        private PathType pathType = PathType.SPLINE;
        private float waitTime = 0;
        private float flyToTime = DEFAULT_FLY_TO_TIME;

        private volatile bool isPlayingStatic = false;

        public Animation()
        {
            // The default name comes from the registry count; for example, with 4 registered
            // animations it is "Path 05". Names can repeat.
            name = String.Format("Path {0:00}", animations.Count + 1);
        }

        public Animation(string name)
        {
            this.name = name;
        }

        public int getIndex()
        {
            // Returns -1 when this instance is not in the animations registry. Comparison is by
            // reference.
            int retIndex = -1;
            for (int i = 0; i < animations.Count; i++)
            {
                if (animations[i] == this)
                {
                    retIndex = i;
                    break;
                }
            }
            return retIndex;
        }

        public void setIsPlaying(bool playing)
        {
            lock (this)
            {
                isPlayingStatic = playing;

                if (isPlayingStatic)
                {
                    Animation.atLeastOnePlaying = true;
                }
            }
        }

        public bool isPlaying()
        {
            return isPlayingStatic;
        }

        public static bool isAtLeastOnePlaying()
        {
            return Animation.atLeastOnePlaying;
        }

        public static void stopPlaying()
        {
            Animation.atLeastOnePlaying = false;
        }

        public static void RestorePreviousAnimation()
        {
            // Unlike the setter, this does not update m_previousAnimation. With a null previous
            // animation, the length and tracking nodes keep their old values.
            m_currentAnimation = m_previousAnimation;

            if (m_currentAnimation != null)
            {
                RecalculateAnimationLength();
            }
        }

        public void setUseWaitTime(bool use)
        {
            //the wait time is always used, see getUseWaitTime
        }

        public bool getUseWaitTime()
        {
            return true;
        }

        public PathType getPathType()
        {
            return pathType;
        }

        public void setPathType(PathType type)
        {
            this.pathType = type;
        }

        /// <summary>
        /// Gets the wait time in secs
        /// </summary>
        /// <returns>The wait time.</returns>
        public float getWaitTime()
        {
            return waitTime;
        }

        /// <summary>
        /// Set the wait time in secs
        /// </summary>
        /// <param name="w">W.</param>
        public void setWaitTime(float w)
        {
            if(w < 0) {
                w = 0;
            }
            waitTime = w;
        }

        /// <summary>
        /// deprecated, always true
        /// </summary>
        /// <param name="use">If set to <c>true</c> use.</param>
        public void setUseFlyToTime(bool use)
        {
        }

        /// <summary>
        /// Deprecated. Always returns true
        /// </summary>
        /// <returns><c>true</c>, if use fly to time was gotten, <c>false</c> otherwise.</returns>
        public bool getUseFlyToTime()
        {
            return true;
        }

        /// <summary>
        /// Gets the fly to time in seconds
        /// Not the actual speed - that is calculated elsewhere
        /// And this is _not_ taken from the bookmark..
        /// </summary>
        /// <returns>The fly to time.</returns>
        public float getFlyToTime()
        {
            return flyToTime;
        }

        /// <summary>
        /// Sets the fly to time in seconds. Positive times are at least 0.1, negative ones become 0
        /// </summary>
        /// <param name="f">F.</param>
        public void setFlyToTime(float f)
        {
            // For example, 0.05 becomes 0.1, -2 becomes 0, and 0 stays 0.
            if(0.1 > f && 0 < f)
            {
                f = 0.1f;
            }
            else if(0 > f)
            {
                f = 0;
            }
            this.flyToTime = f;
        }

        public void setName(string newName)
        {
            this.name = newName;
        }

        public string getName()
        {
            return name;
        }

        public List<BookmarkScene> getBookmarks()
        {
            return bookmarks;
        }

        #region Operations On Currently Selected Animation

        public static void RecalculateAnimationLength()
        {
            float runningAnimationLength = 0.0f;

            //tracking node list should only ever contain trackingnodes for the current animation
            trackingNodes.Clear();
            List<BookmarkScene> bookmarks = currentAnimation.getBookmarks();
            for (int i = 0; i < bookmarks.Count; i++)
            {
                BookmarkScene bookmark = bookmarks[i];
                float flightTime = 0.0f;
                float waitTime = 0.0f;
                // The first bookmark has no flight leading to it, so only its wait time counts.
                if (i != 0)
                {
                    if (bookmark.getUseFlyToTime())
                    {
                        flightTime += bookmark.getFlyToTime();
                    }
                    else
                    {
                        flightTime += currentAnimation.getFlyToTime();
                    }
                }

                if (bookmark.getUseWaitTime())
                {
                    waitTime += (float)bookmark.getWaitTime();
                }
                else
                {
                    waitTime += (float)currentAnimation.getWaitTime();
                }
                // StartValue is the total of all earlier flights and waits. For example, with fly
                // time 2 and wait time 1 on every bookmark, three bookmarks start at 0, 1 and 4,
                // and the total length is 7.
                trackingNodes.Add(new TrackingNode(i, runningAnimationLength, flightTime, waitTime));

                runningAnimationLength += flightTime + waitTime;
            }

            CurrentAnimationLength = runningAnimationLength;
        }

        public static float GetCurrentAnimationTime()
        {
            // Returns 0 when stopped, or when neither playing nor paused.
            if(tstopped || (!tplaying && !CameraControl.isPaused()))
            {
                return 0.0f;
            }
            float timeOffset = 0.0f;
            List<BookmarkScene> bookmarks = currentAnimation.getBookmarks();
            int currentIndex = BookmarkScene.currentbookmarkindex;
            if(CameraControl.currentDirection == 1)
            {
                //Forward
                if (currentIndex == 0)
                {
                    // This would mean it's flying to bookmark 0, which it should never be doing
                    timeOffset = 0.0f;
                }
                else if (currentIndex >= trackingNodes.Count)
                {
                    // This would mean it was done flying along this path, but waiting at the end
                    timeOffset = CurrentAnimationLength;
                }
                else
                {
                    timeOffset = trackingNodes[currentIndex].StartValue + CameraControl.CurrentFlightElapsedSeconds + waitdelta;
                }
            }
            else
            {
                // Reverse
                timeOffset = 0.0f;

                // Going in reverse, the time is measured back from the last node. For example,
                // with starts 0, 1 and 4 and index 0, the offset begins at 4 - 1 = 3.
                if (currentIndex < bookmarks.Count - 1)
                {
                    timeOffset = trackingNodes[bookmarks.Count - 1].StartValue - trackingNodes[currentIndex + 1].StartValue;
                    timeOffset += CameraControl.CurrentFlightElapsedSeconds + waitdelta;
                }
            }
            return timeOffset;
        }

        #endregion

        /// <summary>
        /// Names and the static state are not compared. Bookmarks are compared pairwise, in order.
        /// </summary>
        public bool isIdenticalTo(Animation otherAnimation)
        {
            if (this.pathType != otherAnimation.pathType)
            {
                return false;
            }

            if (this.waitTime != otherAnimation.waitTime)
            {
                return false;
            }

            if (this.flyToTime != otherAnimation.flyToTime)
            {
                return false;
            }

            if (this.bookmarks.Count != otherAnimation.bookmarks.Count)
            {
                return false;
            }

            for (int i = 0; i < this.bookmarks.Count; i++)
            {
                BookmarkScene myBookmark = this.bookmarks[i];
                BookmarkScene theirBookmark = otherAnimation.bookmarks[i];

                if (!myBookmark.isIdenticalTo(theirBookmark))
                {
                    return false;
                }
            }

            return true;
        }

        #region Command Dispatchers

        public void copyAndAddBookmark(BookmarkScene bookmark)
		{
			// The stored copy means that later changes to the caller's bookmark do not affect this
			// animation.
			BookmarkScene newBmk = new BookmarkScene(bookmark);
			bookmarks.Add(newBmk);
			addedNewBmk = true;
		}
        #endregion

        public static int skipIfShould(int i, BookmarkScene b, List<BookmarkScene> bookmarks, CameraControl cam, bool flying)
        {
            if (CameraControl.inSkipState && !tstopped)
            { //so if we are in a skip state and the animation hasn't stopped, we do our thing
                // boundary checking for our indices
                if (CameraControl.toBackSkip)
                {
                    i--;
                    // Within the first second of a leg, a back skip goes back one more bookmark,
                    // to the previous stop rather than the start of the current leg.
                    if (cam.getElapsedSecsAtSkip() < SKIP_TO_PREVIOUS_THRESHOLD_SECONDS)
                    {
                        i--;
                    }
                    if (i < 0)
                    {//wrap
                        // A single wrap handles indices down to -Count. For example, with 3
                        // bookmarks, -2 becomes 1.
                        i += bookmarks.Count;
                    }
                }
                else
                {
                    if (flying)//we can't skip forward while flight, makes the smooth thang really jerky...
                    {
                        Debug.Log("Camera is flying. Help it forward.");
                    }
                    else
                    {
                        // A forward skip past the last bookmark wraps round to the first.
                        if (i == bookmarks.Count - 1)
                        {
                            i = 0;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                //set our references
                //now the camera will force itself to be inline
                //unless ofcourse we are flying (then it has to finish first)

                BookmarkScene.currentbookmarkindex = i;
                // The wait progress is reset so that the time at the new bookmark starts cleanly.
                waitdelta = 0.0f;
                Debug.Log("skipping to bookmark#: " + i);
                b = bookmarks[i];
                // The camera jumps straight to the target bookmark with no flight.
                CameraControl.setCameraValues(cam.gameObject, b.getOrigin(), b.getTarget(), b.getUp(), b.getFov());
                Debug.Log("Cam has been set at skip position");
                cam.showAnnotation(b.getAnnotation(), false);
                // The skip is consumed here, so each request moves the camera only once.
                CameraControl.inSkipState = false;

                tskipindex = i;
                tskipped = true;
            }
            return i;
        }

		#region: Permissions
		public class RestrictedPlayPermissions
		{
			private float flyToTime;

			public RestrictedPlayPermissions(float flyToTime)
			{
				this.flyToTime = flyToTime;
			}

			public void setFlyToTime(float flyToTime)
			{
				this.flyToTime = flyToTime;
			}

			public float getFlyToTime()
			{
				return flyToTime;
			}
		}


        #endregion

        public static bool isPlayingBookmarks() {
            return isPlayingThroughBookmarks;
        }
        public static bool isContinuePlaying() {
            return continuePlaying;
        }
    }
}
