/*
 * Decodes PLAY_CTRL messages that drive bookmark-based camera playback and turns each one into a
 * PlaybackControlCommandTask. invoke does nothing unless Settings.connectDirectlyToICE is set and
 * the client type is NORMAL_3D. It then branches on the TYPE string for play, stop, go-to,
 * bookmark update and play-option update. Bookmarks arrive as parallel arrays that
 * extractBookmarksData combines into BookmarkScene objects, and readPlayOptions lays optional
 * booleans over the defaults. The task keeps whichever fields its constructor filled and, when
 * executed, calls CameraControl, SoundManager and the desktop playback UI according to the same
 * TYPE string.
 */
using System;
using System.Collections.Generic;
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;

using net.zalvevex.wellania.namedpipe.messaging.message;
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo;
using AldeVan;


namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class PlaybackControlCommandInvocable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "PLAY_CTRL";

        private const string MSG_ANIMATION_NAME = "ANM";
        private const string MSG_NAME = "NM";
        private const string MSG_TYPE = "TYPE";

        private const string MSG_PATH_TYPE = "PT";
        private const string MSG_DATA = "PD";


        /// <summary>
        /// MSG_NAME and the keys from here to MSG_DOF_DS name the parallel per-bookmark arrays read
        /// by extractBookmarksData. MSG_POS, MSG_TAR and MSG_UP hold three floats per bookmark, and
        /// the others hold one entry each.
        /// </summary>
        private const string MSG_ANNO = "A";
        private const string MSG_USE_WAIT = "UW";
        private const string MSG_WAIT = "W";
        private const string MSG_USE_FLY = "UF";
        private const string MSG_FLY = "F";

        private const string MSG_POS = "BP";
        private const string MSG_TAR = "BT";
        private const string MSG_UP = "BU";

        private const string MSG_FOV = "FOV";

        private const string MSG_DOF = "DE";
        private const string MSG_DOF_DIST = "DD";
        private const string MSG_DOF_DS = "DS";
        /// <summary>
        /// Optional boolean keys read by readPlayOptions; when one is absent, the matching
        /// PlayOptions field keeps its default value.
        /// </summary>
        private const string SHOW_ANNOTATIONS = "SHOW_ANNO";
        private const string REPEAT = "REP";
        private const string REVERSE = "REV";
        private const string PING_PONG = "PING";




        public PlaybackControlCommandInvocable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            string type = args.getString(MSG_TYPE);

            // Playback messages are ignored entirely, with no task created, unless the direct ICE
            // connection setting is on and this client runs as the normal 3D client.
            if (!Settings.connectDirectlyToICE || ClientChooser.GetClientType() != ClientChooser.ClientType.NORMAL_3D)
            {
                return;
            }
            if (type.Equals(AldeVan.Animation.PLAY_TYPE))
            {
                string animName = args.getString(MSG_ANIMATION_NAME);
                string pathTypeString = args.getString(MSG_PATH_TYPE);
                // Enum.Parse needs the exact name of a PathType member and throws
                // ArgumentException for any other string, which aborts the whole message.
                AldeVan.Animation.PathType pathType = (AldeVan.Animation.PathType)Enum.Parse(typeof(AldeVan.Animation.PathType), pathTypeString);
                // The four timing values are positional: indices 0 and 2 are flags where any
                // nonzero value means true, index 1 is the wait time and index 3 the fly-to time.
                // For example, {1, 2.5, 0, 4} turns waiting on with 2.5 and flying off while still
                // storing 4.
                float[] timingOptions = args.getFloatArray(MSG_DATA);

                AldeVan.Animation anim = new AldeVan.Animation(animName);
                anim.setPathType(pathType);
                anim.setUseWaitTime(timingOptions[0] != 0f ? true : false);
                anim.setWaitTime(timingOptions[1]);
                anim.setUseFlyToTime(timingOptions[2] != 0f ? true : false);
                anim.setFlyToTime(timingOptions[3]);
                PlayOptions playOptions = readPlayOptions(args);
                AldeVan.Animation.RestrictedPlayPermissions restrictedPermissions = null;

                // Fills the animation's own bookmark list in place, so anim must be constructed
                // before this call.
                extractBookmarksData(args, anim);

                Execute(new PlaybackControlCommandTask(type, anim, restrictedPermissions, playOptions));
            }
            else if (type.Equals(AldeVan.Animation.STOP_TYPE))
            {
                // Stop carries no animation and only the default options; the task needs nothing
                // but its type.
                Execute(new PlaybackControlCommandTask(type, null, null, PlayOptions.DEFAULT));
            }
            else if (type.Equals(AldeVan.Animation.GOTO_TYPE))
            {
                //Read args and send task.
                string pathTypeString = args.getString(MSG_PATH_TYPE);
                AldeVan.Animation.PathType pathType = (AldeVan.Animation.PathType)Enum.Parse(typeof(AldeVan.Animation.PathType), pathTypeString);
                float[] data = args.getFloatArray(MSG_DATA);
                // GOTO packs its four values into MSG_DATA in a different order from PLAY: index 0
                // is the fly-to time, 1 calledFromPlay, 2 forceTimeBased and 3 firstSegment, and
                // the last three are true when nonzero. For example, {3, 0, 1, 1} flies for 3 with
                // time-based motion forced on a first segment.
                float animFlyToTime = data[0];
                bool firstSegment = data[3] != 0f ? true : false;

                bool calledFromPlay = data[1] != 0f ? true : false;
                bool forceTimeBased = data[2] != 0f ? true : false;


                // A nameless animation serves only as a container here; its single bookmark
                // becomes the go-to target.
                AldeVan.Animation anim = new AldeVan.Animation();
                extractBookmarksData(args, anim);

                PlayOptions playOptions = readPlayOptions(args);

                // A go-to needs exactly one bookmark; with zero or several, the message is dropped
                // without a task or any reply.
                if (anim.getBookmarks().Count == 1)
                {
                    AldeVan.BookmarkScene book = anim.getBookmarks()[0];

                    Execute(new PlaybackControlCommandTask(type, animFlyToTime, book, calledFromPlay, forceTimeBased, firstSegment, pathType, playOptions));
                    return;
                }
                else
                {
                    return;
                }
            }
            else if (type.Equals(AldeVan.Animation.UPDATE_BOOKMARK_TYPE))
            {
                AldeVan.Animation anim = new AldeVan.Animation();
                extractBookmarksData(args, anim);

                // Same one-bookmark rule as go-to; the replacement bookmark is later handed to
                // CameraControl.UpdateBookmark.
                if (anim.getBookmarks().Count == 1)
                {
                    AldeVan.BookmarkScene book = anim.getBookmarks()[0];

                    Execute(new PlaybackControlCommandTask(type, book));
                    return;
                }
                else
                {
                    return;
                }
            }
            else if (type.Equals(AldeVan.Animation.UPDATE_PLAY_OPTIONS))
            {
                // Only the playback flags change; no animation or bookmark is built.
                PlayOptions playOptions = readPlayOptions(args);


                Execute(new PlaybackControlCommandTask(type, playOptions));

            }


        }

        /// <summary>
        /// Starts from PlayOptions.DEFAULT and sets only the flags present as booleans in the
        /// message. A message carrying just REP keeps the default annotation, ping-pong and reverse
        /// settings.
        /// </summary>
        private PlayOptions readPlayOptions(MessageData args)
        {
            PlayOptions playOptions = PlayOptions.DEFAULT;
            if (args.containsBoolean(SHOW_ANNOTATIONS))
            {
                playOptions.SHOW_ANNOTATIONS = args.getBoolean(SHOW_ANNOTATIONS);
            }

            if (args.containsBoolean(PING_PONG))
            {
                playOptions.PING_PONG = args.getBoolean(PING_PONG);
            }

            if (args.containsBoolean(REVERSE))
            {
                playOptions.REVERSE = args.getBoolean(REVERSE);
            }

            if (args.containsBoolean(REPEAT))
            {
                playOptions.REPEAT = args.getBoolean(REPEAT);
            }

            return playOptions;
        }


        /// <summary>
        /// Builds one BookmarkScene per annotation and appends it to the list that
        /// anim.getBookmarks returns. The annotation array length sets the count, so every other
        /// array needs at least as many entries, and pos, tar and up at least three times as many,
        /// or indexing throws.
        /// </summary>
        private static void extractBookmarksData(MessageData args, AldeVan.Animation anim)
        {

            string[] name = args.getStringArray(MSG_NAME);
            string[] anno = args.getStringArray(MSG_ANNO);
            bool[] useWait = args.getBooleanArray(MSG_USE_WAIT);
            float[] wait = args.getFloatArray(MSG_WAIT);

            bool[] useFly = args.getBooleanArray(MSG_USE_FLY);
            float[] fly = args.getFloatArray(MSG_FLY);

            float[] pos = args.getFloatArray(MSG_POS);
            float[] tar = args.getFloatArray(MSG_TAR);
            float[] up = args.getFloatArray(MSG_UP);

            float[] fov = args.getFloatArray(MSG_FOV);

            bool[] dof = args.getBooleanArray(MSG_DOF);
            float[] dofDist = args.getFloatArray(MSG_DOF_DIST);
            float[] dofDs = args.getFloatArray(MSG_DOF_DS);

            List<AldeVan.BookmarkScene> books = anim.getBookmarks();

            for (int i = 0; i < anno.Length; i++)
            {
                // Vectors are stored flat, three floats per bookmark, so bookmark i=2 reads
                // indices 6, 7 and 8. The z component is negated on the way in, so (1, 2, 3)
                // becomes (1, 2, -3).
                Vector3 position = new Vector3(pos[(i * 3)], pos[(i * 3) + 1], -pos[(i * 3) + 2]);
                Vector3 target = new Vector3(tar[(i * 3)], tar[(i * 3) + 1], -tar[(i * 3) + 2]);
                Vector3 upDir = new Vector3(up[(i * 3)], up[(i * 3) + 1], -up[(i * 3) + 2]);
                AldeVan.BookmarkScene bs = new AldeVan.BookmarkScene(name[i], position, target, upDir, fov[i]);

                bs.setAnnotation(anno[i]);
                bs.setUseFlyToTime(useFly[i]);
                bs.setFlyToTime(fly[i]);
                bs.setUseWaitTime(useWait[i]);
                bs.setWaitTime(wait[i]);

                // The depth-of-field distance is scaled by INCHES_TO_METERS before storing; the
                // flag and the third value pass through unchanged.
                AldeVan.DOFEffectSettings dofSettings = new AldeVan.DOFEffectSettings(dof[i], dofDist[i] * ConversionUtilities.INCHES_TO_METERS, dofDs[i]);


                bs.setDOFEffectSettings(dofSettings);


                // Bookmarks are appended in the order of the message arrays.
                books.Add(bs);
            }
        }
    }

    /// <summary>
    /// Carries one playback command to CameraControl. Each of its four constructors fills only the
    /// fields its command type needs and leaves the rest at their defaults, so Execute reads only
    /// the fields that match type.
    /// </summary>
    public class PlaybackControlCommandTask : AbstractUnityTask
    {

        string type;
        AldeVan.Animation animation;
        AldeVan.Animation.RestrictedPlayPermissions restrictedPermissions;
        float animFlyToTime;
        AldeVan.BookmarkScene bookmark;
        bool calledFromPlay;
        bool forceTimeBased;
        bool firstSegment;
        AldeVan.Animation.PathType pathtype;

        PlayOptions playOptions;

        /// <summary>
        /// Decides whether Execute brings the window to the front first. It is true for every
        /// constructor except the bookmark-update one, so bookmark edits do not take focus.
        /// </summary>
        bool focus3DWindow;


        internal PlaybackControlCommandTask(string type, float animFlyToTime, AldeVan.BookmarkScene bookmark, bool calledFromPlay, bool forceTimeBased, bool firstSegment, AldeVan.Animation.PathType pathtype, PlayOptions playOptions)
        {

            this.type = type;
            this.animFlyToTime = animFlyToTime;
            this.bookmark = bookmark;
            this.calledFromPlay = calledFromPlay;
            this.forceTimeBased = forceTimeBased;
            this.firstSegment = firstSegment;
            this.pathtype = pathtype;
            this.playOptions = playOptions;

            focus3DWindow = true;
        }


        internal PlaybackControlCommandTask(string type, AldeVan.Animation animation, AldeVan.Animation.RestrictedPlayPermissions restrictedPermissions, PlayOptions playOptions)
        {

            this.type = type;
            this.animation = animation;
            this.restrictedPermissions = restrictedPermissions;
            this.playOptions = playOptions;
            focus3DWindow = true;


        }

        /// <summary>
        /// Used for bookmark updates: play options are set to the defaults and the window is not
        /// focused.
        /// </summary>
        internal PlaybackControlCommandTask(string type, AldeVan.BookmarkScene bookmark)
        {
            this.type = type;
            this.bookmark = bookmark;
            this.playOptions = PlayOptions.DEFAULT;

            focus3DWindow = false;

        }

        internal PlaybackControlCommandTask(string type, PlayOptions playOptions)
        {
            this.type = type;
            this.playOptions = playOptions;

            focus3DWindow = true;
        }


        public override void Execute()
        {
			// With no CameraControl instance, the whole command is skipped, including the window
			// focus and the music changes.
			if (CameraControl.Instance != null)
            {

                if (focus3DWindow)
                {
                    SettingsManager.Instance.bringWindowToForeground();
                }


                if (type.Equals(AldeVan.Animation.PLAY_TYPE))
                {


                    SoundManager.Instance.PlayBackgroundMusic();
                    // The options are stored in the static icePlayOptions as well as passed to
                    // playBookmarks; the play-option update branch below overwrites that same
                    // field.
                    CameraControl.icePlayOptions = playOptions;
                    CameraControl.Instance.playBookmarks(animation, null, restrictedPermissions, false, playOptions);


                    // The desktop UI is optional, so its playback controls are updated only when
                    // an instance exists.
                    if (ZENBEVIO.UI.DesktopUI.Instance != null)
                        ZENBEVIO.UI.DesktopUI.Instance.PlaybackControlsUI.SetPlayingState();


                }
                else if (type.Equals(AldeVan.Animation.STOP_TYPE))
                {

                    SoundManager.Instance.StopBackgroundMusic();
                    CameraControl.Instance.stopBookmarks();

                    if (ZENBEVIO.UI.DesktopUI.Instance != null)
                        ZENBEVIO.UI.DesktopUI.Instance.PlaybackControlsUI.SetStoppedState();

                }
                else if (type.Equals(AldeVan.Animation.GOTO_TYPE))
                {

                    // goTo receives the values decoded from MSG_DATA unchanged, together with the
                    // single bookmark.
                    CameraControl.Instance.goTo(animFlyToTime, bookmark, calledFromPlay, forceTimeBased, firstSegment, pathtype, playOptions);

                }
                else if (type.Equals(AldeVan.Animation.UPDATE_BOOKMARK_TYPE))
                {
                    CameraControl.Instance.UpdateBookmark(bookmark);
                }
                else if (type.Equals(AldeVan.Animation.PAUSE_TYPE))
                {
                    SoundManager.Instance.PauseBackgroundMusic();
                    CameraControl.pausePressed();

                    if (ZENBEVIO.UI.DesktopUI.Instance != null)
                        ZENBEVIO.UI.DesktopUI.Instance.PlaybackControlsUI.SetPausedState();
                }
                else if (type.Equals(AldeVan.Animation.SKIP_BACK_TYPE))
                {
                    CameraControl.Instance.BackSkipDuringPlay();
                }
                else if (type.Equals(AldeVan.Animation.SKIP_FORWARD_TYPE))
                {
                    CameraControl.Instance.ForwardSkipDuringPlay();

                }
                else if (type.Equals(AldeVan.Animation.UPDATE_PLAY_OPTIONS))
                {
                    // Only the static options are replaced; playback is neither restarted nor
                    // stopped here.
                    CameraControl.icePlayOptions = playOptions;
                }
            }
        }
    }

}
