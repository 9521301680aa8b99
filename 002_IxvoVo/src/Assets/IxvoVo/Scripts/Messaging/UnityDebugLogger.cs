/*
 * Adapts the messaging library's logger interface to Unity's console. Each level has its own
 * enabled flag, fixed at construction, and a disabled level returns before any string is built.
 * Enabled calls go through write, which prefixes a local timestamp, the level and the logger name.
 * Only ERROR entries go to Debug.LogError; the other levels use Debug.Log. The overloads that take
 * an exception append its message and stack trace on separate lines.
 */
using System;
using System.Text;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging {
    /// <summary>
    /// This class connects the message service to the debug types used within Unity. provides logging for
    /// <see cref="MessageService{T}">MessageService</see>
    /// 
    /// Implements the messaging library's ILogger.
    /// </summary>
    internal class UnityDebugLogger : ILogger {

        // [constants]
        private const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss,fff";


        // [fields]
        private string name;
        /// <summary>
        /// These flags are set only in the constructor and never change, so the Is*Enabled
        /// properties report fixed values for the life of this instance.
        /// </summary>
        private bool infoEnabled, warnEnabled, errorEnabled, debugEnabled;

        public bool IsInfoEnabled {
            get {
                return infoEnabled;
            }
        }
        public bool IsWarnEnabled {
            get {
                return warnEnabled;
            }
        }
        public bool IsErrorEnabled {
            get {
                return errorEnabled;
            }
        }
        public bool IsDebugEnabled {
            get {
                return debugEnabled;
            }
        }


        public UnityDebugLogger(string name, bool infoEnabled, bool warnEnabled, bool errorEnabled, bool debugEnabled) {
            this.name = name;
            this.infoEnabled = infoEnabled;
            this.warnEnabled = warnEnabled;
            this.errorEnabled = errorEnabled;
            this.debugEnabled = debugEnabled;
        }


        public void Debug(string message) {
            if(debugEnabled) {
                write(message, "DEBUG");
            }
        }
        /// <summary>
        /// The message, the exception message and the stack trace are joined with
        /// Environment.NewLine, giving three lines after the prefix. Because its members are read,
        /// e must not be null when the level is enabled.
        /// </summary>
        public void Debug(string message, Exception e) {
            if(debugEnabled) {
                StringBuilder sb = new StringBuilder();
                sb.Append(message);
                sb.Append(Environment.NewLine);
                sb.Append(e.Message);
                sb.Append(Environment.NewLine);
                sb.Append(e.StackTrace);
                write(sb.ToString(), "DEBUG");
            }
        }


        public void Error(string message) {
            if(errorEnabled) {
                // Passing true sends the entry to Debug.LogError, so errors appear as errors in
                // the Unity console; every other level uses the two-argument write.
                write(message, "ERROR", true);
            }
        }
        public void Error(string message, Exception e) {
            if(errorEnabled) {
                StringBuilder sb = new StringBuilder();
                sb.Append(message);
                sb.Append(Environment.NewLine);
                sb.Append(e.Message);
                sb.Append(Environment.NewLine);
                sb.Append(e.StackTrace);
                write(sb.ToString(), "ERROR", true);
            }
        }


        public void Info(string message) {
            if(infoEnabled) {
                write(message, "INFO");
            }
        }
        public void Info(string message, Exception e) {
            if(infoEnabled) {
                StringBuilder sb = new StringBuilder();
                sb.Append(message);
                sb.Append(Environment.NewLine);
                sb.Append(e.Message);
                sb.Append(Environment.NewLine);
                sb.Append(e.StackTrace);
                write(sb.ToString(), "INFO");
            }
        }


        public void Warn(string message) {
            if(warnEnabled) {
                write(message, "WARN");
            }
        }
        public void Warn(string message, Exception e) {
            if(warnEnabled) {
                StringBuilder sb = new StringBuilder();
                sb.Append(message);
                sb.Append(Environment.NewLine);
                sb.Append(e.Message);
                sb.Append(Environment.NewLine);
                sb.Append(e.StackTrace);
                write(sb.ToString(), "WARN");
            }
        }


        /// <summary>
        /// Shorthand for the non-error levels, which always log through Debug.Log.
        /// </summary>
        private void write(string msg, string level) {
            write(msg, level, false);
        }
        private void write(string msg, string level, bool error) {
            StringBuilder sb = new StringBuilder();
            // The timestamp is local time with milliseconds after a comma. A line then reads
            // timestamp, space, level such as INFO, space, the logger name, " - " and the message.
            sb.Append(DateTime.Now.ToString(DATETIME_FORMAT));
            sb.Append(" ");
            sb.Append(level);
            sb.Append(" ");
            sb.Append(name);
            sb.Append(" - ");
            sb.Append(msg);
            if(error) {
                UnityEngine.Debug.LogError(sb.ToString());
            }
            else {
                UnityEngine.Debug.Log(sb.ToString());
            }
        }
    }
}
