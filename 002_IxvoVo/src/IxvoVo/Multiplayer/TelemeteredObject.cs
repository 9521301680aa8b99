/*
 * Turns timestamped position and orientation samples for one tracked effector into the pose of a
 * Unity object. UpdateTelemetryData records each sample, keeps the newest one by source time as
 * the current pose, appends it to a history list and raises TelemetryUpdated. Each frame Update
 * either destroys the object after Remove has flagged it or calls updatePosition. That method
 * drops samples older than 500 ms, places the object with y and z swapped, estimates velocity from
 * the mean of what remains, can tilt a body child by that velocity, and during a stage transition
 * re-maps the pose between two VR destinations. The history list is locked wherever it is read or
 * changed.
 */
using Assets.IxvoVo.Scripts.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo.Multiplayer
{

    public class TelemeteredObject : MonoBehaviour
    {
        public Vector3 Position { get; private set; }
        public Quaternion Orientation { get; private set; }

        // the timestamp from the remote machine of the most recent tracking data
        public DateTime? MostRecentRemoteTime { get; private set; }

        /// <summary>
        /// Serves as the age limit for pruning and, converted to 0.5 s, as the time base of the
        /// velocity estimate.
        /// </summary>
        private const float HISTORY_INTERVAL_MILLISECONDS = 500;

        /// <summary>
        /// Raised for every sample received, including ones older than the current pose.
        /// </summary>
        public event TelemetryUpdatedEventHandler TelemetryUpdated;

        /// <summary>
        /// The sample with the latest source timestamp; it is replaced only by a sample whose
        /// timestamp is equal or newer.
        /// </summary>
        private Vector3 mostRecentPosition;
        private Quaternion mostRecentOrientation;

        public Vector3 Velocity;

        /// <summary>
        /// Samples still inside the window, in arrival order; cleared when a transition starts.
        /// </summary>
        private List<TelemetryDatum> history = new List<TelemetryDatum>();

        /// <summary>
        /// Local position given to each part in assignParts and rotated into the body offset in
        /// updatePosition, so set it before assigning parts.
        /// </summary>
        private Vector3 initialOffset;

        protected float heightOverride = default(float); // height in meters

        private bool originalContent;

        protected ushort effectorId;

        private bool specialCaseBody = false;

        private bool dead = false;

        private bool isTransitioning = false;

        private CentralizedTelemetryService.TransitionData transitionData;

        /// <summary>
        /// effectorId is stamped onto every TelemetryDatum, and originalContent is passed to every
        /// TelemetryUpdated listener.
        /// </summary>
        protected void Initialize(
            ushort effectorId,
            bool originalContent = false,
            float historySizeValidityThreshold = 0.7f)
        {
            this.effectorId = effectorId;
            this.originalContent = originalContent;
        }

        public void setInitialOffset(Vector3 offset)
        {
            initialOffset = offset;
        }

        void Start()
        {
        }

        public void OverrideHeight(float newHeightInInches)
        {
            // Stored in meters; for example 70 inches times the inch-to-meter factor gives about
            // 1.78.
            heightOverride = newHeightInInches * ConversionUtilities.INCHES_TO_METERS;
        }

        public void OverrideHeightInMeters(float newHeightInMeters)
        {
            heightOverride = newHeightInMeters;
        }

        public virtual void Update()
        {
            // Set by Remove; the return stops any further transform writes in the frame the object
            // is destroyed.
            if (dead)
            {
                Destroy(this.gameObject);
                return;
            }
            updatePosition();
        }

        public void updatePosition()
        {
            lock (history)
            {

                DateTime localCutoffTime = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 0, 0, (int)HISTORY_INTERVAL_MILLISECONDS));

                // No remote cutoff exists until the first sample arrives, so only arrival time is
                // used then.
                DateTime? remoteCutoffTime = MostRecentRemoteTime.HasValue
                    ? MostRecentRemoteTime.Value.Subtract(new TimeSpan(0, 0, 0, 0, (int)HISTORY_INTERVAL_MILLISECONDS))
                    : null;

                // filter out history older than HISTORY_INTERVAL_MILLISECONDS
                history.RemoveAll(
                    delegate (TelemetryDatum entry)
                    {
                        // && binds tighter than ||, so a sample is dropped when its source time is
                        // before the remote cutoff or its arrival time is before the local cutoff;
                        // with a latest remote time of 10:00:01.000, a sample stamped 10:00:00.400
                        // is dropped even if it arrived 100 ms ago.
                        return remoteCutoffTime.HasValue && entry.sourceTimestamp < remoteCutoffTime.Value
                            || entry.localTimestamp < localCutoffTime;
                    });

                // set position directly
                Position = mostRecentPosition;
                if (!isTransitioning)
                {
                    this.transform.localPosition = mostRecentPosition;
                }

                if (history.Count > 0)
                {
                    Vector3 pos = new Vector3();

                    foreach (TelemetryDatum datum in history)
                    {
                        pos += datum.position;
                    }

                    pos /= history.Count;

                    // For steady motion the mean of a 0.5 s window lies about 0.25 s back, so
                    // (Position - mean) / 0.25 gives speed; moving from 0 to 1 m across the window
                    // gives a mean of 0.5 and 2 * 0.5 / 0.5 = 2 m/s, in telemetry axes.
                    Velocity = 2.0f * (Position - pos) / (HISTORY_INTERVAL_MILLISECONDS / 1000.0f);
                }
                else
                {
                    // Happens when nothing arrived in the last 500 ms or right after
                    // startTransitioning cleared the history.
                    Velocity = Vector3.zero;
                }
            }

            // convert it to Unity space
            this.transform.localPosition = new Vector3(Position.x, Position.z, Position.y);

            // specialCaseBody comes from assignParts; the velocity tilt is skipped while a
            // transition is in progress.
            if (specialCaseBody)
            {
                if (!isTransitioning || transitionData == null)
                {
                    Quaternion direction = Quaternion.identity;
                    float velocityMagnitude = Velocity.magnitude;

                    // Keeps near-zero velocities from being normalized and leaves the body
                    // untilted.
                    if (velocityMagnitude > 0.01)
                    {
                        Vector3 v = new Vector3(Velocity.x, Velocity.y, Velocity.z);
                        v.Normalize();
                        v = Quaternion.Euler(90.0f, 0.0f, 0.0f) * v;
                        Vector3 a = Vector3.Cross(new Vector3(0.0f, 1.0f, 0.0f), v);
                        // The tilt axis is perpendicular to up and to the rotated direction of
                        // travel, and the angle grows by 20 degrees per unit of speed, so 1.5
                        // gives 30 degrees.
                        direction = Quaternion.AngleAxis(velocityMagnitude * 20.0f, a);
                    }

                    // Needs at least two children on this object; the body is the second one.
                    Transform bodyTransform = this.transform.GetChild(1);

                    float originalHeading = Orientation.eulerAngles.y;
                    Quaternion inv = Quaternion.Inverse(Quaternion.Euler(Orientation.eulerAngles.x,
                        Orientation.eulerAngles.y,
                        Orientation.eulerAngles.z));
                    // The parent gets Orientation at the end of this method, so multiplying by its
                    // inverse cancels the parent's rotation; the body is left with only the tilt
                    // and the original yaw.
                    Quaternion newOrientation = inv * direction * Quaternion.Euler(0.0f, originalHeading, 0.0f);
                    bodyTransform.transform.localRotation = newOrientation;
                    // Rotating the offset by the same tilt makes the body swing about the parent
                    // origin instead of turning in place.
                    bodyTransform.transform.localPosition = inv * direction * initialOffset;
                }
            }
            this.transform.localRotation = Orientation;

            if (isTransitioning && transitionData != null)
            {
                long fromStageId = transitionData.player.stageId;
                long toStageId = transitionData.newStageId;

                // Source and destination are looked up by stage id, and the whole re-mapping is
                // skipped if either is missing.
                VRDestination from = EntityManager.Instance.getVRDestination(fromStageId);
                VRDestination to = EntityManager.Instance.getVRDestination(toStageId);

                if (from != null && to != null)
                {

                    Vector3 to_center = to.getUnityEye();
                    Vector3 from_center = from.getUnityEye();

                    Vector3 toDirection = to.getUnityDirection();
                    Vector3 fromDirection = from.getUnityDirection();
                    // Vector3.Angle is unsigned, from 0 to 180; its sign is set below from the
                    // cross product.
                    float angle = Vector3.Angle(toDirection, fromDirection);


                    GameObject iceScapesOriginObject = ICEscapesManager.Instance.getIceScapesOriginObject();
                    GameObject anchor = new GameObject();
                    anchor.transform.position = Vector3.zero;
                    anchor.transform.rotation = Quaternion.identity;
                    anchor.transform.localRotation.SetLookRotation(to.getUnityDirection());
                    anchor.transform.position = to.getUnityEye();

                    GameObject copy = new GameObject();
                    copy.transform.position = this.transform.position;
                    copy.transform.rotation = this.transform.rotation;
                    // worldPositionStays is true, so the copy's local pose becomes this object's
                    // pose measured from the destination anchor.
                    copy.transform.SetParent(anchor.transform, true);


                    // A negative dot product of (up × toDirection) with fromDirection means the
                    // turn goes the other way, so the angle is negated.
                    if (Vector3.Dot(Vector3.Cross(Vector3.up, toDirection), fromDirection) < 0.0f)
                    {
                        angle = -angle;

                    }

                    anchor.transform.position = Vector3.zero;
                    anchor.transform.Rotate(new Vector3(0.0f, angle, 0.0f));
                    // Turning the anchor by the signed angle and moving it to the source eye
                    // carries the child copy along, giving the pose as seen from the source
                    // destination.
                    anchor.transform.position = from.getUnityEye();

                    // Captures where this object sits relative to the origin object before it is
                    // overwritten, for use as the zip target.
                    Vector3 lastPositionImaginaryAnchor = iceScapesOriginObject.transform.InverseTransformPoint(this.transform.position);
                    // The copy's world pose is read as coordinates local to the origin object.
                    this.transform.position = iceScapesOriginObject.transform.TransformPoint(copy.transform.position);
                    this.transform.forward = iceScapesOriginObject.transform.TransformDirection(copy.transform.forward);

                    float transitionTime = Time.time - transitionData.startTime;
                    if (transitionTime >= 2.0f && MultiplayerManager.transitionEffectZipMove)
                    {
                        // Progress is quadratic in the time past 2 s, for example 2.5 s gives 0.25
                        // and 3 s gives 1, where the position equals lastPositionImaginaryAnchor.
                        float progress = transitionTime - 2.0f;
                        progress *= progress;

                        this.transform.position = this.transform.position * (1.0f - progress) + lastPositionImaginaryAnchor * progress;
                    }

                    // Destroy miniature copy
                    Destroy(anchor);
                    // Both helpers are created and destroyed every frame of a transition, and
                    // Destroy takes effect at the end of the frame.
                    Destroy(copy);
                }
            }
        }

        public void updateDirectly(Vector3 pos, Quaternion rot)
        {
            // Outside a transition the call has no effect.
            if (isTransitioning)
            {
                this.transform.localPosition = pos;
                this.transform.localRotation = rot;
            }
        }

        public void UpdateTelemetryData(
            DateTime sourceTimestamp,
            Vector3 position,
            Quaternion orientation,
            bool convertFromMotive = true)
        {

            Quaternion rotation;
            if (convertFromMotive)
            {

                // The Euler angles are negated and reapplied as -y about z, -x about x and -z
                // about y, with the quaternions multiplied in that order.
                float x = orientation.eulerAngles.x;
                float y = orientation.eulerAngles.y;
                float z = orientation.eulerAngles.z;

                rotation = Quaternion.Euler(0.0f, 0.0f, -y) * Quaternion.Euler(-x, 0.0f, 0.0f) * Quaternion.Euler(0.0f, -z, 0.0f);
            }
            else
            {
                rotation = orientation;
            }

            DateTime remoteCutoffTime = sourceTimestamp;
            // An older sample still goes into the history and reaches listeners, but it does not
            // change the current pose.
            if (!MostRecentRemoteTime.HasValue || remoteCutoffTime >= MostRecentRemoteTime)
            {
                MostRecentRemoteTime = sourceTimestamp;
                mostRecentPosition = position;
                mostRecentOrientation = rotation;
                Orientation = mostRecentOrientation;
            }

            // The datum keeps the orientation as received, not the converted rotation.
            var datum = new TelemetryDatum(effectorId, position, orientation, sourceTimestamp, DateTime.UtcNow);
            lock (history)
            {
                history.Add(datum);
            }

            // notify listeners if any
            if (TelemetryUpdated != null)
            {
                TelemetryUpdated(datum, originalContent);
            }

        }

        internal void Remove()
        {
            // Only sets a flag; the GameObject is destroyed on the next Update.
            dead = true;
        }

        internal void assignParts(GameObject[] parts, bool specialCase)
        {
            specialCaseBody = specialCase;
            // Null entries are skipped, and each part is parented with worldPositionStays false so
            // that initialOffset is its local position.
            foreach (var part in parts)
            {
                if (part != null)
                {
                    part.transform.SetParent(gameObject.transform, false);
                    part.transform.localPosition = initialOffset;
                }
            }
        }

        internal void startTransitioning(CentralizedTelemetryService.TransitionData td)
        {
            transitionData = td;
            isTransitioning = true;
            lock (history)
            {
                // Clearing the history keeps samples from before the transition out of the
                // velocity estimate, which stays zero until new ones arrive.
                history.Clear();
            }
        }

        internal void stopTransitioning()
        {
            isTransitioning = false;
            transitionData = null;
        }
    }

    /// <summary>
    /// One immutable sample that pairs the remote source time with the local arrival time used for
    /// pruning.
    /// </summary>
    public class TelemetryDatum
    {
        public readonly ushort effectorType;
        public readonly Vector3 position;
        public readonly Quaternion orientation;
        public readonly DateTime sourceTimestamp;
        public readonly DateTime localTimestamp;

        public TelemetryDatum(
            ushort effectorType,
            Vector3 position,
            Quaternion orientation,
            DateTime sourceTimestamp,
            DateTime localTimestamp)
        {
            this.effectorType = effectorType;
            this.position = position;
            this.orientation = orientation;
            this.sourceTimestamp = sourceTimestamp;
            this.localTimestamp = localTimestamp;
        }

        public long GetSourceTimestampAsLong()
        {
            // DateTime subtraction ignores Kind, so the result is milliseconds since the Unix
            // epoch only when sourceTimestamp holds UTC; the fraction is truncated by the cast.
            return (long)(sourceTimestamp - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }


}
