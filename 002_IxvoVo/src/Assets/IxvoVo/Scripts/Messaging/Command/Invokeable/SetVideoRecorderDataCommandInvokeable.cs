/*
 * Applies video-recorder settings from a SETVIDDATA message in which every field is optional.
 * invoke scans the message's boolean, int, string and double maps for known keys and issues one
 * task per setting: recording on or off, frame size, output folder and frame tick time. Tasks are
 * handed to Execute in that order, and each one writes one or two values to CameraControl or
 * SettingsManager when run.
 */
using System;
using System.Collections.Generic;
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;

using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;
using AldeVan;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class SetVideoRecorderDataCommandInvokeable : AbstractUnityCommandInvokeable
    {

        public const string TYPE = "SETVIDDATA";
        const string OUT_FOLDER = "OUT_FOLDER";
        const string WIDTH = "WIDTH";
        const string HEIGHT = "HEIGHT";
        const string RECORDING = "RECORDING";
        const string TICK_NANO = "TICK_NANO";


        public SetVideoRecorderDataCommandInvokeable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            // Each typed map is checked for null before iterating, so a message without booleans,
            // ints, strings or doubles simply skips the settings of that type.
            if (args.getAllBooleans() != null)
            {
                foreach (KeyValuePair<string, bool> e in args.getAllBooleans())
                {
                    if (e.Key.Equals(RECORDING))
                    {
                        Execute(new SetVideoRecordingTask(e.Value));
                    }
                }
            }

            bool frameSizeUpdated = false;
            // These defaults fill in whichever dimension is missing. A message with only
            // WIDTH=1920 yields a 1920 by 720 frame, and one with neither key creates no size task
            // at all.
            int width = 1280;
            int height = 720;

            if (args.getAllInts() != null)
            {
                foreach (KeyValuePair<string, int> e in args.getAllInts())
                {
                    if (e.Key.Equals(WIDTH))
                    {
                        // Width and height share one flag, so a single size task covers both,
                        // whichever of the two arrived.
                        frameSizeUpdated = true;
                        width = e.Value;
                    }
                    else if (e.Key.Equals(HEIGHT))
                    {
                        frameSizeUpdated = true;
                        height = e.Value;
                    }
                }
            }

            if (frameSizeUpdated)
            {
                Execute(new SetVideoFrameSizeTask(width, height));
            }

            if (args.getAllStrings() != null)
            {
                foreach (KeyValuePair<string, string> e in args.getAllStrings())
                {
                    if (e.Key.Equals(OUT_FOLDER))
                    {
                        Execute(new SetVideoFrameOutputFolderTask(e.Value));
                    }
                }
            }

            if (args.getAllDoubles() != null)
            {
                foreach (KeyValuePair<string, double> e in args.getAllDoubles())
                {

                    // TICK_NANO is matched only in the double map; the same key sent as an int or
                    // a string is not picked up by this loop.
                    if (e.Key.Equals(TICK_NANO))
                    {
                        Execute(new SetVideoFrameTickTimeNanoSecondsTask(e.Value));
                    }
                }
            }
        }

        public class SetVideoFrameOutputFolderTask : AbstractUnityTask
        {
            string folder;

            public SetVideoFrameOutputFolderTask(string folder)
            {
                this.folder = folder;
            }
            

            public override void Execute()
            {
                CameraControl.Instance.VideoFrameOutputFolder = folder;
            }

        }
        public class SetVideoFrameSizeTask : AbstractUnityTask
        {
            int width, height;

            public SetVideoFrameSizeTask(int width, int height)
            {
                this.width = width;
                this.height = height;
            }


            public override void Execute()
            {
                CameraControl.Instance.VideoFrameWidth = width;
                CameraControl.Instance.VideoFrameHeight = height;
            }
            
        }
        public class SetVideoRecordingTask : AbstractUnityTask
        {
            bool recording;

            public SetVideoRecordingTask(bool recording)
            {
                this.recording = recording;
            }

            /// <summary>
            /// Sets VideoRecorderModeActive to the received flag, true or false.
            /// </summary>
            public override void Execute()
            {
                if (recording)
                {
                    SettingsManager.Instance.VideoRecorderModeActive = true;
                }
                else
                {
                    SettingsManager.Instance.VideoRecorderModeActive = false;
                }
            }

        }
        public class SetVideoFrameTickTimeNanoSecondsTask : AbstractUnityTask
        {
            double frameTimeNanoSeconds;

            public SetVideoFrameTickTimeNanoSecondsTask(double frameTimeNanoSeconds)
            {
                this.frameTimeNanoSeconds = frameTimeNanoSeconds;
            }

            public override void Execute()
            {
                // Converts nanoseconds to seconds for the static TickFrameSeconds; 33,333,333 ns
                // becomes about 0.0333 s, one frame at 30 frames per second.
                CameraControl.TickFrameSeconds = frameTimeNanoSeconds * 1e-9;
            }

        }

    }

}
