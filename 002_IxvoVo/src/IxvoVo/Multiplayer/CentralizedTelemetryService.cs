using System;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Assets.IxvoVo.Scripts.Multiplayer.Transport;
using IxvoVo.Multiplayer;
using OVR;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SocialPlatforms.Impl;
using UnityInput = UnityEngine.Input;
using UnityEngine.XR;
using UnityEngine.XR.WSA;
using UnityEngine.XR.WSA.Input;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace IxvoVo.Multiplayer
{
	public class CentralizedTelemetryService
	{

		/// <summary>
		/// Major and minor version bytes written at the start of every packet; incoming packets
		/// with a higher number are logged but still parsed.
		/// </summary>
		public static readonly byte[] ICE_FLURRY_VERSION = new byte[] { 2, 0 }; // this is hardcoded on the Flurry Server too, so it can properly response to clients that are close enough to connect
		/// <summary>
		/// Written after the last sample; a packet whose trailing four bytes differ is reported as
		/// corrupt or incompatible.
		/// </summary>
		public static readonly byte[] PACKET_CLOSE_MAGIC_VALUE = new byte[] { 28, 225, 206, 187 };
		/// <summary>
		/// Consecutive write failures tolerated before Disconnect; any successful write resets the
		/// count.
		/// </summary>
		private static readonly int ERROR_THRESHOLD = 120;
		public static int PACKET_BUFFER_SIZE = 70000;
		public static bool DEBUG_PACKET_CONTENTS = false;

		/// <summary>
		/// Static, so the failure count is shared across all instances.
		/// </summary>
		private static int errorCount = 0;
		private MultiplayerManager multiplayerService;
		private string iceFlurryServerAddress;
		private int iceFlurryServerPort;
		private bool IsConnected = false;
		private bool hasHeardBackFromServer = false;
		private Transport transport;
		/// <summary>
		/// Holds received packets while an artificial telemetry delay is active, oldest first.
		/// </summary>
		private LinkedList<TelemetryPacket> telemetryPacketQueue = new LinkedList<TelemetryPacket>();

		// tracking errors in version numbers. These flags are to make sure we only log them once to avoid spamming the log
		public bool hasEncounteredMajorVersionError = false;
		public bool hasEncounteredMinorVersionError = false;

		// serialisation stuff
		private MemoryStream telemetryDataStreamOut = new MemoryStream(PACKET_BUFFER_SIZE);
		/// <summary>
		/// Reused for every incoming packet; ProcessMessage resets its length before copying in new
		/// bytes.
		/// </summary>
		private MemoryStream telemetryDataStreamIn = new MemoryStream(PACKET_BUFFER_SIZE);
		private int numSamplesWritten = 0;

		/// <summary>
		/// Keyed by player uniqueId; lock it when touching it, since it is written under that lock
		/// here.
		/// </summary>
		public Dictionary<long, TransitionData> transitioningPlayers = new Dictionary<long, TransitionData>();

		public class TransitionData
		{
			public Player player;
			public long newStageId;
			public float startTime;
			public GameObject[] list;
		}

		public CentralizedTelemetryService(MultiplayerManager multiplayerService, Transport transport)
		{
			this.multiplayerService = multiplayerService;
	        this.transport = transport;
		}

		/**
		 * Starts the transport, then sends an "initialization" packet telling the server details of the transmitter
		 */
		public void Connect()
		{
			UnityEngine.Debug.Log("Starting Centralised Telemetry...");
			// Resetting the error count lets a reconnect start with the full failure budget.
			errorCount = 0;


			try
			{
				transport.Start();
				// Must be set before SendInitializationPacket, because SendSelfPacket writes
				// nothing while disconnected.
				IsConnected = true;
				SendInitializationPacket();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.Log("Centralised Telemetry failed to start because:");
				UnityEngine.Debug.LogException(e);
			}
		}


		public void Disconnect()
		{
			UnityEngine.Debug.Log("Stopping Centralised Telemetry...");
			IsConnected = false;
			transport.Close();
			// Rewinds the outgoing buffer so a half-built packet is not sent after reconnecting.
			telemetryDataStreamOut.Seek(0, SeekOrigin.Begin);
		}

		private void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				Disconnect();
			}
			else
			{
				// Only reconnects on resume if the connection manager still considers the session
				// connected.
				if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
				{
					Connect();
				}
			}
		}

		public ushort GetLocalPort()
		{
			return transport.GetPort();
		}

		/**
		 * Checks to see if anything has been sent from the server, and then queues it to be processed in the right order.
		 * The polling of the socket happens in a different thread than where this method is called from, so it could happen at any point in the server loop.
		 * 
		 * This needs to be lined up in the right place in the order of processing in Unity so it properly sends things at the right place,
		 * and receives things at the right place to prevent strange effects where one object gets modified after something else was supposed to be modified in its parent
		 */
		public void ProcessPendingMessages()
		{
			if (IsConnected)
			{
				try
				{
					byte[] bytes = transport.Read();
					// Drains every datagram available this frame; Read returns null when none are
					// left.
					while (bytes != null)
					{
						
						// With a delay set, packets are queued by arrival time and released only
						// once older than the delay. Example: with a 0.5 s delay, a packet stamped
						// 5,000,000 ticks before currentTime is 0.5 s old and still waits, since
						// the test is strictly greater.
						if (multiplayerService.telemetryTimeDelayInSeconds > 0)
						{

							long currentTime = DateTime.Now.Ticks;
	                        TelemetryPacket tp = new TelemetryPacket();
							tp.data = bytes;
							tp.timeStamp = currentTime;
							telemetryPacketQueue.AddLast(tp);
							tp = telemetryPacketQueue.First();

							// Ticks are 100 ns, so multiplying by 1e-7 gives seconds.
							while (telemetryPacketQueue.Count > 0 && (currentTime - tp.timeStamp) * 1e-7 > multiplayerService.telemetryTimeDelayInSeconds)
							{
								// Taken off the queue first, so a packet that fails to process does not
								// stay at its head.
								telemetryPacketQueue.RemoveFirst();
								ProcessMessage(tp.data);
								// First() throws once the last queued packet is removed; the outer
								// catch then abandons the rest of this frame's reads.
								tp = telemetryPacketQueue.First();
							}
						}
						else
						{
							ProcessMessage(bytes);
						}

					    if(hasHeardBackFromServer == false)
					    {
					        UnityEngine.Debug.Log("Heard back from Flurry server for the first time");
					        hasHeardBackFromServer = true;
					    }    
						bytes = transport.Read();
					}
				}
				catch (Exception e)
				{
					UnityEngine.Debug.Log(e.Message + e.StackTrace);
				}
			}
		}

	    /***
		 * Actually processes a single message from the telemetry stream.
		 */
		private void ProcessMessage(byte[] bytes)
		{
			// Clearing before writing stops bytes from a longer earlier packet remaining past the
			// end of this one.
			telemetryDataStreamIn.SetLength(0);
			telemetryDataStreamIn.Write(bytes, 0, bytes.Length);
			telemetryDataStreamIn.Position = 0;

			// Check version validity
			byte[] version = readByteArray(2);

			// The minor check below is skipped after a major error so only the more serious
			// mismatch gets reported.
			if (version[0] > ICE_FLURRY_VERSION[0] && !hasEncounteredMajorVersionError)
			{
				hasEncounteredMajorVersionError = true;
				UnityEngine.Debug.LogError("Encountered at least one ICEflurry packet of a higher major version! (local: " + GetVersionNumberAsString(ICE_FLURRY_VERSION) + ", remote: " + GetVersionNumberAsString(version));
			}
			if (version[0] == ICE_FLURRY_VERSION[0] && version[1] > ICE_FLURRY_VERSION[1] && !hasEncounteredMajorVersionError && !hasEncounteredMinorVersionError)
			{
				hasEncounteredMinorVersionError = true;
				UnityEngine.Debug.LogWarning("Encountered at least one ICEflurry packet of a higher minor version. (local: " + GetVersionNumberAsString(ICE_FLURRY_VERSION) + ", remote: " + GetVersionNumberAsString(version));
			}

			// The length and id fields are read to advance the stream but are not used.
			uint packetLength = readUInt32();
			uint multiplayerID = readUInt32();
			int numSampleGroups = readUInt16();

			for (int i = 0; i < numSampleGroups; i++)
			{
				// Stops early if the packet has fewer groups than its header declares, instead of
				// reading past the end.
				if (!hasRemainingInput())
				{
					break;
				}
				processSampleGroup();
			}

			// Still checked after an early stop; then the short read yields zero bytes and the
			// check fails.
			if (!processMagicValueSection())
			{
				UnityEngine.Debug.LogError("An ICEflurry packet ended without the correct magic value; either bad data was given or ICEflurry versions are incompatible.");
			}
		}


		public static string GetVersionNumberAsString(byte[] bytes)
		{
			return bytes[0] + "." + bytes[1];
		}

		/// <summary>
		/// Compares the next four bytes with PACKET_CLOSE_MAGIC_VALUE; returns false on the first
		/// mismatch.
		/// </summary>
		public bool processMagicValueSection()
		{
			byte[] magicValue = readByteArray(PACKET_CLOSE_MAGIC_VALUE.Length);

			int i = 0;
			foreach (byte b in magicValue)
			{
				if (b != PACKET_CLOSE_MAGIC_VALUE[i])
				{
					return false;
				}
				i++;
			}
			return true;
		}

	    /**
		 * Processes a sample group, but does not actually interpret the meaning of the sample at this point in time.
		 */
		private void processSampleGroup()
		{
			// Group layout: 8-byte sender identifier, 8-byte send time in Unix milliseconds, then
			// a 2-byte sample count.
			SampleGroupHeader sampleGroupHeader = new SampleGroupHeader
			{
				flurryIdentifier = readLong(),
				remoteTime = readLong()
			};
			ushort numSamples = readUInt16();
			for (int i = 0; i < numSamples; i++)
			{
				if (!hasRemainingInput())
				{
					break;
				}
				processSample(sampleGroupHeader);
			}
		}

		private bool hasRemainingInput()
		{
			return telemetryDataStreamIn.Position < telemetryDataStreamIn.Length;
		}

	    /***
		 * Reads a sample of a certain type and does the appropriate action.
		 * New types of samples should be added here.
		 */
		private void processSample(SampleGroupHeader sampleGroupHeader)
		{
			// Sample types are not length-prefixed, so an unknown type reads no payload and later
			// samples in the packet are misaligned.
			SampleType type = readSampleType();

			if (type == SampleType.PLAYER_EFFECTOR)
			{
				TelemetryDatum telemetryDatum = readPlayerEffectorSample(sampleGroupHeader);
				processPlayerEffectorSample(sampleGroupHeader, telemetryDatum);
			}
			else if (type == SampleType.STAGE)
			{
				Vector3 stagePos = Vector3.zero;
				Quaternion stageRot = Quaternion.identity;
				long stageId = readPlayerStageSample(ref stagePos, ref stageRot);
				processPlayerStageSample(sampleGroupHeader, stageId, stagePos, stageRot);
			}
			else if (type == SampleType.REAL_SPACE_CENTRE)
			{
				readAndProcessRealSpaceCentreSample(sampleGroupHeader);
			}
			else if (type == SampleType.SKELETON)
			{
				readAndProcessSkeletonSample(sampleGroupHeader);
			}
			else if (type == SampleType.DRAGGED_ENTITY)
			{
				readAndProcessDraggedEntity(sampleGroupHeader);
			}
		}

		private void readAndProcessSkeletonSample(SampleGroupHeader sampleGroupHeader)
		{
			// The skeleton payload is always read in full so the stream stays aligned, even when
			// no matching player or client exists.
			OptitrackToFlurryStreamingClient target = null;
			try
			{
				if (MultiplayerManager.Instance != null)
				{
					Player p = MultiplayerManager.Instance.findPlayerByFlurryIdentifier(sampleGroupHeader.flurryIdentifier);
					if (p != null)
					{
						target = OptiTrackManager.Instance.getFlurryClientForPlayer(p);
					}
				}
				if (target != null)
	            {
	                target.startUpdateSkeletonState();
	            }
	            
				// Layout: version byte, packet type, asset type and a 2-byte count, then count
				// entries shaped by the packet type.
				byte version = readByteArray(1)[0];
				byte packetType = readByteArray(1)[0];
				byte assetType = readByteArray(1)[0];
				ushort count = readUInt16();
				for (int i = 0; i < count; i++)
				{
					if (!hasRemainingInput())
					{
						break;
					}
					// Types 1 and 2 are read and discarded; only type 3 segment poses are applied.
					if (packetType == 1)
					{
						// RigidBodyDefinition
						byte nameLen = readByteArray(1)[0];
						Vector3 offset = readVector3D();
					}
					else if (packetType == 2)
					{
						// SegmentDefinition
						byte segmentNameLength = readByteArray(1)[0];
						Quaternion offset = readQuaternion();
					}
					else if (packetType == 3)
					{
						// SegmentPose
						int segmentID = readByteArray(1)[0] & 0xFF;
						Vector3 pos = readVector3D();
						Quaternion rot = readQuaternion();
						if (target != null)
						{
							target.UpdateSkeletonState(0, segmentID, pos, rot);
						}
					}
					else
					{
						// An unknown entry type ends the loop because its size cannot be known.
						break;
					}
				}
			}
			finally
			{
				// endUpdateSkeletonState always follows a successful startUpdateSkeletonState,
				// even if reading throws.
				if (target != null)
				{
					target.endUpdateSkeletonState();
				}
			}
		}

		private void readAndProcessDraggedEntity(SampleGroupHeader sampleGroupHeader)
	    {
			// All fields are read before the sender check so the stream stays aligned when our own
			// echo is ignored.
			long entityId = readLong();
			Vector3 entityPosition = readVector3D();
			Quaternion entityOrientation = readQuaternion();

			// Our own drags come back through the server and are dropped here so they are not
			// previewed twice.
			if (sampleGroupHeader.flurryIdentifier != MultiplayerManager.Instance.GetSelfFlurryIdentifier())
			{
				EntityDragDatum entityDragDatum = new EntityDragDatum(entityId, entityPosition, entityOrientation);
				EntityManager.Instance.DragObjectPreview(entityDragDatum);
			}
	    }

	    /**
	     * We have read a PLAYER_EFFECTOR data packet, and would now like to instantiate an appropriate object for this player for this data
	     * i.e. a head, a left hand, or a right hand.
	     */
	    private void processPlayerEffectorSample(SampleGroupHeader sampleGroupHeader, TelemetryDatum telemetryDatum)
		{
			// Samples from senders not yet known as players are discarded.
			Player player = MultiplayerManager.Instance.findPlayerByFlurryIdentifier(sampleGroupHeader.flurryIdentifier);
			if (player != null)
			{
				player.processPlayerEffectorSample(telemetryDatum.sourceTimestamp, (PlayerEffectorType)telemetryDatum.effectorType, telemetryDatum.position, telemetryDatum.orientation);
			}
		}

		/***
		 * Processes something that could tell us whether this player should be moved to a different stage.
		 */
		private void processPlayerStageSample(SampleGroupHeader sampleGroupHeader, long stageId, Vector3 stagePos, Quaternion stageRot)
		{
			Player player = MultiplayerManager.Instance.findPlayerByFlurryIdentifier(sampleGroupHeader.flurryIdentifier);
			if (player != null)
			{
				transitionPlayerToStage(player, stageId, stagePos, stageRot);
			}
		}

		private void transitionPlayerToStage(Player player, long stageId, Vector3 offStagePos, Quaternion offStageRot)
		{
			// If this is the first time we're hearing about our stage-having-ness
			// or lack thereof... just set it.
			if (player.stageId == -1L ||
				stageId == -1L ||
				player.stageId == -999L ||
				stageId == -999L)
			{
				player.stageId = stageId;
				player.offStagePos = offStagePos;
				player.offStageRot = offStageRot;
			}
			else
			{
				// Already know of this player's stage...
				if (player.stageId != stageId)
				{
					lock (transitioningPlayers)
					{
						if (transitioningPlayers.ContainsKey(player.playerDescription.uniqueId))
						{
							transitioningPlayers[player.playerDescription.uniqueId].newStageId = stageId;
						}
						else
						{
							TransitionData td = new TransitionData();
							td.player = player;
							td.newStageId = stageId;
							transitioningPlayers.Add(player.playerDescription.uniqueId, td);
						}
					}
				}
			}
		}

		/***
		 * Reads a sample type
		 */
		private SampleType readSampleType()
		{
			byte[] b = readByteArray(1);
			return (SampleType)b[0];
		}

		/***
		 * Reads a sample of the type PLAYER_EFFECTOR
		 */
		private TelemetryDatum readPlayerEffectorSample(SampleGroupHeader sampleGroupHeader)
		{
			ushort effectorType = readUInt16();
			// remoteTime is Unix milliseconds; e.g. 1000 becomes 00:00:01 UTC on 1 January 1970.
			DateTime utcSampleTimestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(sampleGroupHeader.remoteTime);
			Vector3 position = readVector3D();
			Quaternion orientation = readQuaternion();
			TelemetryDatum sample = new TelemetryDatum(effectorType, position, orientation, utcSampleTimestamp, DateTime.UtcNow);
			return sample;
		}

		/***
		 * Reads a sample of the type STAGE and returns the stage.
		 */
		private long readPlayerStageSample(ref Vector3 stagePos, ref Quaternion stageRot)
		{
			long stageId = readLong();
			// Only the -999 off-stage marker carries a position and rotation; any other id leaves
			// the caller's defaults.
			if (stageId == -999L)
			{
				stagePos = readVector3D();
				stageRot = readQuaternion();
			}
			return stageId;
		}

		/***
		 * Reads a sample of the type REAL_SPACE_CENTRE and process it
		 * This will take effect immediately and there is no interpolation
		 * whatsoever going on, since we don't need to worry about tracking
		 * issues per se.
		 */
		private void readAndProcessRealSpaceCentreSample(SampleGroupHeader sampleGroupHeader)
		{
			long locationHash = readLong();
			// Sent as unsigned 32-bit and cast to int, so values above int.MaxValue become
			// negative.
			int experienceCode = (int)readUInt32();
			Vector3 positionOffset = readVector3D();
			float yawRotation = readFloat();

			// The sample is always read to keep the stream aligned but only windowed AR clients
			// use it.
			if(ClientChooser.isWindowedARClient())
	        {
				MobileUIRootActions.Instance.DragNavigation.ProcessRealSpaceCentreUpdate(new SetRealSpaceCentreUpdate { timestamp = sampleGroupHeader.remoteTime, locationHash = locationHash, experienceCode = experienceCode, positionOffset = positionOffset, yawRotation = yawRotation});
			}
		}

		/***
		 * Sends a packet just to ourselves in order to make it easier to integrate this mode of communication with an existing synchronised timed system,
		 * such as the one in the editor.
		 */
		public void SendSelfPacket(object sampleDataObject)
		{
			SendSelfPacket(new object[] { sampleDataObject });
		}

		public void SendSelfPacket(object[] sampleDataObjects)
		{
			if (IsConnected)
			{
				// One shared buffer builds every packet, so building and sending are serialized by
				// this lock.
				lock (telemetryDataStreamOut)
				{

					addBytes(ICE_FLURRY_VERSION);
					long packetLengthBytesPos = telemetryDataStreamOut.Position;
					// Four bytes reserved for the total length, filled in once the whole packet is
					// written.
					addBytes(new byte[4]);
					addUInt32((uint)Settings.ExperienceCode); // packet multiplayer ID
					// Reset here because each addSampleHeader call increments the counter.
					numSamplesWritten = 0;				
					
					
					addUInt16(1); // 1 Sample group


					addInt64(MultiplayerManager.Instance.GetSelfFlurryIdentifier());
					addInt64(GetDateTimeAsLong());
					
					
					// Placeholder count, overwritten later with numSamplesWritten, since objects
					// of unknown type add no sample.
					long numSamplesWrittenSectionPos = telemetryDataStreamOut.Position;
					addUInt16(0);

					// Objects of any other type are silently skipped.
					foreach (object sampleDataObject in sampleDataObjects)
					{
						if (sampleDataObject is TelemetryDatum)
						{
							addTelemetrySamples(sampleDataObject as TelemetryDatum);
						}
						else if (sampleDataObject is StageDatum)
						{
							addPlayerStageSample(sampleDataObject as StageDatum);
						}
						else if (sampleDataObject is EntityDragDatum)
	                    {
							addDraggedEntitySample(sampleDataObject as EntityDragDatum);
	                    }
					}

					// Length equals the write position here because the stream is cleared after
					// each send.
					uint endPos = (uint)telemetryDataStreamOut.Length;
					telemetryDataStreamOut.Seek(numSamplesWrittenSectionPos, SeekOrigin.Begin);
					addUInt16((ushort)numSamplesWritten);
					telemetryDataStreamOut.Seek(endPos, SeekOrigin.Begin);

					numSamplesWritten = 0;
					addBytes(PACKET_CLOSE_MAGIC_VALUE);

					// The length includes the version bytes, header and trailing magic value; e.g.
					// an empty init packet is 2+4+4+2+8+8+2+4 = 34 bytes.
					uint length = (uint)telemetryDataStreamOut.Length;
					telemetryDataStreamOut.Seek(packetLengthBytesPos, SeekOrigin.Begin);
					addUInt32(length);
					telemetryDataStreamOut.Seek(0, SeekOrigin.End);
					try
					{
						// Checked again because Disconnect may have run while the packet was being
						// built.
						if (IsConnected)
						{
							transport.Write(telemetryDataStreamOut.ToArray(), (int)telemetryDataStreamOut.Length);
						}
						errorCount = 0;
					}
					catch (Exception e)
					{
						UnityEngine.Debug.Log("Caught an exception trying to write an ICEflurry message: " + e.Message);
						errorCount++;
						if (errorCount > ERROR_THRESHOLD)
						{
							UnityEngine.Debug.Log("Caught too many exceptions while trying to write an ICEflurry message. Disconnecting CentralizedTelemetryService.");
							Disconnect();
						}
					}

					// Truncating readies the shared buffer for the next packet, whether or not the
					// send worked.
					telemetryDataStreamOut.Seek(0, SeekOrigin.Begin);
					telemetryDataStreamOut.SetLength(0);
				}

			}
		}

		/***
		 * Adds a sample that is one of the types specified in TelemetryDatum
		 */
		private void addTelemetrySamples(TelemetryDatum telemetryDatum)
		{
			addPlayerEffectorSample(telemetryDatum);
		}

		private void addPlayerEffectorSample(TelemetryDatum telemetryDatum)
		{
			addSampleHeader(SampleType.PLAYER_EFFECTOR);
			addUInt16(telemetryDatum.effectorType);
			addVector3D(telemetryDatum.position);
			addQuaternion(telemetryDatum.orientation);
		}

		private void addDraggedEntitySample(EntityDragDatum datum)
	    {
			addSampleHeader(SampleType.DRAGGED_ENTITY);
			addInt64(datum.entityId);
			addVector3D(datum.position);
			addQuaternion(datum.orientation);
	    }

		private void addPlayerStageSample(StageDatum stageDatum)
		{
			addSampleHeader(SampleType.STAGE);
			addInt64(stageDatum.stageId);
			// Must match readPlayerStageSample: pose fields are written only for the -999
			// off-stage id.
			if (stageDatum.stageId == -999L)
			{
				addVector3D(stageDatum.pos);
				addQuaternion(stageDatum.rot);
			}
		}

		/***
		 * Adds a sample header for a sample of the specified type to the telemetry stream
		 */
		public void addSampleHeader(SampleType sampleType)
		{
			// One type byte per sample; it also counts the sample for the header's count field.
			addBytes(new byte[] { (byte)(int)sampleType });
			numSamplesWritten++;
		}

		/**
		 * The init packet is essentially an ordinary packet, but with zero telemetry data points.
		 * It serves to announce our presence to the server, so it can associate our ip/port combination with our id.
		 */
	    public void SendInitializationPacket()
		{
		    UnityEngine.Debug.Log("Sending ICEFlurry Initialization packet, My IP:" + MultiplayerManager.Instance.getLocalIP());

		    SendSelfPacket(new object[] { });
		}

		private void addIPAddressBytes(string ipAddress)
		{
			telemetryDataStreamOut.Write(ipAddress.Split('.').Select(octetString => { return byte.Parse(octetString); }).ToArray(), 0, 4);
		}

		/// <summary>
		/// All add methods append at the stream's current position, which SendSelfPacket moves to
		/// patch reserved fields.
		/// </summary>
		private void addBytes(byte[] bytes)
		{
			telemetryDataStreamOut.Write(bytes, 0, bytes.Length);
		}

		private void addVector3D(Vector3 value)
		{
			addFloat(value.x);
			addFloat(value.y);
			addFloat(value.z);
		}

		private void addQuaternion(Quaternion value)
		{
			addFloat(value.x);
			addFloat(value.y);
			addFloat(value.z);
			addFloat(value.w);
		}

		/// <summary>
		/// The wire is big-endian; flipEndianness assumes the host is little-endian, as
		/// BitConverter is on the usual platforms.
		/// </summary>
		private void addFloat(float value)
		{
			telemetryDataStreamOut.Write(flipEndianness(BitConverter.GetBytes(value)), 0, 4);
		}

		private void addUInt16(ushort value)
		{
			telemetryDataStreamOut.Write(flipEndianness(BitConverter.GetBytes(value)), 0, 2);
		}
		private void addUInt32(uint value)
		{
			telemetryDataStreamOut.Write(flipEndianness(BitConverter.GetBytes(value)), 0, 4);
		}

		private void addInt64(long value)
		{
			telemetryDataStreamOut.Write(flipEndianness(BitConverter.GetBytes(value)), 0, 8);
		}

		private Vector3 readVector3D()
		{
			return new Vector3(readFloat(), readFloat(), readFloat());
		}

		private Quaternion readQuaternion()
		{
			return new Quaternion(readFloat(), readFloat(), readFloat(), readFloat());
		}
		/// <summary>
		/// A short read leaves trailing zero bytes instead of failing, so truncated packets decode
		/// as partly zero values.
		/// </summary>
		private float readFloat()
		{
			byte[] bytes = new byte[4];
			telemetryDataStreamIn.Read(bytes, 0, 4);
			return BitConverter.ToSingle(flipEndianness(bytes), 0);
		}

		private ushort readUInt16()
		{
			byte[] bytes = new byte[2];
			telemetryDataStreamIn.Read(bytes, 0, 2);
			return BitConverter.ToUInt16(flipEndianness(bytes), 0);
		}
		private uint readUInt32()
		{
			byte[] bytes = new byte[4];
			telemetryDataStreamIn.Read(bytes, 0, 4);
			return BitConverter.ToUInt32(flipEndianness(bytes), 0);
		}

		private int readInt()
		{
			byte[] bytes = new byte[4];
			telemetryDataStreamIn.Read(bytes, 0, 4);
			return BitConverter.ToInt32(flipEndianness(bytes), 0);
		}

		private long readLong()
		{
			// CanRead is true for an open MemoryStream even at its end, so the 0 fallback only
			// applies to a closed stream.
			if (telemetryDataStreamIn.CanRead)
			{
				byte[] bytes = new byte[8];
				telemetryDataStreamIn.Read(bytes, 0, 8);
				return BitConverter.ToInt64(flipEndianness(bytes), 0);
			}
			return 0;
		}

		private byte[] readByteArray(int numBytes)
		{
			byte[] bytes = new byte[numBytes];
			telemetryDataStreamIn.Read(bytes, 0, numBytes);
			return bytes;
		}

		private IPAddress readIP4Address()
		{
			return new IPAddress(readByteArray(4));
		}

		/***
		 * Reverses the order of the bytes in the byte array to invert endianness.
		 */
		public static byte[] flipEndianness(byte[] bytesIn)
		{
			int length = bytesIn.Length;
			byte[] bytesOut = new byte[length];
			for (int i = 0; i < length; i++)
			{
				bytesOut[length - i - 1] = bytesIn[i];
			}
			return bytesOut;
		}

		public static long GetDateTimeAsLong()
	    {
			return GetDateTimeAsLong(DateTime.UtcNow);
	    }

		/// <summary>
		/// Whole milliseconds since the Unix epoch, truncated; e.g. 1970-01-01 00:00:01.5 UTC gives
		/// 1500.
		/// </summary>
		public static long GetDateTimeAsLong(DateTime dateTime)
	    {
			return (long)dateTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		private class TelemetryPacket
		{
			public byte[] data;
			public long timeStamp;
		}
	}
}
