/*
 * Keeps the latest skeleton and rigid-body poses pushed in by an external producer and serves them
 * to a FlurrySkeletonAnimator on a spawned avatar. On Awake it builds one fixed skeleton
 * definition of 21 bones, named after SkeletonName. It then copies that definition into the list
 * that GetSkeletonDefinition reads. A producer brackets its writes with startUpdateSkeletonState
 * and endUpdateSkeletonState, which hold the same monitor that the GetLatest methods take. Lookups
 * therefore do not interleave with a bracketed write, though they return the live state objects.
 * SetAvatar links an avatar's animator back to this client and parents it under AvatarAttachPoint;
 * DestroyAvatar tears that down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;







namespace IxvoVo
{
	public class OptitrackToFlurryStreamingClient : MonoBehaviour
	{
		public Transform AvatarAttachPoint;

		public OptitrackBoneNameConvention BoneNamingConvention;

		public GameObject avatarObject;
		private FlurrySkeletonAnimator avatarAnimator;


		// Skeleton Settings
		public string SkeletonName = "Andy";
		/// <summary>
		/// Source definitions filled once by CreateSkeletonDefinitions; readers use the copies in
		/// m_skeletonDefinitions instead.
		/// </summary>
		private List< OptitrackSkeletonDefinition > SkeletonDescriptions = new List< OptitrackSkeletonDefinition >();
		/// <summary>
		/// Only element 0 is ever returned, by GetSkeletonDefinition.
		/// </summary>
		private List< OptitrackSkeletonDefinition > m_skeletonDefinitions = new List< OptitrackSkeletonDefinition >();
		public const int HARD_CODED_SKELETON_DEFINTION_ID = 0; // Alteratively, we could have added a parse method to process OptiTrackSkeletonDefinition asset.

		
		/// <summary>
		/// Entries are created on first write by the GetOrCreate helpers and are never removed
		/// here, so a stale id keeps returning its last pose.
		/// </summary>
		private Dictionary< int, OptitrackRigidBodyState > m_latestRigidBodyStates = new Dictionary< int, OptitrackRigidBodyState >();
		private Dictionary< long, OptitrackSkeletonState > m_latestSkeletonStates = new Dictionary< long, OptitrackSkeletonState >();
		/// <summary>
		/// Guards both state dictionaries; the Get methods take it with lock and the producer
		/// through Monitor.Enter, and both use the same reentrant monitor.
		/// </summary>
		private object m_frameDataUpdateLock = new object();

		// Connection Watchdog (optional)
		private bool m_receivedFrameSinceConnect;
		/// <summary>
		/// Its tick count is read with Interlocked.Read so that a 64-bit value written from another
		/// thread is never seen half-updated.
		/// </summary>
		private OptitrackHiResTimer.Timestamp m_lastFrameDeliveryTimestamp;
		private Coroutine m_connectionHealthCoroutine;

		internal bool loading;

		/// <summary>
		/// CreateSkeletonDefinitions must run first, since UpdateDefinitions copies what it built;
		/// SkeletonName is read here, so changing it after Awake does not rename the bones.
		/// </summary>
		protected void Awake()
		{
			CreateSkeletonDefinitions();
			UpdateDefinitions();
		}

		protected void Start()
		{
		}

		protected void Update()
		{
		}

		/// <summary>
		/// Returns null when the id has never been written, because TryGetValue sets the out value
		/// to default.
		/// </summary>
		public OptitrackRigidBodyState GetLatestRigidBodyState( int rigidBodyId )
		{
			OptitrackRigidBodyState rigidBodyState;

			lock ( m_frameDataUpdateLock )
			{
				m_latestRigidBodyStates.TryGetValue( rigidBodyId, out rigidBodyState );
			}

			return rigidBodyState;
		}

		public OptitrackSkeletonState GetLatestSkeletonState( long skeletonId )
		{
			OptitrackSkeletonState skeletonState;

			lock ( m_frameDataUpdateLock )
			{
				m_latestSkeletonStates.TryGetValue( skeletonId, out skeletonState );
			}

			return skeletonState;
		}

		/// <summary>
		/// Returns the copy made by UpdateDefinitions, or null if the list is empty.
		/// </summary>
		public OptitrackSkeletonDefinition GetSkeletonDefinition()
		{
			if (m_skeletonDefinitions.Count > 0) {
				return m_skeletonDefinitions [0];
			} else {
				return null;
			}
		}



		/// <summary>
		/// A missing animator only logs a warning; the avatar is still parented and stored. With
		/// worldPositionStays false, its local position and rotation are kept relative to
		/// AvatarAttachPoint.
		/// </summary>
		public void SetAvatar(GameObject avatar)
		{
			avatarAnimator = avatar.GetComponent<FlurrySkeletonAnimator> ();

			if (avatarAnimator != null) {
				avatarAnimator.StreamingClient = this;
				avatarAnimator.SkeletonAssetName = SkeletonName;
			} else {
				Debug.LogWarning ("Avatar " + avatar.name + "does not have a FlurrySkeletonAnimator component. It is not going to animate!");
			}

			avatar.transform.SetParent (AvatarAttachPoint, false);
			avatarObject = avatar;
		}

		public void DestroyAvatar()
		{
			if (avatarAnimator != null) {
				avatarAnimator.Cleanup ();
			}

			if (avatarObject != null) {
				// Destroy takes effect at the end of the frame; clearing the field makes a
				// repeated call skip it.
				Destroy (avatarObject);
				avatarObject = null;
			}
		}


		public void SetVRMenuVisibility(bool visible)
		{
			if (avatarAnimator != null)
			{
				avatarAnimator.SetVRMenuVisibility( visible );
			}
		}


		/// <summary>
		/// Builds one bone tree under parent 0. Hip (1) is the root, with Ab, Chest, Neck and Head
		/// in a chain, both shoulder chains hanging from Chest (3), and both thighs from Hip. Each
		/// Offset is the local offset from the bone's parent. The list is not in Id order, because
		/// toes 17 and 21 are added after 20.
		/// </summary>
		private void CreateSkeletonDefinitions()
		{
			OptitrackSkeletonDefinition skeletonDefinition = new OptitrackSkeletonDefinition();
			skeletonDefinition.Id = HARD_CODED_SKELETON_DEFINTION_ID;
			skeletonDefinition.Name = SkeletonName;
			skeletonDefinition.Bones = new List< OptitrackSkeletonDefinition.BoneDefinition >();

			OptitrackSkeletonDefinition.BoneDefinition boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 1;
			boneDefinition.ParentId = 0;
			boneDefinition.Name = SkeletonName + "_Hip";
			boneDefinition.Offset = new Vector3( 0f, 0.9321969f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 2;
			boneDefinition.ParentId = 1;
			boneDefinition.Name = SkeletonName + "_Ab";
			boneDefinition.Offset = new Vector3( 0f, 0.082638f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 3;
			boneDefinition.ParentId = 2;
			boneDefinition.Name = SkeletonName + "_Chest";
			boneDefinition.Offset = new Vector3( 0f, 0.2507256f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 4;
			boneDefinition.ParentId = 3;
			boneDefinition.Name = SkeletonName + "_Neck";
			boneDefinition.Offset = new Vector3( 0f, 0.2496959f, 0.02269963f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 5;
			boneDefinition.ParentId = 4;
			boneDefinition.Name = SkeletonName + "_Head";
			boneDefinition.Offset = new Vector3( 0f, 0.1410893f, -0.02015561f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 6;
			boneDefinition.ParentId = 3;
			boneDefinition.Name = SkeletonName + "_LShoulder";
			boneDefinition.Offset = new Vector3( -0.03932488f, 0.2201446f, -0.001285563f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 7;
			boneDefinition.ParentId = 6;
			boneDefinition.Name = SkeletonName + "_LUArm";
			// Left-side X offsets mirror the right side; this -0.1539449 pairs with the right
			// upper arm's +0.1539449.
			boneDefinition.Offset = new Vector3( -0.1539449f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 8;
			boneDefinition.ParentId = 7;
			boneDefinition.Name = SkeletonName + "_LFArm";
			boneDefinition.Offset = new Vector3( -0.3001305f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 9;
			boneDefinition.ParentId = 8;
			boneDefinition.Name = SkeletonName + "_LHand";
			boneDefinition.Offset = new Vector3( -0.2904478f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 10;
			boneDefinition.ParentId = 3;
			boneDefinition.Name = SkeletonName + "_RShoulder";
			boneDefinition.Offset = new Vector3( 0.04124542f, 0.2201446f, -0.001285563f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 11;
			boneDefinition.ParentId = 10;
			boneDefinition.Name = SkeletonName + "_RUArm";
			boneDefinition.Offset = new Vector3( 0.1539449f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 12;
			boneDefinition.ParentId = 11;
			boneDefinition.Name = SkeletonName + "_RFArm";
			boneDefinition.Offset = new Vector3( 0.3001305f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 13;
			boneDefinition.ParentId = 12;
			boneDefinition.Name = SkeletonName + "_RHand";
			boneDefinition.Offset = new Vector3( 0.2904478f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 14;
			boneDefinition.ParentId = 1;
			boneDefinition.Name = SkeletonName + "_LThigh";
			boneDefinition.Offset = new Vector3( -0.100778f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 15;
			boneDefinition.ParentId = 14;
			boneDefinition.Name = SkeletonName + "_LShin";
			boneDefinition.Offset = new Vector3( 0f, -0.4087895f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 16;
			boneDefinition.ParentId = 15;
			boneDefinition.Name = SkeletonName + "_LFoot";
			boneDefinition.Offset = new Vector3( 0f, -0.4016414f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 18;
			boneDefinition.ParentId = 1;
			boneDefinition.Name = SkeletonName + "_RThigh";
			boneDefinition.Offset = new Vector3( 0.100778f, 0f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 19;
			boneDefinition.ParentId = 18;
			boneDefinition.Name = SkeletonName + "_RShin";
			boneDefinition.Offset = new Vector3( 0f, -0.4087895f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 20;
			boneDefinition.ParentId = 19;
			boneDefinition.Name = SkeletonName + "_RFoot";
			boneDefinition.Offset = new Vector3( 0f, -0.4016414f, 0f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 17;
			boneDefinition.ParentId = 16;
			boneDefinition.Name = SkeletonName + "_LToe";
			boneDefinition.Offset = new Vector3( 0f, -0.06550573f, 0.1511671f );
			skeletonDefinition.Bones.Add( boneDefinition );

			boneDefinition = new OptitrackSkeletonDefinition.BoneDefinition();
			boneDefinition.Id = 21;
			boneDefinition.ParentId = 20;
			boneDefinition.Name = SkeletonName + "_RToe";
			boneDefinition.Offset = new Vector3( 0f, -0.06550573f, 0.1511671f );
			skeletonDefinition.Bones.Add( boneDefinition );


			SkeletonDescriptions.Add( skeletonDefinition );
		}



		/// <summary>
		/// Clears first, so repeated calls rebuild the list rather than adding duplicates of each
		/// definition.
		/// </summary>
		public void UpdateDefinitions()
		{
			m_skeletonDefinitions.Clear();

			// Duplicate the skeleton definitions as a deep copy so the user can alter them after this event
			for ( int i = 0; i < SkeletonDescriptions.Count; i++ )
			{
				OptitrackSkeletonDefinition srcSkeletonDef = SkeletonDescriptions[ i ];
				OptitrackSkeletonDefinition skeletonDef = new OptitrackSkeletonDefinition()
				{
					Id = srcSkeletonDef.Id,
					Name = srcSkeletonDef.Name,
					Bones = new List< OptitrackSkeletonDefinition.BoneDefinition >( srcSkeletonDef.Bones.Count ),
				};

				for ( int j = 0; j < srcSkeletonDef.Bones.Count; j++ )
				{
					OptitrackSkeletonDefinition.BoneDefinition srcBoneDef = srcSkeletonDef.Bones[ j ];
					OptitrackSkeletonDefinition.BoneDefinition boneDef = new OptitrackSkeletonDefinition.BoneDefinition()
					{
						Id = srcBoneDef.Id,
						ParentId = srcBoneDef.ParentId,
						Name = srcBoneDef.Name,
						Offset = new Vector3( srcBoneDef.Offset.x, srcBoneDef.Offset.y, srcBoneDef.Offset.z )
					};

					skeletonDef.Bones.Add( boneDef );
				}

				m_skeletonDefinitions.Add( skeletonDef );
			}
		}


		/// <summary>
		/// Runs a watchdog that checks once per second against a 5-second idle limit. For example,
		/// if no frame ever arrives, the check at about 6 s is the first to see an age above 5. It
		/// logs one warning. If frames stop at t=10 s, a warning follows at the first check after
		/// t=15 s. The "Receiving" message is logged again when frames resume.
		/// </summary>
		private IEnumerator CheckConnectionHealth()
		{
			YieldInstruction checkIntervalYield = new WaitForSeconds( 1.0f );
			OptitrackHiResTimer.Timestamp connectionInitiatedTimestamp = OptitrackHiResTimer.Now();

			const float streamingIdleTimeout = 5.0f;

			bool wasReceivingFrames = false;
			bool warnedPendingFirstFrame = false;

			for ( ;; )
			{
				yield return checkIntervalYield;

				if ( m_receivedFrameSinceConnect == false )
				{
					// Still waiting for the first frame to be delivered.
					if (connectionInitiatedTimestamp.AgeSeconds > streamingIdleTimeout )
					{
						// If we've exceeded the timeout without seeing a frame, display the warning once.
						//
						// We don't set 'wasReceivingFrames', so if we do eventually start seeing frames we'll go ahead
						// and display the fact that we are receiving frames at that point
						if (warnedPendingFirstFrame == false)
						{
							Debug.LogWarning( GetType().FullName + ": No frames received from the server yet. Verify your connection settings are correct and that the server is streaming.", this );
							warnedPendingFirstFrame = true;
						}
					}
				}
				else
				{
					// Have received at least one frame, do the regular check for timeouts
					OptitrackHiResTimer.Timestamp lastFrameDeliveryTimeStamp;

					// Copies the timestamp atomically before computing its age, since the producer
					// thread may be updating it.
					lastFrameDeliveryTimeStamp.m_ticks = Interlocked.Read( ref m_lastFrameDeliveryTimestamp.m_ticks );

					bool isReceivingFrames = lastFrameDeliveryTimeStamp.AgeSeconds < streamingIdleTimeout;

					// Tracks edges only, so each change between receiving and idle is logged once
					// rather than every second.
					if ( !wasReceivingFrames && isReceivingFrames )
					{
						wasReceivingFrames = true;
						Debug.Log( GetType().FullName + ": Receiving streaming data from the server.", this );
					}
					else if ( wasReceivingFrames )
					{
						if ( !isReceivingFrames )
						{
							// We haven't received frames recently, print a warning
							wasReceivingFrames = false;
							Debug.LogWarning( GetType().FullName + ": No streaming frames received from the server recently.", this );
						}
					}
				}
			}
		}



		/// <summary>
		/// Must be paired with endUpdateSkeletonState on the same thread, because Monitor.Exit from
		/// a thread that does not own the lock throws SynchronizationLockException.
		/// </summary>
		public void startUpdateSkeletonState()
		{
			_EnterFrameDataUpdateLock();
		}



		public void endUpdateSkeletonState()
		{
			_ExitFrameDataUpdateLock();
		}



		/// <summary>
		/// Takes no lock itself; writes are only serialized with readers when the caller brackets
		/// them with startUpdateSkeletonState and endUpdateSkeletonState.
		/// </summary>
		public void UpdateSkeletonState(long skeletonId, int boneId, Vector3 bonePosition, Quaternion boneOrientation)
		{
			OptitrackSkeletonState skeletonState = GetOrCreateSkeletonState( skeletonId );
			// A bone id seen for the first time gets a fresh pose, so unknown ids are added rather
			// than rejected.
			if ( !skeletonState.BonePoses.ContainsKey( boneId ) )
			{
				//there is not bone state for the current boneId so initalize it to an empty pose
				skeletonState.BonePoses[ boneId ] = new OptitrackPose();
			}

			//set the position and orientation of that bone
			skeletonState.BonePoses[ boneId ].Position = new Vector3( -bonePosition.x, bonePosition.y, bonePosition.z );
			// Negating X and W is the same rotation as negating Y and Z, since q and -q are equal
			// rotations. Together with the negated position X, this mirrors the pose across the YZ
			// plane. For example, position (1,2,3) is stored as (-1,2,3).
			skeletonState.BonePoses[ boneId ].Orientation = new Quaternion( -boneOrientation.x, boneOrientation.y, boneOrientation.z, -boneOrientation.w );
		}


		/// <summary>
		/// Returns the existing state, or inserts one with an empty Pose; the caller must already
		/// hold the frame-data lock.
		/// </summary>
		private OptitrackRigidBodyState GetOrCreateRigidBodyState( int rigidBodyId )
		{
			OptitrackRigidBodyState rigidBodyState = null;

			if ( m_latestRigidBodyStates.ContainsKey( rigidBodyId ) )
			{
				rigidBodyState = m_latestRigidBodyStates[ rigidBodyId ];
			}
			else
			{
				OptitrackRigidBodyState newRigidBodyState = new OptitrackRigidBodyState()
				{
					Pose = new OptitrackPose()
				};
				m_latestRigidBodyStates[ rigidBodyId ] = newRigidBodyState;
				rigidBodyState = newRigidBodyState;
			}

			return rigidBodyState;
		}


		/// <summary>
		/// Same get-or-insert pattern as for rigid bodies, starting each new skeleton with an empty
		/// bone-pose dictionary.
		/// </summary>
		private OptitrackSkeletonState GetOrCreateSkeletonState( long skeletonId )
		{
			OptitrackSkeletonState skeletonState = null;

			if ( m_latestSkeletonStates.ContainsKey( skeletonId ) )
			{
				//if the current skeleton id is in the skeleton states dictionary then get out the state
				skeletonState = m_latestSkeletonStates[ skeletonId ];
			}
			else
			{
				//if it is not create a new one and add it to the dictionary
				OptitrackSkeletonState newSkeletonState = new OptitrackSkeletonState()
				{
					BonePoses = new Dictionary< int, OptitrackPose >()
				};
				m_latestSkeletonStates[ skeletonId ] = newSkeletonState;
				skeletonState = newSkeletonState;
			}

			return skeletonState;
		}



		/// <summary>
		/// Public so a producer can hold the lock across many bone updates; the monitor is
		/// reentrant, so each Enter needs a matching Exit.
		/// </summary>
		public void _EnterFrameDataUpdateLock()
		{
			Monitor.Enter( m_frameDataUpdateLock );
		}



		public void _ExitFrameDataUpdateLock()
		{
			Monitor.Exit( m_frameDataUpdateLock );
		}
	}
}
