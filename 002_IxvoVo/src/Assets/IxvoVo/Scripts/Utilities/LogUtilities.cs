using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Utilities {

    /// <summary>
    /// This class provides functionality for sending a log message to the IxvoVo servers.  
    /// The IxvoVo servers are identified by the url as depicted below.
    /// 
    /// This class provides the ability to use multithreading to asynchronously send the messages.
    /// </summary>
    public class LogUtilities {

        /// <summary>
        /// Sends a crash report to the server with the specified parameters.
        /// </summary>
        /// <param name="version">The client release version [needs to be x.x.x].</param>
        /// <param name="stackTrace">The stacktrace associated with the error.</param>
        /// <param name="requiresSupport">Whether or not the crash report requires support.</param>
        /// <param name="files">Any files that should be attached to the crash report.</param>
        public static void SendCrashToIceJam(string version, string stackTrace, bool requiresSupport, string[] files) {
            // Crash reports use the same string for the log type and the title, so the server sees
            // both fields with one value.
            SendToIceJam(version, "IxvoVo_Client_Crash", "IxvoVo_Client_Crash", stackTrace, requiresSupport, files);
        }

        /// <summary>
        /// Sends an error report to the server with the specified parameters.
        /// </summary>
        /// <param name="version">The client release version [needs to be x.x.x].</param>
        /// <param name="message">The message associated with the error.</param>
        /// <param name="requiresSupport">Whether or not the crash report requires support.</param>
        /// <param name="files">Any files that should be attached to the crash report.</param>
        public static void SendErrorReportToIceJam(string version, string message, bool requiresSupport, string[] files) {
            // Error reports use a separate string for type and title so they stay apart from crash
            // reports on the server side.
            SendToIceJam(version, "IxvoVo_Client_ErrRep", "IxvoVo_Client_ErrRep", message, requiresSupport, files);
        }

        /// <summary>
        /// Sends an entry to the ice jam system.
        /// </summary>
        /// <param name="version">The version of the IR client [major.minor.release].</param>
        /// <param name="logType">The type for the ice jam issue.</param>
        /// <param name="title">The title of the issue to be opened.</param>
        /// <param name="body">The body of the issue to be opened.</param>
        /// <param name="requiresSupport">Whether the issue requires support.</param>
        /// <param name="files">[optional] An array into which the files to include should be stored.</param>
        private static void SendToIceJam(string version, string logType, string title, string body, bool requiresSupport, string[] files) {
            try {
                // sanitize any \r\n
                string sanitizedBody;
                // A null body is sent as an empty emailBody field rather than left out, so the
                // parameter set always has the same seven keys.
                if(body != null) {
                    // CRLF is replaced before a lone LF; the other way round would leave a stray
                    // carriage return in front of each break tag. Example: "a\r\nb\nc" becomes
                    // "a<br/>b<br/>c".
                    sanitizedBody = body.Replace("\r\n", "<br/>");
                    sanitizedBody = sanitizedBody.Replace("\n", "<br/>");
                }
                else {
                    sanitizedBody = "";
                }

                // Dictionary.Add throws on a duplicate key, so each field name must appear only
                // once here.
                IDictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("productKey", "N-A");
                parameters.Add("version", version);
                parameters.Add("email", "N-A");
                parameters.Add("title", title);
                parameters.Add("emailBody", sanitizedBody);
                parameters.Add("requiresSupport", requiresSupport ? "Y" : "N");
                parameters.Add("logType", logType);
                // This call only renames the files and queues the request; the upload runs later
                // on the send thread, so the catch below sees no errors from the upload itself.
                WebUtilities.SendMultipartRequest((global::IxvoVo.Settings.LogsUrl ?? "http://logs.example") + "/recordlog", parameters, files);
            }
            catch (WebException e) {
                Debug.LogError("WebException: " + e);
            }
            catch (Exception e) {
                Debug.LogError("Exception: " + e);
            }
        }
    }

    /// <summary>
    /// This is a singleton that represents a cache of log lines to write out at once.
    /// </summary>
    public class CacheLog {

        /// <summary>
        /// The default flush threshold is 1000 lines per key unless SetLogCacheSize sets another
        /// value.
        /// </summary>
        private int cacheSize = 1000;
        private LinkedList<String> logLines = new LinkedList<String>();
        /// <summary>
        /// There is one cache per key object, and entries are never removed. Keys are compared by
        /// the key's own Equals and GetHashCode.
        /// </summary>
        private static Dictionary<object, CacheLog> logs = new Dictionary<object, CacheLog>();

        /// <summary>
        /// This creates the cache for the key if needed. A new size takes effect on the next added
        /// line and leaves the lines already held in place.
        /// </summary>
        public static void SetLogCacheSize(object key, int numLines) {
            if(!logs.ContainsKey(key)) {
                logs.Add(key, new CacheLog());
            }
            logs[key].cacheSize = numLines;
        }

        /// <summary>
        /// Logs a line out to the Unity logs, only re-submitting after
        /// cache size is reached.
        /// </summary>
        /// <param name="line">The line to log.</param>
        public static void LogLine(object key, String line) {
            // The dictionary is static and has no lock, so calls from more than one thread at once
            // can corrupt it.
            if(!logs.ContainsKey(key)) {
                logs.Add(key, new CacheLog());
            }
            logs[key].AddLine(line);
        }

        private void AddLine(String lineToAdd) {
            logLines.AddLast(lineToAdd);
            // The flush happens only once the count goes past cacheSize, so each batch holds
            // cacheSize + 1 lines. Example: with size 1000, the 1001st line writes all 1001 lines
            // at once. Lines still held below the threshold are never written out.
            if(logLines.Count > cacheSize) {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach(String line in logLines) {
                    sb.AppendLine(line);
                }
                Debug.Log(sb.ToString());
                logLines.Clear();
            }
        }
    }
}
