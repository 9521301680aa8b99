using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using IxvoVo;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Utilities {
    /// <summary>
    /// The WebUtilities class is a collection of convienient utility methods related to working with the
    /// Hypertext Transfer Protocol (HTTP).  The <see cref="SendMultipartRequest(string,System.Collections.Generic.IDictionary{string,string},string[])">SendMultipartRequest</see> intializes and
    /// utilizes a seperate thread to send all of the data.  This utilization is so that the main thread is not afftected and
    /// continues to process IxvoVo at a live pace.
    /// </summary>
    public class WebUtilities {

        // [constants]
        private const string FORM_DATA_PARAM_KEY_VALUE_SEPARATOR = "=";
        /// <summary>
        /// FORM_DATA_PARAM_SEPARATOR and the key/value separator belong to url-encoded forms and
        /// are not used by the multipart body built below.
        /// </summary>
        private const string FORM_DATA_PARAM_SEPARATOR = "&";

        // [fields]
        private static Queue<RequestInfo> pendingRequests = new Queue<RequestInfo>();
        
        // helper class to keep track of request info as we queue it onto our thread
        private class RequestInfo {
            public string uri;
            public IDictionary<string, string> dataParams;
            public string[] files;

            public RequestInfo(string uri, IDictionary<string, string> dataParams, string[] files) {
                this.uri = uri;
                this.dataParams = dataParams;
                this.files = files;
            }
        }



        /// <summary>
        /// This counter is used for each temp file that we need to store. Increment this counter after each time we create a new
        /// temp file. This counter is only ever used in the SendMultipartRequest method.
        /// </summary>
        private static int TempCounter = 0;

        private static Thread sendThread = null;


        /// <summary>
        /// Sends an http request using the specified parameters.
        /// </summary>
        /// <param name="uri">The target uri to use</param>
        /// <param name="dataParams">The data parameters to submit with the request.</param>
        public static void SendMultipartRequest(string uri, IDictionary<string, string> dataParams) {
            SendMultipartRequest(uri, dataParams, null);
        }

        /// <summary>
        /// Sends an http request using the specified parameters.
        /// </summary>
        /// <param name="uri">The target uri to use</param>
        /// <param name="dataParams">The data parameters to submit with the request.</param>
        /// <param name="files">The files to upload, should be full paths to the files.</param>
        public static void SendMultipartRequest(string uri, IDictionary<string, string> dataParams, string[] files) {
            // This stays null when no files are given, and the send thread then skips the file
            // parts.
            string[] tempFiles = null;
            if(files != null) {
                // generate the temporary files
                tempFiles = new string[files.Length];
                for(int i = 0; i < files.Length; i++) {

                    // Each path must contain a dot. Without one, LastIndexOf returns -1 and
                    // Substring throws before anything is queued. Example: "C:/logs/out.txt" with
                    // counter 3 becomes "C:/logs/out3.txt".
                    int idx = files[i].LastIndexOf(".");
                    string afterName = files[i].Substring(idx);
                    string beforeName = files[i].Substring(0, idx);
                    string tempName = beforeName + TempCounter + afterName;
                    // TempCounter is a static field updated without a lock, so two threads calling
                    // this at once can produce the same temp name.
                    TempCounter++;
                    // Any old file already at the temp name is removed first, because File.Move
                    // fails when the target exists.
                    File.Delete(tempName);
                    // The source file is moved rather than copied, so it no longer exists at its
                    // original path after this call.
                    File.Move(files[i], tempName);
                    tempFiles[i] = tempName;
                }
            }
            // The queue is shared with the send thread, so it is only touched while holding its
            // lock.
            lock (pendingRequests) {
                pendingRequests.Enqueue(new RequestInfo(uri, dataParams, tempFiles));
            }
            Debug.Log("Successfully queued up an ice jam log request");
            // The thread is created only once and is never restarted.
            if (sendThread == null) {
                sendThread = new Thread(SendThreadBody);
                sendThread.Name = "ice jam Send Thread";
                // A background thread does not keep the process alive at exit, so requests still
                // in the queue are dropped when the app quits.
                sendThread.IsBackground = true;
                sendThread.Start();
            }
            Debug.Log("Successfully started the send thread");
        }

        private static void SendThreadBody() {
            // This loop polls the queue without sleeping or waiting, so it keeps a core busy even
            // when the queue is empty.
            while(true) {
                RequestInfo currentRequest = null;
                lock (pendingRequests) {
                    if (pendingRequests.Count > 0) {
                        currentRequest = pendingRequests.Dequeue();
                    }
                }
                if (currentRequest != null) {
                    try {
                    DateTime now = System.DateTime.Now;
                    // The boundary comes from the clock ticks in hex. It must not appear inside
                    // any part content, or the server will split the body at the wrong place.
                    string boundary = "----------------------------" +
                                      now.Ticks.ToString("x");
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(currentRequest.uri);
                    httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                    httpWebRequest.Method = "POST";
                    httpWebRequest.Timeout = 9000;
                    httpWebRequest.KeepAlive = true;

                    Stream memStream = new MemoryStream();


                    // The CRLF before the dashes ends the previous part. That is also why the very
                    // first part begins with a blank line.
                    byte[] boundarybytes =
                    System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                    byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");

                    // A form field is written with its boundary built into the format string, so
                    // field parts do not use boundarybytes.
                    string keyBoundary = "\r\n--" + boundary +
                                         "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";

                    if (currentRequest.dataParams != null) {
                        foreach (string key in currentRequest.dataParams.Keys) {
                            // Values are put in as they are with no escaping. A key that contains
                            // a quote would break the Content-Disposition header.
                            string formitem = string.Format(keyBoundary, key, currentRequest.dataParams[key]);
                            byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                            memStream.Write(formitembytes, 0, formitembytes.Length);
                        }
                    }

                    const string filePartHeader =
                    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n" +
                     "Content-Type: application/octet-stream\r\n\r\n";


                    if (currentRequest.files != null) {
                        for (int i = 0; i < currentRequest.files.Length; i++) {
                            memStream.Write(boundarybytes, 0, boundarybytes.Length);
                            // The name comes from the request time and is only precise to the
                            // second, so every file in one request gets the same upload name.
                            string tempFileName = string.Format("ixvovo_{0}_{1}_{2}_{3}_{4}_{5}.log", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                            string header = string.Format(filePartHeader, "logFile", tempFileName);
                            byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                            memStream.Write(headerbytes, 0, headerbytes.Length);

                            // The file is read from the temp path made when the request was
                            // queued, and it is left on disk after the upload.
                            using (FileStream fileStream = new FileStream(currentRequest.files[i], FileMode.Open,
                                FileAccess.Read)) {
                                byte[] buffer = new byte[1024];
                                int bytesRead = 0;
                                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0) {
                                    memStream.Write(buffer, 0, bytesRead);
                                }
                            }
                        }
                    }


                    // The closing boundary ends with two dashes and is written last. The server
                    // needs it to know that the final part is complete.
                    memStream.Write(trailer, 0, trailer.Length);

                    // The whole body is built in memory first so that the exact length is known
                    // before the request stream is opened.
                    httpWebRequest.ContentLength = memStream.Length;

                    using (Stream requestStream = httpWebRequest.GetRequestStream()) {
                        memStream.Position = 0;
                        byte[] tempBuffer = new byte[memStream.Length];
                        memStream.Read(tempBuffer, 0, tempBuffer.Length);
                        memStream.Close();
                        requestStream.Write(tempBuffer, 0, tempBuffer.Length);
                    }

                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse()) {
                        // Both branches set sendComplete, so the flag means the request has
                        // finished, not that it succeeded. An exception skips this and leaves the
                        // flag unset.
                        if ((int)httpWebResponse.StatusCode == 200) {
                            Debug.Log("Web request complete");
                            ApplicationStateManager.sendComplete = true;
                        }
                        else {
                            Debug.Log("Web request error: " + httpWebResponse.StatusCode);
                            ApplicationStateManager.sendComplete = true;
                        }
                    }
                    }
                    catch (Exception e) {
                        Debug.Log("Web request failed: " + e.Message);
                    }
                }
            }
        }
    }
}
