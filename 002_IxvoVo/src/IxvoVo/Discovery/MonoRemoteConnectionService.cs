/*
 * Listens on a TCP port for connection requests. Each request is a fixed-size header followed by a
 * body of key=value lines, and it is turned into an endpoint description handed to
 * NotifyReceivedConnectionRequest. StartListening starts the listener and a background thread that
 * begins the first asynchronous accept, then idles until isListening is cleared. Each accept
 * callback queues the next accept before reading its own client. StopListening clears isListening
 * before stopping the listener, and the callbacks rely on that flag to tell shutdown from other
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO;

using UnityEngine;

namespace IxvoVo.Discovery {
    internal class MonoRemoteConnectionService : ConnectionRequestService {
        
        Thread connectionRequestListeningThread;
        TcpListener listeningServer;

        public MonoRemoteConnectionService() {
            // Binds to Settings.discoveryAddress when it is set, otherwise to all interfaces.
            // IPAddress.Parse throws on malformed text, so construction fails with it.
            listeningServer = new TcpListener(Settings.discoveryAddress != null ? IPAddress.Parse(Settings.discoveryAddress) : IPAddress.Any, CONNECTION_REQUEST_PORT);
        }
        
        protected override void StartListening() {
            connectionRequestListeningThread = new Thread(new ThreadStart(ConnectionRequestListeningLoop));
            connectionRequestListeningThread.Name = "connectionRequestListeningThread";
            connectionRequestListeningThread.IsBackground = true;

            isListening = true;
            listeningServer.Start();
            connectionRequestListeningThread.Start();
        }

        public override void StopListening() {
            // Cleared before Stop, so accept callbacks that fault on the stopped listener see
            // false and return through their exception filters.
            isListening = false;
            listeningServer.Stop();
        }

        void ConnectionRequestListeningLoop() {
            // Only the first accept starts here, since each HandleConnection chains the next one.
            // The loop just keeps this thread alive until StopListening.
            listeningServer.BeginAcceptTcpClient(HandleConnection, listeningServer);
            while (isListening) {
                Thread.Sleep(500);
            }
        }

        void HandleConnection(IAsyncResult handleConnectionResult) {
            TcpListener listener = (TcpListener) handleConnectionResult.AsyncState;
            TcpClient client;
            try {
                client = listener.EndAcceptTcpClient(handleConnectionResult);
            } catch (Exception) when (!isListening) {
                return; // StopListening stopped the listener while it waited.
            }

            if (!isListening) {
                client.Close();
                return;
            }
            // Accepts the next request, from this peer or another.
            try {
                listener.BeginAcceptTcpClient(HandleConnection, listener);
            } catch (Exception) when (!isListening) {
                // StopListening stopped the listener meanwhile.
            }

            Debug.Log("Received connection request connection!");

            client.NoDelay = true;
            client.LingerState = new LingerOption(true, 5);

            NetworkStream stream = client.GetStream();

            byte[] metadataBuffer = new byte[CONTENTS_OFFSET_START];

            // Polls every 50 ms until the whole header is buffered, so the single Read below can
            // take all of it.
            while (client.Available < CONTENTS_OFFSET_START) {
               Thread.Sleep(50);
            }

            stream.Read(metadataBuffer, 0, metadataBuffer.Length);

            bool headerMatches = metadataBuffer.Take(MAGIC_NUMBER_HEADER.Length).SequenceEqual(MAGIC_NUMBER_HEADER)
                && metadataBuffer.Skip(MAGIC_NUMBER_HEADER.Length).Take(VERSION_NUMBER.Length).SequenceEqual(VERSION_NUMBER);
            if (!headerMatches) {
                client.Close();
                return;
            }

            // Bytes 6 and 7 form a big-endian body length. For example, 0x01 and 0x2C give
            // 256*1+44 = 300 bytes.
            ushort packetSize = (ushort)(256 * metadataBuffer[6] + metadataBuffer[7]);
            // Waits the same way for the full body before reading it.
            while (client.Available < packetSize) {
                Thread.Sleep(50);
            }
            byte[] contents = new byte[packetSize];

            stream.Read(contents, 0, contents.Length);

            string connectionRequestSource = Encoding.ASCII.GetString(contents, 0, contents.Length);

            IxvoVoEndpointDescription endpointDescription = new IxvoVoEndpointDescription();
            StringReader reader = new StringReader(connectionRequestSource);
            string line = "";
            while ((line = reader.ReadLine()) != null) {
                // Splits on every '=', so only the text between the first and second '=' becomes
                // the value. Lines without '=' are skipped.
                string[] holder = line.Split('=');
                if (holder.Length < 2) {
                    continue;
                }
                string key = holder[0];
                string value = holder[1];

                // Keys match case-insensitively. A repeated identifier or description keeps the
                // last value, while each address line is appended.
                if (key.ToLower().Equals("identifier")) {
                    endpointDescription.Identifier = value;
                }

                if (key.ToLower().Equals("address")) {
                    if (endpointDescription.Addresses == null) {
                        endpointDescription.Addresses = new List<string>();
                    }
                    endpointDescription.Addresses.Add(value);
                }

                if (key.ToLower().Equals("description")) {
                    endpointDescription.DescriptionText = value;
                }
            }

            reader.Close();
            client.Close();

            // Raised on the accept callback's thread, after the client is already closed.
            NotifyReceivedConnectionRequest(endpointDescription);
        }
    }
}
