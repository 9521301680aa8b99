/*
 * Flies the main camera between saved bookmark viewpoints, blending position, look target, up
 * vector, field of view and depth of field on every frame, and lets UI code pause, stop, skip or
 * jump straight to one bookmark. playBookmarks starts the playBookmarksCore coroutine, which walks
 * the bookmark list forward, backward, repeating or ping-ponging. For each segment it starts one
 * goTo coroutine, waits for the shared isGoingTo flag to drop, then holds for the bookmark's wait
 * time. Play, pause, stop and skip talk to each other only through static flags guarded by
 * playStateLock and Animation.playLock, so a second play is refused while one is running. In video
 * recorder mode, time advances by TickFrameSeconds for each captured frame instead of following
 * real time, and scene paths, animators and video players are stepped by hand so every frame
 * matches the recording clock. Bookmark fields of view are horizontal angles, converted to Unity's
 * vertical angle using the screen size without UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxvoVo;
using AldeVan;
using Jacovone;
using UMP;
using UnigineApp.Messaging.Command.Invoker;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Video;

namespace AldeVan
{
    /// <summary>
    /// Expects to sit on a GameObject that has a Camera component and a parent transform. Flights
    /// are computed in the parent's local space, playBookmarksCore reads this object's own Camera,
    /// and OnPreRender is only called on camera objects.
    /// </summary>
    public class CameraControl : MonoBehaviour
    {
    
        /// <summary>
        /// Set in Awake so static members such as setCurrentBookmarkSpy can reach the live
        /// component; if several instances exist, the last one to wake wins.
        /// </summary>
        public static CameraControl Instance;
        /// <summary>
        /// Raised by the skip buttons during play; goTo breaks out of its flight loop on the next
        /// frame when it sees this, and stopBookmarksCore lowers it.
        /// </summary>
        internal static bool inSkipState;
        /// <summary>
        /// A back skip during forward play and a forward skip during reverse play both store true,
        /// so true always pairs with moving toward the start of the list, whichever button was
        /// pressed.
        /// </summary>
        internal static bool toBackSkip;
        /// <summary>
        /// The bookmark the camera last landed on exactly. goTo sets it to null when each flight
        /// begins and to the destination only when the flight ends without a skip, pause or stop,
        /// so it is null whenever the camera sits between bookmarks.
        /// </summary>
        private static BookmarkScene currentbookmarkspy;

        //CAREFUL: these must always be held in a "lock" because of the potential for multithreaded access.
        private static volatile bool isCorrecting = false;
        /// <summary>
        /// Raised by playBookmarksCore when it claims playback and lowered in its finally block;
        /// while it is raised, goTo calls that do not come from play exit at once.
        /// </summary>
        private static volatile bool playHasLock = false;
        /// <summary>
        /// True while a goTo flight runs. playBookmarksCore polls it each frame to learn that a
        /// segment is done, and a direct goTo first stops and waits out any flight that still has
        /// it set.
        /// </summary>
        private static volatile bool isGoingTo = false;
        /// <summary>
        /// Raised by stopCurrentFlyingThenContinue to end the running flight early; a flight ended
        /// this way does not snap to its destination or set the current bookmark.
        /// </summary>
        private static volatile bool pleaseStop = false;
        /// <summary>
        /// Raised by pause and lowered by unpause or clearPauseState; the flight loop saves its
        /// source values and exits when it sees it, and the bookmark loop idles while it stays set.
        /// </summary>
        private static volatile bool inPauseState = false;
        /// <summary>
        /// Raised by stopState only while bookmarks play or a flight runs and no post-play
        /// correction is under way; the flight loop treats it like a pause and exits.
        /// </summary>
        private static volatile bool inStopState = false;
        /// <summary>
        /// Raised when pause is released. The next goTo then starts from the saved pause values and
        /// elapsed time and lowers it again, and playBookmarksCore reads it to replay the
        /// interrupted segment.
        /// </summary>
        private static volatile bool inPauseReleaseState = false;
        /// <summary>
        /// Lock object used only by stopCurrentFlyingThenContinue.
        /// </summary>
        private static object waitObject = new object();
    
        /// <summary>
        /// +1 walks the bookmark list toward higher indices, -1 toward lower ones.
        /// playBookmarksCore sets it at the start of play and flips it between passes for
        /// ping-pong, and the skip methods read it to pick a list direction.
        /// </summary>
        public static int currentDirection = 1;
        /// <summary>
        /// Guards the pause, stop and release flags as a group, so pause and release are always
        /// changed together and a stop is not raised halfway through a pause change.
        /// </summary>
        internal static object playStateLock = new object();

        /// <summary>
        /// These six arrays are filled by startVideoRecording from the scene and emptied to null by
        /// finishVideoRecording. A null iceScapesAnimationPaths is how
        /// playAnimationsForVideoCapture knows recording has not started yet.
        /// </summary>
        private Jacovone.PathMagic[] iceScapesAnimationPaths;
        private Jacovone.PathMagicAnimator[] iceScapesAnimatorPaths;
        private Animator[] iceScapesAnimations;
        private Animator[] entityAnimators;
        private UnityEngine.Video.VideoPlayer[] videoPlayers;
        private UMP.UniversalMediaPlayer[] mediaPlayers;
        /// <summary>
        /// Seconds of recorded video so far. It grows by TickFrameSeconds for each captured frame,
        /// and animators and video players are set from it so the scene shown matches the frame
        /// being captured.
        /// </summary>
        private double videoPlayerTime;
        /// <summary>
        /// Id given to the next scheduled frame capture; reset to 0 when recording starts, so
        /// frames are numbered from 0.
        /// </summary>
        private int videoFrameCounter = 0;

        // State stored when a flight is paused
        private Vector3 pauseOrigin;
        /// <summary>
        /// These hold the flight's source values rather than the camera's pose at the moment of
        /// pausing, so a resumed flight follows the same path as before.
        /// </summary>
        private Vector3 pauseTarget;
        private Vector3 pauseUpv;
        private float pauseFov;
        private bool pauseDOFEnabled;
        private float pauseDOFfocalPlane;
        private float pauseDOFshallowDeepFactor;
        /// <summary>
        /// Seconds already flown when the pause happened; goTo takes it off the resumed start time
        /// so progress carries on from the same point on the curve.
        /// </summary>
        private float pauseSecsElapsed;

        // User-setable play options
        public static IxvoVo.PlayOptions playOptions { get; private set; }
        public static IxvoVo.PlayOptions icePlayOptions { get; set; }
        /// <summary>
        /// Simulated seconds per video frame in recorder mode. Both the flight loop and the wait
        /// loop add it to their clock once for each acquired screenshot, so the recording advances
        /// by frames rather than by real time.
        /// </summary>
        public static double TickFrameSeconds { get; set; }
        /// <summary>
        /// Pixel size of each captured video frame, passed to the screenshot request in
        /// scheduleVideoFrameCapture.
        /// </summary>
        public int VideoFrameWidth { get; set; }
        public int VideoFrameHeight { get; set; }
        public string VideoFrameOutputFolder { get; set; }
        /// <summary>
        /// Publishes this component as Instance before any Start method runs.
        /// </summary>
        public void Awake()
        {
            Instance = this;
        }

        void Start()
        {
        }

        /// <summary>
        /// In recorder mode the entity animators are pinned to videoPlayerTime here and again in
        /// LateUpdate, so Unity's own animation step cannot move them away from the captured frame
        /// time; outside recorder mode the call does nothing.
        /// </summary>
        void Update()
        {
            setEntityAnimatorsTime();
        }

        /// <summary>
        /// Video player time is reset here and in OnPreRender, so it is set again just before the
        /// camera renders.
        /// </summary>
        void FixedUpdate()
        {
            setEntityVideoPlayersTime();
        }

        void LateUpdate()
        {
            setAnimatorsAndVideosTime();
        }

        /// <summary>
        /// Runs only because this component sits on a camera object; it sets video time one last
        /// time before the frame is drawn.
        /// </summary>
        void OnPreRender()
        {
            setEntityVideoPlayersTime();
        }

        /// <summary>
        /// Used as the LateUpdate hook and at the end of each manual animation step during
        /// recording.
        /// </summary>
        void setAnimatorsAndVideosTime()
        {
            if (SettingsManager.Instance.VideoRecorderModeActive)
            {
                setEntityAnimatorsTime();
                setEntityVideoPlayersTime();
            }
        }

        /// <summary>
        /// Wraps the recording clock into each clip's length. For example, with videoPlayerTime at
        /// 12.5 s and a 5 s clip, a VideoPlayer is set to 2.5 s. Does nothing outside recorder mode
        /// or before the player arrays have been filled.
        /// </summary>
        void setEntityVideoPlayersTime()
        {
            if (SettingsManager.Instance.VideoRecorderModeActive)
            {
                if (videoPlayers != null)
                {
                    foreach (VideoPlayer vp in videoPlayers)
                    {
                        vp.time = (float)(this.videoPlayerTime % vp.length);
                    }
                }
                if (mediaPlayers != null)
                {
                    foreach (UniversalMediaPlayer ump in mediaPlayers)
                    {
                        // UniversalMediaPlayer works in whole milliseconds, so the clock is
                        // rounded to the nearest millisecond before the modulo: 12.5 s gives 12500
                        // ms, and modulo a 5000 ms length that gives 2500 ms.
                        ump.Time = (long)(this.videoPlayerTime * 1000 + 0.5) % ump.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Seeks every entity animator to videoPlayerTime, in seconds, through PlayInFixedTime, so
        /// each pose depends only on the recording clock and not on frame timing.
        /// </summary>
        void setEntityAnimatorsTime()
        {
            if (SettingsManager.Instance.VideoRecorderModeActive)
            {
                if (entityAnimators != null)
                {
                    foreach (Animator entityAnimator in entityAnimators)
                    {
                        entityAnimator.PlayInFixedTime(0, -1, (float)this.videoPlayerTime);
                    }
                }
            }
        }

        /// <summary>
        /// Packs the main camera's pose into a create-bookmark command: position in the parent's
        /// local space, forward and up as parent-local directions, horizontal fov, and three DOF
        /// values. Does nothing when no CreateBookmarkCommandInvoker is registered; name may be
        /// null.
        /// </summary>
        public static void SendCameraPositionToCaptureBookmarkScene(string name = null)
        {
            CreateBookmarkCommandInvoker ss = (CreateBookmarkCommandInvoker)ConnectionManager.Instance.getCommand(typeof(CreateBookmarkCommandInvoker));

            if (ss != null)
            {
                var mainCamera = ClientChooser.getMainCamera();
                Vector3 dir = mainCamera.transform.localPosition;
                // Forward and up are turned into parent-local directions, so the stored bookmark
                // does not depend on where the parent sits in the world.
                Vector3 target = mainCamera.transform.parent.transform.InverseTransformDirection(mainCamera.transform.forward);
                Vector3 up = mainCamera.transform.parent.transform.InverseTransformDirection(mainCamera.transform.up);
                float fov = getHorizontalFieldOfView(mainCamera.GetComponent<Camera>().fieldOfView);
                // All three vectors have their z negated before sending; updateBookmark applies
                // the same change to stored bookmarks.
                convertToICE(ref dir);
                convertToICE(ref target);
                convertToICE(ref up);
                float[] DOFValues = new float[3];
                DepthOfField dofSettings = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<DepthOfField>();
                // The enabled flag travels as 1 or 0 in the float array, alongside the focus
                // distance and the shallow-deep factor.
                DOFValues[0] = dofSettings.enabled.value ? 1 : 0;
                DOFValues[1] = (float)dofSettings.focusDistance * Assets.IxvoVo.Scripts.Utilities.ConversionUtilities.METERS_TO_INCHES; //distance from camera to UFOV plane, in inches.
                DOFValues[2] = DOFEffectSettings.focalLengthToShallowDeepFactor((float)dofSettings.focalLength) * 1; //The shallow factor in [0,1], where 0 = no blur nothing) and 1 = maximum blur. Focal length 0 = shallow; 1 = deep.

                ss.createBookmark("create", "", name, dir, up, target, fov, DOFValues);
            }
        }

        /// <summary>
        /// Negates z in place through ref; applying it twice gives back the original vector.
        /// </summary>
        private static void convertToICE(ref Vector3 pos)
        {
            pos.z = -pos.z;
        }

        /// <summary>
        /// Seconds into the current flight at which its last frame ran; goTo resets it to 0 at the
        /// start of every flight.
        /// </summary>
        internal double getElapsedSecsAtSkip()
        {
            return elapsedSecsAtSkip;
        }

        /// <summary>
        /// A null annotation leaves the current text as it is. When called from play, the
        /// SHOW_ANNOTATIONS option can suppress it, while direct flights and bookmark edits always
        /// show it.
        /// </summary>
        internal void showAnnotation(string annotation, bool calledFromPlay)
        {
            if (annotation == null) return;
            if (calledFromPlay && !playOptions.SHOW_ANNOTATIONS) return;
            ZENBEVIO.UI.DesktopUI.Instance.AnnotationText.text = annotation;
        }

        /// <summary>
        /// Also called from inside playStateLock by the pause methods; C# locks are re-entrant on
        /// the same thread, so this does not block there.
        /// </summary>
        internal static void clearStopState()
        {
            lock (playStateLock)
            {
                inStopState = false;
            }
        }

        internal static void clearPauseState()
        {
            lock (playStateLock)
            {
                inPauseState = false;
                inPauseReleaseState = false;
            }
        }

        /// <summary>
        /// Not atomic by itself; playBookmarksCore calls it inside Animation.playLock right after
        /// checking playLocked, which makes the check and the claim a single step.
        /// </summary>
        internal static void playLockAcquire()
        {
            playHasLock = true;
        }

        internal static void playLockFree()
        {
            playHasLock = false;
        }

        internal static bool playLocked()
        {
            return playHasLock;
        }

        internal static bool getIsGoingTo()
        {
            return isGoingTo;
        }

        /// <summary>
        /// Runs the stop sequence as a coroutine on this component.
        /// </summary>
        public void stopBookmarks()
        {
            StartCoroutine(stopBookmarksCore());
        }

        /// <summary>
        /// Order matters: the skip and playing flags are cleared first, then continuePlaying is
        /// dropped under Animation.playLock so the bookmark loop ends, and stopState raises
        /// inStopState so a flight in progress breaks out on its next frame. The coroutine finishes
        /// in the frame it starts.
        /// </summary>
        internal IEnumerator stopBookmarksCore()
        {
            inSkipState = false;
            Animation.tplaying = false;
            Animation.tstopped = true;
            Animation.stopPlaying();
            lock (Animation.playLock)
            {
                Animation.continuePlaying = false;
                stopState();
            }
            yield break;
        }

        /// <summary>
        /// Raises the stop flag only when something is playing or flying. During the post-play roll
        /// correction (isCorrecting) the request is ignored, so the correction flight keeps
        /// running.
        /// </summary>
        public static void stopState()
        {
            lock (playStateLock)
            {
                if (Animation.isPlayingBookmarks() || getIsGoingTo())
                {
                    if (!isCorrecting)
                    {
                        inStopState = true;
                    }
                }
            }
        }

        /// <summary>
        /// Acts as a toggle: pressing while paused marks play as running and resumes through
        /// unPausePressed; otherwise it marks play as not running but not stopped, and enters
        /// pause.
        /// </summary>
        public static void pausePressed()
        {
            if (isPaused())
            {
                Animation.tplaying = true;
                Animation.tstopped = false;
                unPausePressed();
                return;
            }
            Animation.tplaying = false;
            Animation.tstopped = false;
            pausePressedUpdateStates();
        }

        /// <summary>
        /// Raises the release state rather than only clearing pause, so the next flight starts from
        /// the stored pause values and playBookmarksCore replays the interrupted segment; a stale
        /// stop is cleared as well.
        /// </summary>
        public static void unPausePressed()
        {
            lock (playStateLock)
            {
                inPauseReleaseState = true;
                inPauseState = false;
                clearStopState();
            }
        }

        /// <summary>
        /// Entering pause lowers any pending release and clears stop, so a stop pressed earlier
        /// cannot end the paused play.
        /// </summary>
        public static void pausePressedUpdateStates()
        {
            lock (playStateLock)
            {
                inPauseState = true;
                inPauseReleaseState = false;
                clearStopState();
            }
        }

        /// <summary>
        /// Ignored once play has stopped; otherwise raises inSkipState, which makes the running
        /// flight break out on its next frame.
        /// </summary>
        public void BackSkipDuringPlay()
        {
            if (!Animation.tstopped)
            {
                if(currentDirection == 1)
                    toBackSkip = true;
                else
                    toBackSkip = false;
                inSkipState = true;
            }
        }

        /// <summary>
        /// Mirror of BackSkipDuringPlay with the direction flag the other way round.
        /// </summary>
        public void ForwardSkipDuringPlay()
        {
            if (!Animation.tstopped)
            {
                if (currentDirection == 1)
                    toBackSkip = false;
                else
                    toBackSkip = true;
                inSkipState = true;
            }
        }

        /// <summary>
        /// When Camera.main is null (which IsMinimized treats as minimized) no flight happens: the
        /// main camera is set straight to the last bookmark's pose, if there is one. A null
        /// animation reuses the current one, and a non-null one becomes current. While paused, the
        /// call acts as the resume button instead of starting a new play, and an empty bookmark
        /// list starts nothing.
        /// </summary>
        public void playBookmarks(Animation animation, BookmarkScene bookmark, Animation.RestrictedPlayPermissions restrictedPermissions, bool restorePrevious, IxvoVo.PlayOptions playOptions)
        {
            if (IsMinimized())
            {
                List<BookmarkScene> bookmarks = animation.getBookmarks();
                if (bookmarks.Count > 0)
                {
                    BookmarkScene lastBookmark = bookmarks[bookmarks.Count - 1];
                    CameraControl.setCameraValues(ClientChooser.getMainCamera(),
                        lastBookmark.getOrigin(),
                        lastBookmark.getTarget(),
                        lastBookmark.getUp(),
                        lastBookmark.getFov());
                }
                return;
            }
            MoveCamera.Instance.RotatingAroundEntity = false;
            // Stored in the static field so findCurveControlPoints and showAnnotation read the
            // options of this play.
            CameraControl.playOptions = playOptions;

            if (animation != null)
            {
                Animation.currentAnimation = animation;
            }
            else
            {
                animation = Animation.currentAnimation;
            }

            if (animation != null)
            {
                if (!isPaused())
                {
                    if (animation.getBookmarks().Count > 0)
                    {
                        //Focus the window before starting play
                        SettingsManager.Instance.bringWindowToForeground();

                        Animation.tplaying = true;
                        Animation.tstopped = false;
                        StartCoroutine(playBookmarksCore(animation, bookmark, restrictedPermissions, restorePrevious));
                    }
                }
                else
                {
                    pausePressed();
                }
            }
        }

        /// <summary>
        /// Camera.main is null when no enabled camera tagged MainCamera exists, and that is the
        /// only test used here.
        /// </summary>
        private static bool IsMinimized()
        {
            return Camera.main == null;
        }

        /// <summary>
        /// The annotation is copied and shown at once only when the edited bookmark is the one the
        /// camera currently rests on.
        /// </summary>
        internal void UpdateBookmark(BookmarkScene bookmark)
        {
            if ((CompareBookmarkToSpy(bookmark, currentbookmarkspy)))
            {
                currentbookmarkspy.setAnnotation(bookmark.getAnnotation());
                showAnnotation(bookmark.getAnnotation(), false);
            }
        }

        /// <summary>
        /// Matches by name, origin and target. Unity's Vector3 == allows a tiny tolerance, so very
        /// small float differences still count as equal; a null spy never matches.
        /// </summary>
        private bool CompareBookmarkToSpy(BookmarkScene bookmark, BookmarkScene currentbookmarkspy)
        {
            if (currentbookmarkspy == null)
                return false;
            return bookmark.getName().Equals(currentbookmarkspy.getName()) && bookmark.getOrigin() == currentbookmarkspy.getOrigin() && bookmark.getTarget() == currentbookmarkspy.getTarget();
        }

        private IEnumerator playBookmarksCore(Animation animation, BookmarkScene bookmark, Animation.RestrictedPlayPermissions restrictedPermissions, bool restorePrevious)
        {
            //Use lock to allow one playback of animation and wait for stop/pause state to clear
            bool result = false;

            //
            //This is a small section of code that must be atomic.  C++ likes to use InterlockedOr and InterlockedAnd for this,
            //but C# can use the lock block.  Note that only a single instance of this code execution can be inside the lock block.
            //
            lock (Animation.playLock)
            {
                // A second play while one is running returns without changing anything. Otherwise
                // all the play flags are claimed under the same lock, so two coroutines cannot
                // both pass this check.
                if (Animation.continuePlaying || Animation.isPlayingBookmarks() || playLocked())
                {
                    result = true;
                }
                else
                {
                    Animation.isPlayingThroughBookmarks = true;
                    Animation.continuePlaying = true;
                    playLockAcquire();
                    // A stop or pause left over from before this play would otherwise end its
                    // first flight at once.
                    clearStopState();
                    clearPauseState();
                }
            }

            if (result == true)
            {
                yield break;
            }

            animation.setIsPlaying(true);

            try
            {
                CameraControlUIActions.Instance.Hide();
                List <BookmarkScene> bookmarks = animation.getBookmarks();

                // The start index defaults to 0, and a given bookmark is looked up by reference.
                // In reverse, the last index is used only when no bookmark was given; a given
                // bookmark that is not in the list leaves index 0, so that pass flies only
                // bookmark 0.
                int bookmarkIndex = 0;

                if (bookmark != null)
                {
                    for (int i = 0; i < bookmarks.Count; i++)
                    {
                        if (bookmarks[i] == bookmark)
                        {
                            bookmarkIndex = i;
                            break;
                        }
                    }
                }

                // Marks that one full pass has run; with PING_PONG but without REPEAT, play ends
                // after the second pass, which gives one trip there and back.
                bool done_once = false;

                currentDirection = 1;

                if (playOptions.REVERSE)
                {
                    currentDirection = -1;
                    if (bookmark == null)
                    {
                        bookmarkIndex = bookmarks.Count - 1;
                    }
                }

                Camera cam = GetComponent<Camera>();

                // True until the first segment has ended or been skipped; while it holds, goTo
                // starts the spline from the camera's own pose instead of from earlier bookmarks.
                bool firstSegment = true;
                // The up vector, in parent space, that each flight starts from; after a segment
                // begins, it is replaced by that bookmark's up.
                Vector3 curUp = transform.parent.transform.InverseTransformDirection(transform.up);
                Quaternion prevCamRot = cam.transform.rotation;

                // Seconds a flight ran past its duration. It is passed as goTo's
                // timeOffsetNanoseconds, which is subtracted from the start time, so the next
                // flight begins that far in. For example, a 2 s flight whose last frame lands at
                // 2.03 s passes 0.03 on.
                float excessSeconds = 0;

                //
                //Main loop over bookmarks
                //
                while (Animation.continuePlaying && bookmarks.Count > 0)
                {
                    // Read again at the start of every pass, so bookmarks added or removed between
                    // passes are picked up.
                    bookmarks = animation.getBookmarks();

                    int i = bookmarkIndex;

                    // Walks from bookmarkIndex in currentDirection until the list end or until
                    // continuePlaying drops; skips and the pause replay below also move the loop
                    // variable.
                    for (;
                        (
                            (currentDirection > 0 && Animation.continuePlaying && i < bookmarks.Count)
                            || (currentDirection < 0 && (Animation.continuePlaying && i >= 0))
                        );
                        i = i + currentDirection
                        )
                    {
                        BookmarkScene curBookmark = bookmarks[i];
                        // The static index is published before the flight begins, so code outside
                        // this loop can tell which bookmark is being flown to.
                        BookmarkScene.currentbookmarkindex = i;
                        Animation.waitdelta = 0;
                        float animFlyToTime = animation.getFlyToTime();
                        float animWaitTime = animation.getWaitTime();
                        Animation.PathType animPathType = animation.getPathType();

                        // Control points are chosen with the animation's own settings before any
                        // restriction overrides time and path type. Under a restriction the path
                        // becomes LINEAR, and goTo then uses only the destination in slot 2.
                        BookmarkScene[] bookmarkList = findCurveControlPoints(bookmarks, currentDirection, i, animFlyToTime, animWaitTime, animPathType);

                        // Restricted play flies every segment in one fixed time, with no wait and
                        // along straight lines.
                        if (restrictedPermissions != null)
                        {
                            animFlyToTime = restrictedPermissions.getFlyToTime();
                            animWaitTime = 0f;
                            animPathType = Animation.PathType.LINEAR;
                        }

                        // StartCoroutine runs goTo without pause up to its first yield, and
                        // isGoingTo is set before that point, so the poll below cannot see a stale
                        // false. A flight that snaps without yielding has already cleared it.
                        StartCoroutine(goTo(animFlyToTime, animWaitTime, bookmarkList, curUp, true, false, firstSegment, animPathType, excessSeconds, restrictedPermissions));

                        curUp.x = curBookmark.getUp()[0];
                        curUp.y = curBookmark.getUp()[1];
                        curUp.z = curBookmark.getUp()[2];

                        while (getIsGoingTo())
                        {
                            yield return null;
                        }

                        // Read once the flight is over, to pass its overshoot on to the next
                        // segment.
                        excessSeconds = getExcessGoToTime();

                        bool didPause = false;
                        int prevBookmarkIndex = i;
                        // A changed index means a skip was taken during the flight; the bookmark
                        // and up vector are then taken from the new index.
                        i = Animation.skipIfShould(i, curBookmark, bookmarks, this, true);
                        if (prevBookmarkIndex != i)
                        {
                            curBookmark = postSkipCleanup(i, prevBookmarkIndex, bookmarks, curBookmark, ref curUp, "Flying");
                            firstSegment = false;
                        }

                        prevBookmarkIndex = i;
                        bool didSkip = false;

                        // Polls every 20 ms of real time while paused, so a skip made during the
                        // pause moves the index at once while the camera stays where the flight
                        // stopped.
                        while (Animation.continuePlaying && isPaused())
                        {
                            i = Animation.skipIfShould(i, curBookmark, bookmarks, this, false);
                            if (prevBookmarkIndex != i)
                            {
                                curBookmark = postSkipCleanup(i, prevBookmarkIndex, bookmarks, curBookmark, ref curUp, "Paused");
                                firstSegment = false;
                                prevBookmarkIndex = i;
                                didSkip = true;
                            }
                            didPause = true;
                            yield return new WaitForSecondsRealtime(0.02f);
                        }

                        // After a pause: if a skip happened during it, the pause is simply cleared
                        // and play goes on from the new index. If unpause was pressed, the index
                        // is stepped back so the for-loop step lands on the same bookmark again,
                        // for example i = 3 with direction 1 becomes 2, then 3, and the
                        // interrupted flight resumes from the saved pause state.
                        if (Animation.continuePlaying && didPause)
                        {
                            if (didSkip)
                            {
                                clearPauseState();
                            }
                            else if (isUnPausedJustPressed())
                            {
                                i -= currentDirection;
                                continue;
                            }
                        }

                        if (Animation.continuePlaying)
                        {
                            firstSegment = false;
                            float waitTime = animation.getWaitTime();

                            // A bookmark's own wait time wins over the animation's, except under
                            // restricted permissions.
                            if ((restrictedPermissions == null) && curBookmark.getUseWaitTime())
                            {
                                waitTime = curBookmark.getWaitTime();
                            }
                            float waittime = waitTime;
                            double prevtime = 0;
                            // A zero wait marks the wait as over before the loop, so no frame is
                            // spent waiting.
                            if (waittime == 0)
                            {
                                Animation.waitTimeUp = true;
                            }

                            // The recorder-mode clock for this wait. It starts at real time but
                            // then moves only by TickFrameSeconds per captured frame.
                            double tickTime = Time.realtimeSinceStartup;

                            // In recorder mode, time moves only when a screenshot has been
                            // acquired, so a wait lasts a fixed number of frames rather than real
                            // seconds. For example, a 1 s wait at 1/30 s per tick covers about 30
                            // captured frames.
                            while (!Animation.waitTimeUp)
                            {
                                double now = 0;
                                // Recording to video?
                                if (SettingsManager.Instance.VideoRecorderModeActive)
                                {
                                    if (isScreenShotAcquired())
                                    {
                                        tickTime += TickFrameSeconds;
                                        setScreenShotAcquired(false);
                                        scheduleVideoFrameCapture();
                                        videoPlayerTime += TickFrameSeconds;
                                    }
                                    playAnimationsForVideoCapture();
                                    now = tickTime;
                                }
                                else
                                {
                                    now = Time.realtimeSinceStartup;
                                }
                                // The first frame of the loop becomes time zero, so the wait is
                                // measured from when waiting actually begins.
                                if (prevtime == 0)
                                {
                                    prevtime = now;
                                }
                                Animation.waitdelta = (float)(now - prevtime);

                                if (Animation.waitdelta >= waittime)
                                {
                                    Animation.waitTimeUp = true;
                                }

                                //Ending part of while loop, gets next frame
                                yield return null;

                                // Skip parameters can change mid-wait.
                                prevBookmarkIndex = i;
                                // A skip during the wait restarts it for the new bookmark, with
                                // that bookmark's own wait time and a fresh start time.
                                i = Animation.skipIfShould(i, curBookmark, bookmarks, this, false);
                                if (i != prevBookmarkIndex)
                                {
                                    curBookmark = postSkipCleanup(i, prevBookmarkIndex, bookmarks, curBookmark, ref curUp, "Waiting");
                                    waitTime = animation.getWaitTime();
                                    if ((restrictedPermissions == null) && curBookmark.getUseWaitTime())
                                    {
                                        waitTime = curBookmark.getWaitTime();
                                    }
                                    waittime = waitTime;
                                    prevtime = 0;
                                    if (waittime == 0)
                                    {
                                        Animation.waitTimeUp = true;
                                    }
                                }
                            }
                            // waitTimeUp is shared static state, so it is reset here for the next
                            // bookmark.
                            Animation.waitTimeUp = false;
                        }
                    }

                    // Pass-end rules: without REPEAT and PING_PONG play ends after one pass;
                    // PING_PONG without REPEAT ends after two passes; REPEAT keeps going until
                    // play is stopped.
                    if (!playOptions.REPEAT && !playOptions.PING_PONG)
                    {
                        Animation.continuePlaying = false;
                    }
                    else if (!playOptions.REPEAT && playOptions.PING_PONG)
                    {
                        if (done_once)
                        {
                            Animation.continuePlaying = false;
                        }
                    }

                    // Ping-pong turns round at the ends, and the bookmark at the turning point is
                    // the first one flown to in the new pass.
                    if (playOptions.PING_PONG)
                    {
                        if (currentDirection > 0)
                        {
                            currentDirection = -1;
                            bookmarkIndex = bookmarks.Count - 1;
                        }
                        else
                        {
                            currentDirection = 1;
                            bookmarkIndex = 0;
                        }
                    }
                    else if (playOptions.REVERSE)
                    {
                        bookmarkIndex = bookmarks.Count - 1;
                        currentDirection = -1;
                    }
                    else
                    {
                        bookmarkIndex = 0;
                        currentDirection = 1;
                    }

                    done_once = true;

                    // Recorder mode records exactly one pass, whatever the repeat options are.
                    if (SettingsManager.Instance.VideoRecorderModeActive)
                    {
                        Animation.continuePlaying = false;
                    }
                }
            }
            finally
            {
                //
                //This is a small section of code that must be atomic.  C++ likes to use InterlockedOr and InterlockedAnd for this,
                //but C# can use the lock block.  Note that only a single instance of this code execution can be inside the lock block.
                //
                lock (Animation.playLock)
                {
                    //Because our control loop has terminated, we're no longer continuing play.
                    Animation.continuePlaying = false;

                    // Releasing the play lock here lets a later play start, and lets direct
                    // flights outside play run again.
                    playLockFree();

                    // isCorrecting is raised before the locks are released, so a stop pressed now
                    // is ignored until the roll correction below has run.
                    correctCameraAfterPlayInit();

                    Animation.isPlayingThroughBookmarks = false;

                    if (restorePrevious)
                    {
                        Animation.RestorePreviousAnimation();
                    }

                    //We could have been paused, so clear pause state so that we can continue to next play
                    clearPauseState();
                    // Leftover pause or stop flags would otherwise end the first flight of the
                    // next play, or of the correction, at once.
                    clearStopState();
                }

                // Finish video recording, if video recording mode
                if (SettingsManager.Instance.VideoRecorderModeActive)
                {
                    // Recording ends before the finished message is sent, so paths and players are
                    // back to normal speed by the time anything reacts to it.
                    finishVideoRecording();
                    VideoRecordingFinishedCommandInvoker vrf = (VideoRecordingFinishedCommandInvoker)ConnectionManager.Instance.getCommand(typeof(VideoRecordingFinishedCommandInvoker));
                    vrf.videoFinished();
                }
            }

            //
            //Outside of play body, we correct camera.
            //
            yield return StartCoroutine(correctCameraAfterPlayCore());
        }

        /// <summary>
        /// Undoes startVideoRecording: paths go back to updating themselves each frame, video rates
        /// go back to 1, and all arrays are set to null so the next recorded play gathers the scene
        /// afresh.
        /// </summary>
        private void finishVideoRecording()
        {
            if (iceScapesAnimationPaths != null)
            {
                foreach (PathMagic pm in iceScapesAnimationPaths)
                {
                    pm.UpdateMode = Jacovone.PathMagic.UpdateModeType.OnUpdate;
                    pm.UseFixedVelocity = false;
                }
            }
            if (iceScapesAnimatorPaths != null)
            {
                foreach (PathMagicAnimator pm in iceScapesAnimatorPaths)
                {
                    pm.UpdateMode = Jacovone.PathMagicAnimator.UpdateModeType.OnUpdate;
                    pm.UseFixedVelocity = false;
                }
            }

            iceScapesAnimationPaths = null;
            iceScapesAnimatorPaths = null;
            iceScapesAnimations = null;
            entityAnimators = null;

            if (videoPlayers != null)
            {
                foreach (VideoPlayer vp in videoPlayers)
                {
                    vp.playbackSpeed = 1;
                }
            }
            if (mediaPlayers != null)
            {
                foreach (UniversalMediaPlayer ump in mediaPlayers)
                {
                    ump.PlayRate = 1;
                }
            }
            videoPlayers = null;
            mediaPlayers = null;
        }

        /// <summary>
        /// screenShotAcquired starts true, so the first loop step at once schedules frame 0 and
        /// advances the clock. Paths are switched to OnCall with fixed velocity, so they move only
        /// when DoUpdate is called with TickFrameSeconds.
        /// </summary>
        private void startVideoRecording()
        {
            setScreenShotAcquired(true);
            videoFrameCounter = 0;
            videoPlayerTime = 0;

            // Get ICEscapes PathMagic, in order to control its time progression
            iceScapesAnimationPaths = ICEscapesManager.Instance.GetComponentsInChildren<Jacovone.PathMagic>();
            foreach (PathMagic pm in iceScapesAnimationPaths)
            {
                pm.UpdateMode = Jacovone.PathMagic.UpdateModeType.OnCall;
                pm.UseFixedVelocity = true;
            }

            // Get ICEscapes PathMagicAnimator, in order to control its time progression
            iceScapesAnimatorPaths = ICEscapesManager.Instance.GetComponentsInChildren<Jacovone.PathMagicAnimator>();
            foreach (PathMagicAnimator pm in iceScapesAnimatorPaths)
            {
                pm.UpdateMode = Jacovone.PathMagicAnimator.UpdateModeType.OnCall;
                pm.UseFixedVelocity = true;
            }

            // Get ICEscapes Animators, in order to control their time progression
            iceScapesAnimations = ICEscapesManager.Instance.GetComponentsInChildren<Animator>();

            // Get Entity SpawnPoint Animators, in order to control their time progression
            GameObject iceScapesOriginObject = ICEscapesManager.Instance.getIceScapesOriginObject();
            // Entity animators and video and media players come only from the origin object's
            // children, while paths and scene animators come from the whole manager hierarchy.
            entityAnimators = iceScapesOriginObject.GetComponentsInChildren<Animator>();

            videoPlayers = iceScapesOriginObject.GetComponentsInChildren<VideoPlayer>();
            mediaPlayers = iceScapesOriginObject.GetComponentsInChildren<UniversalMediaPlayer>();
            if (videoPlayers != null)
            {
                foreach (VideoPlayer vp in videoPlayers)
                {
                    // VideoPlayer speed is cut to 0.001 and UMP play rate set to 0.9; the time of
                    // both is then set by hand from videoPlayerTime on each frame.
                    vp.playbackSpeed = 0.001f;
                }
            }
            if (mediaPlayers != null)
            {
                foreach (UniversalMediaPlayer ump in mediaPlayers)
                {
                    ump.PlayRate = 0.9f;
                }
            }
        }

        private IEnumerator correctCameraAfterPlayCore()
        {
            //Need to correct roll heading of the camera if it exists.
            //Eyes should be mainly parallel to the xz-plane to avoid disorientation and sea-sickness.

            GameObject cameraObj = ClientChooser.getMainCamera();
            // Roll counts as present when the right vector tilts out of horizontal by more than
            // 0.001 in y. A level right vector is made by dropping its y, then up = forward ×
            // right; for example, forward (0,0,1) and right (1,0,0) give up (0,1,0).
            if (Math.Abs(cameraObj.transform.right.y) > 0.001f)
            {
                Vector3 right = cameraObj.transform.right;
                right.y = 0;
                right.Normalize();

                Vector3 up = Vector3.Cross(cameraObj.transform.forward, right);
                float fov = getHorizontalFieldOfView(cameraObj);
                Vector3 target = cameraObj.transform.parent.InverseTransformVector(cameraObj.transform.forward);
                // The correction bookmark keeps the camera's position and look direction, with the
                // target one unit ahead in parent space, so only the roll changes.
                BookmarkScene bookmark = new BookmarkScene("", cameraObj.transform.localPosition, cameraObj.transform.localPosition + target, up, fov);

                // Sent as a one-second LINEAR_PLUS flight marked as coming from play, which skips
                // the stop-and-wait step for direct flights; it also replaces
                // CameraControl.playOptions with PlayOptions.DEFAULT.
                goTo(1, bookmark, true, true, false, Animation.PathType.LINEAR_PLUS, IxvoVo.PlayOptions.DEFAULT);
                while (getIsGoingTo())
                {
                    yield return new WaitForSecondsRealtime(0.05f);
                }
            }
            // Lowered even when no correction was needed, which ends the window in which stopState
            // is ignored.
            isCorrecting = false;
        }

        private void correctCameraAfterPlayInit()
        {
            isCorrecting = true;
        }

        /// <summary>
        /// The flight and wait loops advance their clock only while this is true and set it false
        /// when they schedule a capture, so the recording clock waits for it to be set true again
        /// before the next tick.
        /// </summary>
        public static void setScreenShotAcquired(bool screenShotAcquired)
        {
            CameraControl.screenShotAcquired = screenShotAcquired;
        }

        private bool isScreenShotAcquired()
        {
            return screenShotAcquired;
        }

        private bool isUnPausedJustPressed()
        {
            return inPauseReleaseState;
        }

        public static bool isPaused()
        {
            return inPauseState;
        }

        /// <summary>
        /// Time by which the last flight ran past its duration, for the bookmark loop to carry
        /// over; reset to 0 when each flight starts.
        /// </summary>
        private float excessGoToTime = 0;
        private float getExcessGoToTime()
        {
            return excessGoToTime;
        }
        private static bool screenShotAcquired = true;
        private float elapsedSecsAtSkip = 0;
        /// <summary>
        /// Seconds into the current flight, capped at the flight's duration once that is reached.
        /// </summary>
        public static float CurrentFlightElapsedSeconds { get; private set; }

        /// <summary>
        /// Unless play has stopped, switches to the bookmark at the new index and copies its up
        /// vector into curUp, so the next flight starts with that orientation. The skip is logged
        /// with its context.
        /// </summary>
        private BookmarkScene postSkipCleanup(int bookmarkIndex, int prevBookmarkIndex,
            List<BookmarkScene> bookmarks, BookmarkScene currentBookmark, ref Vector3 curUp, string skippingContext)
        {
            BookmarkScene output = currentBookmark;
            Debug.Log("Skipping from " + prevBookmarkIndex + " to " + bookmarkIndex + " while " + skippingContext + ".");
            if (!Animation.tstopped)
                output = bookmarks[bookmarkIndex];
            curUp.x = output.getUp()[0];
            curUp.y = output.getUp()[1];
            curUp.z = output.getUp()[2];
            return output;
        }

        /// <summary>
        /// Returns four bookmarks for a Catmull-Rom segment flying to index i, in play direction:
        /// two behind, one behind, i itself, and one ahead. Non-spline paths, or lists under two
        /// entries, get i four times. For example, with 5 bookmarks, i = 0, direction 1 and no
        /// repeat, indices -2,-1,0,1 become 0,0,0,1.
        /// </summary>
        private BookmarkScene[] findCurveControlPoints(List<BookmarkScene> bookmarks, int currentDirection,
            int i, float animFlyToTime, float animWaitTime, Animation.PathType pathType)
        {
            int[] idx = new int[4];
            for (int a = 0; a < 4; ++a)
            {
                idx[a] = i;
            }

            if (pathType == Animation.PathType.SPLINE)
            {
                if (bookmarks.Count >= 2 /*Minimum required*/)
                {
                    idx[0] = i - currentDirection * 2;
                    idx[1] = i - currentDirection;
                    idx[2] = i;
                    idx[3] = i + currentDirection;

                    // Wrap positions if out of bounds for repeat and ping pong
                    for (int j = 0; j < 4; j++)
                    {
                        if (idx[j] < 0)
                        {
                            if (playOptions.PING_PONG)
                            {
                                idx[j] = (-1 - idx[j]);
                            }
                            else if (playOptions.REPEAT)
                            {
                                idx[j] += bookmarks.Count;
                            }
                            else
                            {
                                idx[j] = 0;
                            }
                        }

                        if (idx[j] >= bookmarks.Count)
                        {
                            if (playOptions.PING_PONG)
                            {
                                idx[j] = (bookmarks.Count - 1) - (idx[j] - bookmarks.Count);
                            }
                            else if (playOptions.REPEAT)
                            {
                                idx[j] = (idx[j] % bookmarks.Count);
                            }
                            else
                            {
                                idx[j] = bookmarks.Count - 1;
                            }
                        }
                    }
                }
            }

            BookmarkScene[] bookmarkList = new BookmarkScene[4] {bookmarks[idx[0]], bookmarks[idx[1]], bookmarks[idx[2]], bookmarks[idx[3]],};

            //If a bookmark's waitTime or flyToTime is < EPSILON, we want to remove it from the flight curve.
            //Here, we implement this for spline only.
            if (pathType == Animation.PathType.SPLINE)
            {
                int coefficent0 = 0;
                int coefficent1 = 1;
                int coefficent2 = 2;
                int coefficent3 = 3;
                float epsilon = 0.001f;

                // A real wait at the segment's start bookmark means the camera stops there, so the
                // point before it is collapsed onto it, and the curve's tangent there then depends
                // only on this segment. The same is done for a wait at the end bookmark.
                float bookmarkWaitTime = animWaitTime;
                if (bookmarkList[coefficent1].getUseWaitTime())
                {
                    bookmarkWaitTime = bookmarkList[coefficent1].getWaitTime();
                }
                if (bookmarkWaitTime > epsilon)
                {
                    bookmarkList[coefficent0] = bookmarkList[coefficent1];
                }

                bookmarkWaitTime = animWaitTime;
                if (bookmarkList[coefficent2].getUseWaitTime())
                {
                    bookmarkWaitTime = bookmarkList[coefficent2].getWaitTime();
                }
                if (bookmarkWaitTime > epsilon)
                {
                    bookmarkList[coefficent3] = bookmarkList[coefficent2];
                }

                // A fly time under epsilon at the start bookmark collapses the point before it in
                // the same way, and one at the bookmark after the destination collapses the point
                // after.
                float animFTime = animFlyToTime;
                if (bookmarkList[coefficent1].getUseFlyToTime())
                {
                    animFTime = bookmarkList[coefficent1].getFlyToTime();
                }
                if (animFTime < epsilon)
                {
                    bookmarkList[coefficent0] = bookmarkList[coefficent1];
                }

                animFTime = animFlyToTime;
                if (bookmarkList[coefficent3].getUseFlyToTime())
                {
                    animFTime = bookmarkList[coefficent3].getFlyToTime();
                }
                if (animFTime < epsilon)
                {
                    bookmarkList[coefficent3] = bookmarkList[coefficent2];
                }

                //If a bookmark is at the end, we want to avoid reflecting inside it.
                if (idx[1] != idx[2])
                {
                    Vector3 b1Origin = bookmarkList[coefficent1].getOrigin();
                    Vector3 b2Origin = bookmarkList[coefficent2].getOrigin();
                    if (b1Origin.EpsilonEquals(b2Origin, epsilon))
                    {
                        bookmarkList[coefficent0] = bookmarkList[coefficent1];
                        bookmarkList[coefficent3] = bookmarkList[coefficent2];
                    }
                }
            }

            return bookmarkList;
        }

        /// <summary>
        /// Raises pleaseStop and yields frame by frame until the running flight sees it and lowers
        /// isGoingTo, then lowers pleaseStop so the next flight is not stopped as well.
        /// </summary>
        private IEnumerator stopCurrentFlyingThenContinue()
        {
            lock(waitObject)
            {
                pleaseStop = true;
                while (isGoingTo)
                {
                    yield return null;
                }
                pleaseStop = false;
            }
        }

        /// <summary>
        /// Slot 2 is the segment's destination; the other slots are used only when it is null,
        /// taking the first non-null one in order. When every slot is null, the result is null.
        /// </summary>
        private BookmarkScene getPreferredBookmark(BookmarkScene[] bookmarks)
        {
            BookmarkScene bookmark = null;

            //Preferred is the third one; if not available go with any other
            int bookmarkIndex = 2;

            bookmark = bookmarks[bookmarkIndex];

            if (bookmark == null)
            {
                foreach (BookmarkScene b in bookmarks)
                {
                    if (b != null)
                    {
                        bookmark = b;
                        break;
                    }
                }
            }

            return bookmark;
        }

        public static BookmarkScene getCurrentBookmarkSpy()
        {
            return currentbookmarkspy;
        }

        /// <summary>
        /// The DOF text is refreshed only when the bookmark actually changes, while the annotation
        /// is cleared whenever the spy is null, even if it already was.
        /// </summary>
        public static void setCurrentBookmarkSpy(BookmarkScene b)
        {
            bool sendUpdate = false;

            if (currentbookmarkspy != b)
            {
                sendUpdate = true;
            }

            if (sendUpdate)
            {
                currentbookmarkspy = b;
                CameraControlUIActions.Instance.UpdateDOFTextUI();
            }

            if (currentbookmarkspy == null)
            {
                CameraControl.Instance.hideAnnotation();
            }
        }

        /// <summary>
        /// Entry point for a single flight to one bookmark. The destination goes in slot 2 of the
        /// four-point array and the other slots stay null, so a SPLINE request falls back to
        /// LINEAR_PLUS inside the coroutine. The start up vector is the camera's current up in
        /// parent space, and the wait time, which only affects easing, comes from the current
        /// animation or is 0.
        /// </summary>
        public void goTo(float animFlyToTime, BookmarkScene bookmark, bool calledFromPlay, bool forceTimeBased, bool firstSegment, Animation.PathType animPathType, IxvoVo.PlayOptions playOptions)
        {
            MoveCamera.Instance.RotatingAroundEntity = false;
            CameraControl.playOptions = playOptions;
            clearStopState();
            Vector3 curUp = transform.parent.transform.InverseTransformDirection(transform.up);

            StartCoroutine(goTo(
                animFlyToTime,
                Animation.currentAnimation != null ? Animation.currentAnimation.getWaitTime() : 0,
                new BookmarkScene[]{null, null, bookmark, null}, curUp,
                calledFromPlay, forceTimeBased, firstSegment, animPathType, 0, null));
        }

        internal IEnumerator goTo(float animFlyToTime, float animWaitTime, BookmarkScene[] bookmarks, Vector3 initialUpParam, bool calledFromPlay, bool forceTimeBased, bool firstSegment, Animation.PathType animPathType, float timeOffsetNanoseconds, Animation.RestrictedPlayPermissions restrictedPermissions)
        {
            // Outside play, a flight is refused while a play holds the lock; a flight from play
            // never waits here.
            if (playHasLock && !calledFromPlay)
            {
                yield break;
            }

            // A direct flight already running is stopped first, and this coroutine waits for it to
            // end before taking over.
            if (!playHasLock && !calledFromPlay)
            {
                if(isGoingTo)
                {
                    yield return StartCoroutine(stopCurrentFlyingThenContinue());
                    //The condition: "this happens on the next call" is enforced right here.
                }
            }

            isGoingTo = true;

            // Reset so an interrupted or instant flight does not pass on an old overshoot.
            excessGoToTime = 0;

            // Spline control points are kept in the fields p0..p3 (origins) and t0..t3 (targets),
            // because calcInterpolatedPositionAndOrientation reads them from there. If any point
            // is missing, the flight becomes LINEAR_PLUS with zeroed points.
            if (animPathType == Animation.PathType.SPLINE)
            {
                if (bookmarks[0] == null || bookmarks[1] == null || bookmarks[2] == null || bookmarks[3] == null)
                {
                    animPathType = Animation.PathType.LINEAR_PLUS;
                    p0 = p1 = p2 = p3 = Vector3.zero;
                    t0 = t1 = t2 = t3 = Vector3.zero;
                }
                else
                {
                    p0 = bookmarks[0].getOrigin();
                    p1 = bookmarks[1].getOrigin();
                    p2 = bookmarks[2].getOrigin();
                    p3 = bookmarks[3].getOrigin();
                    t0 = bookmarks[0].getTarget();
                    t1 = bookmarks[1].getTarget();
                    t2 = bookmarks[2].getTarget();
                    t3 = bookmarks[3].getTarget();
                }
            }
            else
            {
                p0 = p1 = p2 = p3 = Vector3.zero;
                t0 = t1 = t2 = t3 = Vector3.zero;
            }

            //
            //These numbers specify the end-position of this flight.
            //
            BookmarkScene bookmarkToUse = getPreferredBookmark(bookmarks);
            Vector3 dest_Origin = bookmarkToUse.getOrigin();
            Vector3 dest_Target = bookmarkToUse.getTarget();
            Vector3 dest_Up = bookmarkToUse.getUp();
            float dest_Fov = bookmarkToUse.getFov();
            bool dest_dof_enabled = bookmarkToUse.getDOFSettings().isDofEnabled();
            float dest_dof_focalPlane = bookmarkToUse.getDOFSettings().getFocusPlaneDepth();
            float dest_dof_shallowDeep = bookmarkToUse.getDOFSettings().getShallowDeepFactor();
            // With DOF off, the shallow-deep factor is taken as 1, the same value the source side
            // uses when its DOF is off, so both ends blend from a common baseline.
            if (!dest_dof_enabled)
            {
                dest_dof_shallowDeep = 1;
            }
            // A bookmark's own fly time is used only in unrestricted play; direct flights always
            // use animFlyToTime.
            bool needs_bookmarkFlytoTime = restrictedPermissions == null && calledFromPlay && bookmarkToUse.getUseFlyToTime();
            float flyToTime = bookmarkToUse.getFlyToTime();
            string annoText = bookmarkToUse.getAnnotation();
            Vector3 initialUp = new Vector3(initialUpParam.x, initialUpParam.y, initialUpParam.z);

            // While paused, the current annotation stays on screen.
            if (!CameraControl.isPaused())
            {
                hideAnnotation();
            }

            // Kept in a field because computePercentOfDistance reads it on every frame of the
            // flight.
            this.accType = computeAccelerationType(animWaitTime, bookmarks, animPathType, calledFromPlay, restrictedPermissions);

            //
            //This is a small section of code that must be atomic.  C++ likes to use InterlockedOr and InterlockedAnd for this,
            //but C# can use the lock block.  Note that only a single instance of this code execution can be inside the lock block.
            //
            lock (lockGoTo)
            {
                isGoingTo = true;
                // Clearing the spy means no bookmark counts as current during the flight; it is
                // set again only on a clean arrival.
                CameraControl.setCurrentBookmarkSpy(null);
                CameraControlUIActions.Instance.Hide();

                Vector3 cur_right = new Vector3();

                GameObject cameraObj = ClientChooser.getMainCamera();
                Vector3 source_Origin;
                Vector3 source_Target;
                Vector3 source_Up;
                float source_Fov;
                float source_dof_focalPlane;
                float source_dof_shallowDeep;
                bool source_dof_enabled;
                bool resumingFromPause = false;

                // After a pause release, the flight restarts from the saved source values rather
                // than the camera's current pose, so it continues along the same path.
                if (inPauseReleaseState)
                {
                    //If resuming from a pause, use the stored origin
                    source_Origin = pauseOrigin;
                    source_Target = pauseTarget;
                    source_Up = pauseUpv;
                    source_Fov = pauseFov;
                    source_dof_enabled = pauseDOFEnabled;
                    source_dof_focalPlane = pauseDOFfocalPlane;
                    source_dof_shallowDeep = pauseDOFshallowDeepFactor;
                    resumingFromPause = true;
                }
                else
                {
                    //Get the source values from the current camera position and fov
                    source_Origin = new Vector3(cameraObj.transform.localPosition.x, cameraObj.transform.localPosition.y, cameraObj.transform.localPosition.z);
                    source_Target = cameraObj.transform.forward;
                    source_Target = cameraObj.transform.parent.InverseTransformDirection(source_Target);
                    // The source look target is placed 5 units along the camera's forward, in
                    // parent space.
                    source_Target = cameraObj.transform.localPosition + 5 * source_Target;
                    source_Up = new Vector3(initialUp.x, initialUp.y, initialUp.z);
                    source_Fov = getHorizontalFieldOfView(cameraObj);
                    DepthOfField cachedSettings = getCachedDepthOfFieldSettings();  /****** This is important *******/
                    source_dof_enabled = cachedSettings.enabled.value;
                    source_dof_focalPlane = cachedSettings.focusDistance.value;
                    source_dof_shallowDeep= DOFEffectSettings.focalLengthToShallowDeepFactor(cachedSettings.focalLength.value)
                        * 1; //The shallow factor in [0,1], where 0 = no blur nothing) and 1 = maximum blur. Focal length 0 = shallow; 1 = deep.
                    if (!source_dof_enabled)
                    {
                        source_dof_shallowDeep = 1;
                    }
                }

                // On the first play segment the spline starts from the camera itself: points 0 and
                // 1 both take its pose, so the curve leaves from where the camera is rather than
                // from an earlier bookmark.
                if (firstSegment
                    && (animPathType == Animation.PathType.SPLINE))
                {
                    p0[0] = source_Origin.x;
                    p0[1] = source_Origin.y;
                    p0[2] = source_Origin.z;

                    p1[0] = source_Origin.x;
                    p1[1] = source_Origin.y;
                    p1[2] = source_Origin.z;

                    t0[0] = source_Target.x;
                    t0[1] = source_Target.y;
                    t0[2] = source_Target.z;

                    t1[0] = source_Target.x;
                    t1[1] = source_Target.y;
                    t1[2] = source_Target.z;
                }

                //
                //Calculate the right vectors.
                //
                var dest_to_src = dest_Up;  //CAREFUL: this is the up-vector.
                // Right vectors come from each end's view direction and up vector, and feed the
                // test below.
                Vector3 source_right = calculateRight(source_Origin, source_Target, source_Up);
                Vector3 dest_right = calculateRight(dest_Origin, dest_Target, dest_to_src);

                //
                //Straight flying or curving?
                //
                bool useStraightFlying = false;
                // Vector3.up.y is 1, so this choice rests on the other tests. Straight flying is
                // used when forced, or when an up vector lies in the xz plane or a right vector
                // does not, as isVectorInXZPlane judges. It is passed on as needToInterpolateUp.
                if (forceTimeBased
                    || (Vector3.up.y != 0 /* means up is in xz-plane*/
                        && (dest_to_src.isVectorInXZPlane()
                            || source_Up.isVectorInXZPlane()
                            || (!source_right.isVectorInXZPlane() || !dest_right.isVectorInXZPlane())
                        )
                       )
                   )
                {
                    useStraightFlying = true;
                }

                //
                //Rotation necessary?
                //
                bool willRotate = false;
                //Need to rotate if the up-vector has changed.
                if (Vector3.Dot(source_Up, dest_to_src) < 0.9999f)
                {
                    willRotate = true;
                }

                //
                //Depth-of-Field and FieldOfView
                //
                float[] source_dof_values = new float[2];   //first is focal plane distance, second is shallow-deep factor in [0,1].
                float[] dest_dof_values = new float[4];     //first is source focal plane, second is source shallow deep, third is diff for focal plane, fourth diff for shallow-deep.
                float dest_diff_dof_focalPlane = 0;
                float dest_diff_dof_shallowDeep = 0;
                // If only one end has DOF, its focal plane is copied to the other, so only the
                // blur factor changes during the flight; if both do, the plane moves by the
                // difference. For example, source off and a destination at 3 m with factor 0.2
                // keeps the plane at 3 while the factor goes from 1 to 0.2.
                if (source_dof_enabled || dest_dof_enabled)
                {
                    //If rendered DOF or dest DOF, we show the updated clip-space rays unconditionally.
                    willRotate = true;
                    if (source_dof_enabled && dest_dof_enabled)
                    {
                        dest_diff_dof_focalPlane = dest_dof_focalPlane - source_dof_focalPlane;
                    }
                    else
                    {
                        dest_diff_dof_focalPlane = 0;
                        if (source_dof_enabled)
                        {
                            dest_dof_focalPlane = source_dof_focalPlane;
                        }
                        else if (dest_dof_enabled)
                        {
                            source_dof_focalPlane = dest_dof_focalPlane;
                        }
                    }
                    //The default source_dof_shallowDeep from the pp volume is 1 if it's not enabled.
                    dest_diff_dof_shallowDeep = dest_dof_shallowDeep - source_dof_shallowDeep;

                    //CAREFUL: use this layout for convenience to the linear interpolation code.
                    dest_dof_values[0] = source_dof_focalPlane;
                    dest_dof_values[2] = dest_diff_dof_focalPlane;
                    dest_dof_values[1] = source_dof_shallowDeep;
                    dest_dof_values[3] = dest_diff_dof_shallowDeep;
                }

                //These are codes to comput the fov diff between the two
                int fov_dir = 1;
                if (source_Fov > dest_Fov)
                    fov_dir = -1;
                else
                    fov_dir = 1;
                float fov_range = Math.Abs(source_Fov - dest_Fov);

                //
                //Movement of origin and target during the flight
                //
                Vector3 tempSrcDir = dest_Origin - source_Origin;
                float distance = tempSrcDir.magnitude;
                Vector3 dirPos = new Vector3(tempSrcDir.x, tempSrcDir.y, tempSrcDir.z);
                if ((Math.Abs(dirPos.x) > 0.001f)
                    || (Math.Abs(dirPos.y) > 0.001f)
                    || (Math.Abs(dirPos.z) > 0.001f))
                {
                    dirPos.Normalize();
                }

                Vector3 tempDestDir = dest_Target - source_Target;
                float distanceTar = tempDestDir.magnitude;
                Vector3 dirTar = tempDestDir;
                if ((Math.Abs(dirTar.x) > 0.001f)
                    || (Math.Abs(dirTar.y) > 0.001f)
                    || (Math.Abs(dirTar.z) > 0.001f))
                {
                    dirTar.Normalize();
                }

                // The larger of the two moves decides whether a first segment needs animating at
                // all.
                float maxDist = Math.Max(distance, distanceTar);

                //
                //Current camera values during the flight, starting at the source.
                //
                Vector3 cur_origin = source_Origin;
                Vector3 cur_target = source_Target;
                Vector3 cur_up = new Vector3();
                Vector3 cur_upv = new Vector3();
                float cur_fov = source_Fov;

                //Time when the flight started
                double start_time = Time.realtimeSinceStartup - timeOffsetNanoseconds;
                if (inPauseReleaseState)
                {
                    start_time -= pauseSecsElapsed;
                }

                //Reset the release state
                if (inPauseReleaseState)
                {
                    inPauseReleaseState = false;
                }

                // Reset so a flight that snaps without animating reports zero elapsed seconds.
                elapsedSecsAtSkip = 0;
                bool skipped = false;

                // A flight is animated when a first segment has somewhere to go, for any later
                // play segment, when it must rotate or change DOF, when it is forced time-based,
                // or when it resumes a pause. Otherwise the camera snaps straight to the
                // destination below.
                if((firstSegment && maxDist > 0.001f) || (!firstSegment && calledFromPlay) || willRotate || forceTimeBased || resumingFromPause)
                {
                    //
                    //Need to determine end flying time.
                    //
                    float straight_line_avg_speed = animFlyToTime;
                    // The fly time, in seconds, becomes the duration the loop divides elapsed time
                    // by.
                    if (needs_bookmarkFlytoTime)
                    {
                        straight_line_avg_speed = flyToTime;
                    }

                    //
                    //If the bookmarks have zero flight time, jump to the end position immediately
                    //
                    if (straight_line_avg_speed > 0)
                    {
                        //Minimum flight time is 0.1 seconds to avoid div by zero error
                        if (straight_line_avg_speed < 0.1f)
                        {
                            straight_line_avg_speed = 0.1f;
                        }

                        // Recorder-mode clock for this flight; it starts at start_time and moves
                        // only by whole ticks.
                        double now = start_time;
                        while (true)
                        {
                            double now2 = 0;
                            // Recording to video?
                            if (SettingsManager.Instance.VideoRecorderModeActive)
                            {
                                if (isScreenShotAcquired())
                                {
                                    now += TickFrameSeconds;
                                    setScreenShotAcquired(false);
                                    scheduleVideoFrameCapture();
                                    videoPlayerTime += TickFrameSeconds;
                                }
                                playAnimationsForVideoCapture();
                                now2 = now;
                            }
                            else
                            {
                                now2 = Time.realtimeSinceStartup;
                            }

                            // Time in seconds since flight started
                            CurrentFlightElapsedSeconds = (float)(now2 - start_time);
                            //Excess time above the flytoTime will be used as a wait for flying through bookmarks
                            if (CurrentFlightElapsedSeconds > straight_line_avg_speed)
                            {
                                // For example, a 2 s flight with a frame at 2.05 s stores 0.05 s
                                // of overshoot and caps elapsed time at 2, which drives
                                // percentDist to 1.
                                excessGoToTime = CurrentFlightElapsedSeconds - straight_line_avg_speed;
                                CurrentFlightElapsedSeconds = straight_line_avg_speed;    // Fix elapsed time at duration, we won't need it again
                            }

                            //Flies the actual linear interpolated fly time on each call.
                            //percentDist is meant to update in here.
                            cur_fov = calcInterpolatedPositionAndOrientation(
                                calledFromPlay,
                                animPathType,
                                annoText,
                                source_Origin,
                                source_Target,
                                source_Up,
                                source_Fov,
                                dest_Up,
                                useStraightFlying,
                                fov_dir,
                                fov_range,
                                dest_dof_values,
                                distance,
                                distanceTar,
                                dirPos,
                                dirTar,
                                ref cur_right,
                                ref cur_up,
                                ref cur_origin,
                                ref cur_target,
                                ref cur_upv,
                                ref cur_fov,
                                source_dof_values,
                                CurrentFlightElapsedSeconds,
                                straight_line_avg_speed
                            );

                            // Camera pose and fov are applied every frame from the values just
                            // interpolated.
                            setCameraValues(cameraObj, cur_origin, cur_target, cur_up, cur_fov);
                            // source_dof_values holds the focal plane and shallow-deep factor just
                            // filled in by the interpolation; DOF stays on for the whole flight if
                            // either end has it.
                            assignDOFToPostProcessing(dest_dof_enabled || source_dof_enabled, source_dof_values[0], source_dof_values[1]);
                            elapsedSecsAtSkip = CurrentFlightElapsedSeconds;

                            //Skip flight if user presses forward or backward button
                            if (inSkipState)
                            {
                                skipped = true;
                                break;
                            }
                            
                            //Skip flight if user pressed pause
                            if (isPaused() || inStopState)
                            {
                                // The flight's source values and its elapsed time are saved, so
                                // resuming replays the same path from the same moment.
                                pauseOrigin = source_Origin;
                                pauseTarget = source_Target;
                                pauseUpv = source_Up;
                                pauseFov = source_Fov;
                                //Track how much time elapsed when paused
                                pauseSecsElapsed = CurrentFlightElapsedSeconds;
                                pauseDOFEnabled = source_dof_enabled;
                                pauseDOFfocalPlane = source_dof_focalPlane;
                                pauseDOFshallowDeepFactor = source_dof_shallowDeep;
                                skipped = true;
                                break;
                            }

                            // percentDist reaches 1 once elapsed time hits the duration;
                            // pleaseStop ends the flight sooner.
                            if ((percentDist >= 1f) || pleaseStop)
                            {
                                break;
                            }

                            // One interpolation step per rendered frame.
                            yield return null;
                        }
                    }
                }
                
                //
                //Force to the exact position we should be at
                //
                if (!skipped && !pleaseStop)
                {
                    // Only a flight that ran to its end lands exactly on the destination, shows
                    // its annotation and becomes the current bookmark. Skipped, paused, stopped or
                    // interrupted flights leave the camera where their last frame put it.
                    showAnnotation(annoText, calledFromPlay);
                    setCameraValues(cameraObj, dest_Origin, dest_Target, dest_Up, dest_Fov);
                    assignDOFToPostProcessing(dest_dof_enabled, dest_dof_focalPlane, dest_dof_shallowDeep);
                    setCurrentBookmarkSpy(bookmarkToUse);
                }

                // playBookmarksCore's poll and stopCurrentFlyingThenContinue both wait for this to
                // go false.
                isGoingTo = false;
            }
        }

        /// <summary>
        /// Writes the camera's current horizontal fov into the bookmark the camera rests on and
        /// sends it as an update; nothing happens while the camera is between bookmarks.
        /// </summary>
        internal void assignFov()
        {
            var cam = ClientChooser.getMainCamera();
            var fov = getHorizontalFieldOfView(cam);
            BookmarkScene bookmarkScene = getCurrentBookmarkSpy();
            if (bookmarkScene != null)
            {
                bookmarkScene.setFov(fov);
                updateBookmark(bookmarkScene);
            }
        }

        /// <summary>
        /// Copies the live DOF post-processing values into the current bookmark and sends an
        /// update, or, with no current bookmark, stores them only in the shared general DOF
        /// settings.
        /// </summary>
        internal void assignPostProcessingToDOFSettings()
        {
            DepthOfField dofSettings = getCachedDepthOfFieldSettings();
            BookmarkScene bookmarkScene = getCurrentBookmarkSpy();
            if (bookmarkScene != null)
            {
                bookmarkScene.setDOFEffectSettings(
                    new DOFEffectSettings(
                      dofSettings.enabled.value,
                      dofSettings.focusDistance.value,
                      DOFEffectSettings.focalLengthToShallowDeepFactor(dofSettings.focalLength.value)
                    )
                );
                updateBookmark(bookmarkScene);
            }
            else
            {
                //DO NOT USE updateBookmark(bookmarkScene).  
                DOFEffectSettings df = getGeneralDOFSettings();
                df.setDofEnabled(dofSettings.enabled.value);
                df.setFocusPlaneDepth(dofSettings.focusDistance.value);
                df.setShallowDeepFactor(DOFEffectSettings.focalLengthToShallowDeepFactor(dofSettings.focalLength.value));
            }
        }

        /// <summary>
        /// Sends the stored bookmark back as an update. Target goes as the unit direction from
        /// origin to target, matching the forward direction the capture method sends; focus
        /// distance is converted to inches and every vector has its z negated.
        /// </summary>
        private static void updateBookmark(BookmarkScene bookmarkScene)
        {
            CreateBookmarkCommandInvoker bookmarkHelper = (CreateBookmarkCommandInvoker)ConnectionManager.Instance.getCommand(typeof(CreateBookmarkCommandInvoker));
            if (bookmarkHelper != null)
            {
                float[] DOFValues = new float[3];
                DOFValues[0] = bookmarkScene.getDOFSettings().isDofEnabled() ? 1 : 0;
                DOFValues[1] = bookmarkScene.getDOFSettings().getFocusPlaneDepth() * Assets.IxvoVo.Scripts.Utilities.ConversionUtilities.METERS_TO_INCHES; //distance from camera to UFOV plane, in inches.
                DOFValues[2] = bookmarkScene.getDOFSettings().getShallowDeepFactor();

                Vector3 dir = bookmarkScene.getOrigin();
                Vector3 target = (bookmarkScene.getTarget() - bookmarkScene.getOrigin()).normalized;
                Vector3 up = bookmarkScene.getUp();
                float fov = bookmarkScene.getFov();
                convertToICE(ref dir);
                convertToICE(ref target);
                convertToICE(ref up);
                bookmarkHelper.createBookmark("update", "", bookmarkScene.getName(), dir, up, target, fov, DOFValues);
            }
        }

        private void assignDOFToPostProcessing(bool enabled)
        {
            // Changes only the enabled flag and leaves focus distance and focal length as they
            // were.
            getCachedDepthOfFieldSettings().enabled.Override(enabled);
        }

        private void assignDOFToPostProcessing(bool enabled, float focusDistance, float shallowDeepFactor)
        {
            DepthOfField dof_settings = getCachedDepthOfFieldSettings();
            assignDOFToDOFSettings(enabled, focusDistance, shallowDeepFactor, dof_settings);
        }

        /// <summary>
        /// Override sets the value and marks the parameter as overridden so the volume uses it; the
        /// shallow-deep factor is turned back into a focal length.
        /// </summary>
        private static void assignDOFToDOFSettings(bool enabled, float focusDistance, float shallowDeepFactor, DepthOfField dofSettings)
        {
            dofSettings.enabled.Override(enabled);
            dofSettings.focusDistance.Override(focusDistance);
            dofSettings.focalLength.Override(DOFEffectSettings.shallowDeepFactorToFocalLength(shallowDeepFactor));
        }

        private DepthOfField cachedDOFSettings = null;
        /// <summary>
        /// Looked up from the current volume on first use and then reused for the component's
        /// lifetime.
        /// </summary>
        private DepthOfField getCachedDepthOfFieldSettings()
        {
            if (cachedDOFSettings == null)
            {
                cachedDOFSettings = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<DepthOfField>();
            }
            return cachedDOFSettings;
        }

        /// <summary>
        /// Frame ids follow the running counter, so frames are numbered 0, 1, 2 and so on from
        /// recording start. Pose and vertical fov are taken when the capture is scheduled.
        /// </summary>
        private void scheduleVideoFrameCapture()
        {
            ScreenshotManager.ScheduledScreenshot ss = new ScreenshotManager.ScheduledScreenshot();
            ss.id = videoFrameCounter;
            videoFrameCounter++;
            GameObject cameraObj = ClientChooser.getMainCamera();
            ss.eye = cameraObj.transform.position;
            ss.rotation = cameraObj.transform.rotation;
            ss.width = VideoFrameWidth;
            ss.height = VideoFrameHeight;
            ss.verticalFov = cameraObj.GetComponent<Camera>().fieldOfView;

            Thumbnails.Instance.captureImage(ss.id, null, null, null, ss, Thumbnails.ThumbnailDestination.VideoFrame, VideoFrameWidth, VideoFrameHeight, ss.verticalFov);
        }

        /// <summary>
        /// Starts recording on first use, then steps every path by exactly TickFrameSeconds and
        /// seeks scene animators to videoPlayerTime, so each captured frame shows the scene at the
        /// recording clock.
        /// </summary>
        private void playAnimationsForVideoCapture()
        {
            if (iceScapesAnimationPaths == null)
            {
                startVideoRecording();
            }
            foreach (PathMagic pm in iceScapesAnimationPaths)
            {
                pm.FixedVelocityTimeDelta = (float)TickFrameSeconds;
                pm.DoUpdate();
            }
            foreach (PathMagicAnimator pm in iceScapesAnimatorPaths)
            {
                pm.FixedVelocityTimeDelta = (float)TickFrameSeconds;
                pm.DoUpdate();
            }
            foreach (Animator animator in iceScapesAnimations)
            {
                animator.PlayInFixedTime(0, -1, (float)videoPlayerTime);
            }

            setAnimatorsAndVideosTime();
        }

        /// <summary>
        /// Origin is set directly as the local position, while target and up arrive in the parent's
        /// local space and are turned into world space for LookAt; the fov argument is a horizontal
        /// angle.
        /// </summary>
        internal static void setCameraValues(GameObject cam, Vector3 cur_origin, Vector3 cur_target, Vector3 cur_up, float sourceFov)
        {
            //Transform the flight's local 3D representation into the actual cam object's world representation.
            cur_target = cam.transform.parent.transform.TransformPoint(cur_target);
            cur_up = cam.transform.parent.transform.TransformDirection(cur_up);

            cam.transform.localPosition = cur_origin;
            //Look at the target
            cam.transform.LookAt(cur_target, cur_up);

            //Re-compute horiz fov with diff screen resolution.
            setHorizontalFieldOfView(sourceFov, cam);
        }

        /// <summary>
        /// A null camObj means the main camera, and if no camera is found nothing happens; the
        /// angle is written as is, with no conversion.
        /// </summary>
        public static void setVerticalFieldOfView(float vert_fov, GameObject camObj = null)
        {
            if (camObj == null)
            {
                camObj = ClientChooser.getMainCamera();
            }

            if (camObj != null)
            {
                camObj.GetComponent<Camera>().fieldOfView = vert_fov;
            }
        }

        /// <summary>
        /// Converts the horizontal angle to Unity's vertical one for the current screen width and
        /// the height without UI.
        /// </summary>
        public static void setHorizontalFieldOfView(float horz_fov, GameObject camObj = null)
        {
            if (camObj == null)
            {
                camObj = ClientChooser.getMainCamera();
            }

            if (camObj != null)
            {
                float vert_fov = getVerticalFieldOfViewFromHorizontal( horz_fov, Screen.width, ClientChooser.getScreenHeightWithoutUI() );
                camObj.GetComponent<Camera>().fieldOfView = vert_fov;
            }
        }

        /// <summary>
        /// Get vert fov of screen of width imageWidth and height imageHeight.
        /// </summary>
        /// <param name="horz_fov"></param> Horizontal FOV in degrees.
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <returns></returns>
        public static float getVerticalFieldOfViewFromHorizontal(float horz_fov, int imageWidth, int imageHeight)
        {
            //Avoid div by zero.
            imageWidth = Math.Max(MIN_CANVAS_DIMENSION, imageWidth);
            imageHeight = Math.Max(MIN_CANVAS_DIMENSION, imageHeight);

            //Need to use double and c# static methods to get the most accurate fov.
            double fov_angle = horz_fov * Math.PI / 360; //1/2 of the fov and convert to radians.
            //This is proper geometry; drop a normal from camera position to the image plane and use tangent relationships with respect to the aspect ration of image.
            fov_angle = Math.Atan(  imageHeight * Math.Tan(fov_angle) / imageWidth  );
            // For example, 90° horizontal on 1920x1080: tan(45°) = 1, atan(1080/1920) = 29.36°,
            // and doubled that gives about 58.7° vertical.
            fov_angle = fov_angle * 180 * 2 / Math.PI; //Has to run after [atan] since we take the fov angle and imagine a rectangle with aspect
            //ratio that is defined by [imageHeight] and [imageWidth], perhaps not normalized.
            return (float)fov_angle;
        }

        public static float getHorizontalFieldOfView(GameObject cam)
        {
            return getHorizontalFieldOfView(cam.GetComponent<Camera>().fieldOfView); //The camera fields of view are about vertical.
        }

        /// <summary>
        /// Screen sides below 30 pixels are raised to this value in both fov conversions.
        /// </summary>
        public const int MIN_CANVAS_DIMENSION = 30;

        /// <summary>
        /// Inverse of getVerticalFieldOfViewFromHorizontal, for the current screen. For example,
        /// 60° vertical on 1920x1080: tan(30°) = 0.5774, times 1920/1080 gives 1.0264, atan of that
        /// is 45.75°, and doubled it is about 91.5° horizontal.
        /// </summary>
        public static float getHorizontalFieldOfView(double verticalFov)
        {
            int width = Math.Max(MIN_CANVAS_DIMENSION, Screen.width);
            int height = Math.Max(MIN_CANVAS_DIMENSION, ClientChooser.getScreenHeightWithoutUI());

            verticalFov = verticalFov * Math.PI / 180; //Radians total angle
            verticalFov /= 2; //Radians half angle.
            double horizontal_fov = Math.Atan(width * Math.Tan(verticalFov) / height);

            horizontal_fov = 2 * horizontal_fov * 180 / Math.PI; //same steps inverted as in function above to compute vert fov.

            //Heads-up; do not ask Unity for horizontal fov.  Unity always wants to know vert fov.  It'll just reinflate it to the screen dims upon query.

            return (float)horizontal_fov;
        }

        /// <summary>
        /// Cross of up with the unit view direction: up (0,1,0) looking along +z gives (1,0,0). An
        /// up parallel to the view direction gives the zero vector.
        /// </summary>
        public static Vector3 calculateRight(Vector3 pos, Vector3 tar, Vector3 up)
        {
            //Defines the viewing direction, then up x direction = right-hand vector.
            Vector3 to_src_temp = tar - pos;
            to_src_temp.Normalize();
            Vector3 right = Vector3.Cross(up, to_src_temp);
            right.Normalize();
            return right;
        }

        /// <summary>
        /// Direct flights always ease in and out. In play, only LINEAR_PLUS and SPLINE ease, and
        /// only around bookmarks that hold: ACCELERATE after a start bookmark with a real wait,
        /// DECELERATE into an end bookmark with one, both when both wait, and constant speed (NONE)
        /// otherwise.
        /// </summary>
        private AccelerationType computeAccelerationType(float animWaitTime, BookmarkScene[] bookmarks,
            Animation.PathType pathType, bool calledFromPlay, Animation.RestrictedPlayPermissions restrictedPermissions)
        {
            AccelerationType returnType;
            if (calledFromPlay == false)
            {
                returnType = AccelerationType.ACC_AND_DEC;
            }
            else
            {
                returnType = AccelerationType.NONE;
                if (pathType == Animation.PathType.LINEAR_PLUS ||
                    pathType == Animation.PathType.SPLINE)
                {
                    if (bookmarks[1] != null)
                    {
                        float waitTime = animWaitTime;
                        if ((restrictedPermissions == null) && bookmarks[1].getUseWaitTime())
                        {
                            waitTime = bookmarks[1].getWaitTime();
                        }
                        if (waitTime > 0.001)
                            returnType = AccelerationType.ACCELERATE;
                    }
                    if (bookmarks[2] != null)
                    {
                        float waitTime = animWaitTime;
                        if ((restrictedPermissions == null) && bookmarks[2].getUseWaitTime())
                        {
                            waitTime = bookmarks[2].getWaitTime();
                        }
                        if (waitTime > 0.001)
                        {
                            if (returnType == AccelerationType.ACCELERATE)
                                returnType = AccelerationType.ACC_AND_DEC;
                            else
                                returnType = AccelerationType.DECELERATE;
                        }
                    }
                }
            }
            return returnType;
        }

        internal void hideAnnotation()
        {
            // Setting an empty string is how the annotation is hidden; showAnnotation puts text
            // back.
            ZENBEVIO.UI.DesktopUI.Instance.AnnotationText.text = "";
        }

        /// <summary>
        /// Index names that match the dest_dof_values layout in goTo: 0 focal plane, 1 shallow-deep
        /// factor, 2 and 3 their changes over the flight.
        /// </summary>
        public enum DOFValues {
            DOF_FOCAL_PLANE = 0,
            DOF_SHALLOW_DEEP = 1,
            DOF_FOCAL_PLANE_RANGE=2,
            DOF_SHALLOW_DEEP_RANGE=3
        }

        /// <summary>
        /// Static, so every instance shares it; goTo holds it for the whole flight.
        /// </summary>
        public static object lockGoTo = new object();
        /// <summary>
        /// Created on first use and shared from then on; assignPostProcessingToDOFSettings writes
        /// into it when no bookmark is current.
        /// </summary>
        internal static DOFEffectSettings getGeneralDOFSettings()
        {
            if (generalDOFEffectSettings == null)
            {
                generalDOFEffectSettings = new DOFEffectSettings();
            }
            return generalDOFEffectSettings;
        }
        private enum AccelerationType { NONE, ACCELERATE, DECELERATE, ACC_AND_DEC };
        private static DOFEffectSettings generalDOFEffectSettings = null;

        private AccelerationType accType;
        /// <summary>
        /// Spline control points for the current flight, written by goTo before each flight and
        /// read every frame by calcInterpolatedPositionAndOrientation. There is one set per
        /// component, so one spline flight at a time uses them.
        /// </summary>
        private Vector3 p0;
        private Vector3 p1;
        private Vector3 p2;
        private Vector3 p3;
        private Vector3 t0;
        private Vector3 t1;
        private Vector3 t2;
        private Vector3 t3;

        /// <summary>
        /// Eased progress from 0 to 1 of the current flight, written by computePercentOfDistance
        /// and read by goTo's loop to detect the end.
        /// </summary>
        private float percentDist;
        /// <summary>
        /// Turns elapsed seconds into eased progress, then blends fov and DOF linearly by it, moves
        /// origin and target along a spline or along straight lines, and derives the up vector. For
        /// example, LINEAR play 1 s into a 4 s flight covering 8 units gives progress 0.25 and
        /// places the origin 2 units along dirPos.
        /// </summary>
        private float calcInterpolatedPositionAndOrientation(
            bool calledFromPlay,
            Animation.PathType animPathType, 
            string annoText, 
            Vector3 startPos,
            Vector3 startTar, 
            Vector3 startUp, 
            float startFov, 
            Vector3 destUp,
            bool needToInterpolateUp, 
            int fov_dir, 
            float fov_range, 
            float[] dofValues, 
            float distance,
            float distanceTar,
            Vector3 dirPos,
            Vector3 dirTar,
            ref Vector3 curRight,
            ref Vector3 cur_up,
            ref Vector3 cur_origin,
            ref Vector3 cur_target,
            ref Vector3 cur_upv,
            ref float cur_fov,
            float[] dofResults,
            float secs_elapsed,
            float totalTime)
        {
            float elapsedPcnt = secs_elapsed / totalTime;
            computePercentOfDistance(accType, animPathType, secs_elapsed, totalTime, elapsedPcnt);  // Also sets percentDist
            // The annotation appears once progress passes 60 percent of the flight.
            if (percentDist > .6f)
            {
                // show annotation part way thorugh flight, if any
                showAnnotation(annoText, calledFromPlay);
            }

            //
            //Fov
            //
            cur_fov = percentDist * fov_dir * fov_range + startFov;

            //
            //DOF and FOV
            //
            dofResults[0] = (percentDist * dofValues[2] + dofValues[0]);
            // Focal plane is kept within 0 and MAXIMUM_FOCAL_PLANE_DISTANCE, and the shallow-deep
            // factor within 0 and 1.
            dofResults[0] = Math.Min(Math.Max(dofResults[0], 0), DOFEffectSettings.MAXIMUM_FOCAL_PLANE_DISTANCE);
            dofResults[1] = (percentDist * dofValues[3] + dofValues[1]);
            dofResults[1] = Math.Min(Math.Max(dofResults[1], 0), 1);

            if (animPathType == Animation.PathType.SPLINE)
            {
                // Progress drives the spline parameter directly, so the segment runs from point 1
                // at 0 to point 2 at 1.
                float t = percentDist;
                float t_2 = t * t;
                float t_3 = t_2 * t;
                cur_origin[0] = catmullRom(p0[0], p1[0], p2[0], p3[0], t, t_2, t_3);
                cur_origin[1] = catmullRom(p0[1], p1[1], p2[1], p3[1], t, t_2, t_3);
                cur_origin[2] = catmullRom(p0[2], p1[2], p2[2], p3[2], t, t_2, t_3);

                cur_target[0] = catmullRom(t0[0], t1[0], t2[0], t3[0], t, t_2, t_3);
                cur_target[1] = catmullRom(t0[1], t1[1], t2[1], t3[1], t, t_2, t_3);
                cur_target[2] = catmullRom(t0[2], t1[2], t2[2], t3[2], t, t_2, t_3);
            }
            else if (animPathType == Animation.PathType.LINEAR
                     || animPathType == Animation.PathType.LINEAR_PLUS)
            {
                // Each of origin and target moves its own share of its distance, so both arrive
                // together.
                var path = percentDist * distance;
                var tarMov = percentDist * distanceTar;
                cur_origin[0] = startPos.x + path * dirPos.x;
                cur_origin[1] = startPos.y + path * dirPos.y;
                cur_origin[2] = startPos.z + path * dirPos.z;
                cur_target[0] = startTar.x + tarMov * dirTar.x;
                cur_target[1] = startTar.y + tarMov * dirTar.y;
                cur_target[2] = startTar.z + tarMov * dirTar.z;
            }

            //
            //Up vector
            //
            calcAnimUpVector(needToInterpolateUp, ref cur_up, startUp, destUp, ref curRight, cur_origin, cur_target, percentDist);
            cur_upv[0] = cur_up.x;
            cur_upv[1] = cur_up.y;
            cur_upv[2] = cur_up.z;

            //Return fov
            return cur_fov;
        }

        /// <summary>
        /// With interpolation, up is a straight blend of start and destination, normalized again;
        /// if the blend nearly cancels, for example (0,1,0) to (0,-1,0) at 0.5, world up is used.
        /// Otherwise up is rebuilt every frame from world up and the view direction, which keeps
        /// the horizon level.
        /// </summary>
        public static void calcAnimUpVector(bool needToInterpolateUp, ref Vector3 cur_up, Vector3 startUp, Vector3 destUp, ref Vector3 curRight, Vector3 cur_origin, Vector3 cur_target, float destWeight)
        {
            if (needToInterpolateUp)
            {
                cur_up.x = ((1 - destWeight) * startUp.x) + (destWeight * destUp.x);
                cur_up.y = ((1 - destWeight) * startUp.y) + (destWeight * destUp.y);
                cur_up.z = ((1 - destWeight) * startUp.z) + (destWeight * destUp.z);
                if ((Math.Abs(cur_up.x) < 0.001f) && (Math.Abs(cur_up.y) < 0.001f) && (Math.Abs(cur_up.z) < 0.001f))
                {
                    Vector3 upv = Vector3.up;
                    cur_up.x = upv.x;
                    cur_up.y = upv.y;
                    cur_up.z = upv.z;
                }
                else
                {
                    cur_up.Normalize();
                }
            }
            else
            {
                //Compute right-hand vector from current position.
                Vector3 locForRight = new Vector3(cur_target[0] - cur_origin[0], cur_target[1] - cur_origin[1],
                    cur_target[2] - cur_origin[2]);
                curRight = Vector3.Cross(Vector3.up, locForRight);
                cur_up = Vector3.Cross(locForRight, curRight);
                cur_up.Normalize();
            }
        }

        /// <summary>
        /// Uniform Catmull-Rom on one coordinate: t = 0 gives p1 and t = 1 gives p2, with tangents
        /// (p2-p0)/2 and (p3-p1)/2. For example, points 0, 1, 2, 3 at t = 0.5 give 1.5.
        /// </summary>
        private float catmullRom(float p0, float p1, float p2, float p3, float t, float t_2, float t_3)
        {
            return 0.5f * ((2.0f * p1) + (-p0 + p2) * t + (2.0f * p0 - 5.0f * p1 + 4 * p2 - p3) * t_2 + (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t_3);
        }

        /// <summary>
        /// LINEAR uses the elapsed fraction x, while LINEAR_PLUS and SPLINE use the cosine ease (1
        /// - cos πx)/2; the acceleration type then adjusts that. At x = 0.25 the cosine ease gives
        /// 0.146, ACCELERATE turns it into 0.146·0.75 + 0.0625 = 0.172, DECELERATE into 0.146·0.25
        /// + 0.1875 = 0.224, and NONE uses x itself, whatever the path type.
        /// </summary>
        private void computePercentOfDistance(AccelerationType accType, Animation.PathType animPathType, float secs_elapsed, float totalTime, float elapsedPcnt)
        {
            if (secs_elapsed > totalTime)
            {
                percentDist = 1;
            }
            else
            {
                switch (animPathType)
                {
                    case Animation.PathType.LINEAR:
                        percentDist = elapsedPcnt;
                        break;
                    case Animation.PathType.LINEAR_PLUS:
                    case Animation.PathType.SPLINE:
                        percentDist = (float)(Math.Cos((elapsedPcnt * Math.PI) + Math.PI) + 1) * 0.5f;
                        break;
                    default:
                        break;
                }

                switch (accType)
                {
                    case AccelerationType.ACC_AND_DEC:
                        break;
                    case AccelerationType.ACCELERATE:
                        percentDist = (percentDist * (1 - elapsedPcnt)) + (elapsedPcnt * elapsedPcnt);
                        break;
                    case AccelerationType.DECELERATE:
                        percentDist = (percentDist * elapsedPcnt) + (elapsedPcnt * (1 - elapsedPcnt));
                        break;
                    case AccelerationType.NONE:
                        percentDist = elapsedPcnt;
                        break;
                    default:
                        break;
                }
            }

            // Keeps progress within 0 and 1 whatever the formulas above produced.
            if (percentDist > 1)
            {
                percentDist = 1;
            }
            else if (percentDist < 0)
            {
                percentDist = 0;
            }
        }
    }
}
