using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using WebSocketSharp;
using net.zalvevex.wellania.namedpipe.messaging.utility;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{

	using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
	using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;

	/// <summary>
	/// Turns a web socket's events into the blocking streams a client transport reads and writes.
	/// Only binary frames are accepted.
	/// </summary>
	public class WebSocketTransportAdapter
	{
		private static ILogger log = LoggerFactory.GetLogger(typeof(WebSocketTransportAdapter));

		private WebSocket webSocket;
		private BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
		private object internalLock = new object();
		private bool signalled;

		public bool Connected { get; private set; }

		public WebSocketTransportAdapter(WebSocket webSocket)
		{
			this.webSocket = webSocket;
		}

		public void OnOpen(object sender, EventArgs e)
		{
			Connected = true;
			Signalled();
		}

		public void OnMessage(object sender, MessageEventArgs e)
		{
			if (!e.IsBinary)
			{
				throw new InvalidOperationException("Web socket transport only accepts binary data");
			}
			frames.Add(e.RawData);
		}

		public void OnClose(object sender, CloseEventArgs e)
		{
			log.Info("Client web socket closed received: statusCode=" + e.Code + ", reason=" + e.Reason);
			frames.CompleteAdding();
			Signalled();
		}

		public void OnError(object sender, WebSocketSharp.ErrorEventArgs e)
		{
			log.Error("Client web socket error received: " + e.Message, e.Exception);
			Signalled();
		}

		public void WaitForConnect()
		{
			lock (internalLock)
			{
				if (!signalled)
				{
					Monitor.Wait(internalLock);
				}
			}
		}

		private void Signalled()
		{
			lock (internalLock)
			{
				signalled = true;
				Monitor.PulseAll(internalLock);
			}
		}

		public Stream GetInputStream()
		{
			return new FrameInputStream(frames);
		}

		public Stream GetOutputStream()
		{
			return new FrameOutputStream(webSocket);
		}

		/// <summary>
		/// Blocks until a frame arrives; gives the end of the stream once the socket has closed.
		/// </summary>
		private class FrameInputStream : InputStream
		{
			private BlockingCollection<byte[]> frames;
			private byte[] current = new byte[0];
			private int position;

			public FrameInputStream(BlockingCollection<byte[]> frames)
			{
				this.frames = frames;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				while (position == current.Length)
				{
					if (!frames.TryTake(out current, Timeout.Infinite))
					{
						current = new byte[0];
						return 0;
					}
					position = 0;
				}
				int read = Math.Min(count, current.Length - position);
				Array.Copy(current, position, buffer, offset, read);
				position += read;
				return read;
			}
		}

		/// <summary>
		/// Gathers what is written and sends it as one binary frame on Flush.
		/// </summary>
		private class FrameOutputStream : Stream
		{
			private WebSocket webSocket;
			private MemoryStream pending = new MemoryStream();

			public FrameOutputStream(WebSocket webSocket)
			{
				this.webSocket = webSocket;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				pending.Write(buffer, offset, count);
			}

			public override void Flush()
			{
				if (pending.Length > 0)
				{
					webSocket.Send(pending.ToArray());
					pending.SetLength(0);
				}
			}

			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}
	}
}
