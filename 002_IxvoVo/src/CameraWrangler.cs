/*
 * Turns and moves this rig toward a position and heading pushed in through
 * UpdateTargetICETelemetry, which records the time of each new value. Update converts that
 * position to Unity axes. While the value is under 0.25 s old, Update rotates the rig about its up
 * axis to shrink the heading error between CenterEyeAnchor and the target, and snaps or nudges its
 * local position. Stale telemetry marks tracking as slipped, so later position corrections are
 * gradual. A one-time instant heading alignment happens once both the headset and the telemetry
 * heading have moved from their starting values.
 */
using System;
using UnityEngine;

public class CameraWrangler : MonoBehaviour {
    private const float HEADING_DISCREPANCY_HALF_LIFE_SECONDS = 2f;
    private const float ANGLE_CHANGE_EPSILON_DEGREES = 0.1f;
    private const float TARGET_HEADING_EXPIRY_SECONDS = 0.25f;
    private const float TRACKING_POSITION_SNAP_DISTANCE = 0.005f;
    private const float TRACKING_POSITION_UNNUDGEABLE_DISTANCE = 0.75f;
    private const float TRACKING_TRANSLATION_NUDGE_FACTOR = 0.2f;

    /// <summary>
    /// Assigned in Start, so it holds the last instance that started.
    /// </summary>
    public static CameraWrangler Instance;
    private Vector3 targetICEPosition;
    private float targetICEHeadingDegrees;
    private DateTime? targetUpdateTime;
    /// <summary>
    /// This starts at 0 rather than null, so UpdateTargetICETelemetry does not replace it with the
    /// first heading received.
    /// </summary>
    private float? targetStartHeading = 0.0f;
    private Quaternion? cameraLocalStartOrientation;
    private bool initialized;
    private Vector3 previousTargetUnityPosition;
    private bool trackingSlipped;
    private float trackingSlipMagnitude;

    void Start()
    {
        Instance = this;
        Debug.Log(this.gameObject.name + " started.");
        OptitrackHmd.TryDisableOvrPositionTracking();
    }

    // Update is called once per frame
    void Update()
    {
        float deltaTime = Time.deltaTime;
        // Fraction of heading error left after this frame with a 2 s half-life; at 1/60 s it is
        // about 0.9942, so about 0.58% of the error is corrected.
        float decayFactor = (float)Math.Pow(0.5, deltaTime / HEADING_DISCREPANCY_HALF_LIFE_SECONDS);

        // Telemetry height is in z, while Unity's up is y, so y and z swap.
        Vector3 targetUnityPosition = new Vector3(targetICEPosition.x, targetICEPosition.z, targetICEPosition.y);
        GameObject centerEyeAnchor = GameObject.Find("CenterEyeAnchor");
        // Heading in degrees from the forward vector's XZ components: forward (0,0,1) gives 0 and
        // (1,0,0) gives 90.
        float cameraHeading = Mathf.Atan2(centerEyeAnchor.transform.forward.x, centerEyeAnchor.transform.forward.z) * 180 / Mathf.PI;
        float oculusParentRealignAngle = 0;
        if (this.transform.parent != null)
        {
            oculusParentRealignAngle = this.transform.parent.transform.rotation.eulerAngles.y;
        }
        float angleError = cameraHeading - (targetICEHeadingDegrees + oculusParentRealignAngle);
        // These steps wrap the error into [-180, 180); e.g. 350 - 10 = 340 → 520 → 160 → -20, so
        // the rig turns the short way.
        angleError += 180;
        angleError = (angleError % 360 + 360) % 360;
        angleError -= 180;

        float offsetNudgeAngle = (1 - decayFactor) * angleError;

        if (!initialized)
        {
            if (cameraLocalStartOrientation == null)
            {
                cameraLocalStartOrientation = centerEyeAnchor.transform.localRotation;
            }
            // Alignment waits until the headset has turned more than 0.1° from its first local
            // rotation and the telemetry heading differs from the start heading by more than 0.1°.
            if (Quaternion.Angle(cameraLocalStartOrientation.Value, centerEyeAnchor.transform.localRotation) > ANGLE_CHANGE_EPSILON_DEGREES &&
                targetStartHeading != null &&
                Math.Abs(targetICEHeadingDegrees - targetStartHeading.Value) > ANGLE_CHANGE_EPSILON_DEGREES)
            {
                offsetNudgeAngle = angleError; // One-time instant align as long as we've had enough time to converge to the first ICE coordinates.
                initialized = true; // The one-time initializion step is now complete.
            }
        }

        if (targetUpdateTime != null)
        {
            // Only telemetry younger than 0.25 s moves the rig.
            if ((DateTime.UtcNow - targetUpdateTime) < TimeSpan.FromSeconds(TARGET_HEADING_EXPIRY_SECONDS))
            {
                // Position tracking.
                transform.Rotate(Vector3.up, -offsetNudgeAngle, Space.Self);
                if (trackingSlipped)
                {
                    float trackingOffset = (transform.localPosition - targetUnityPosition).magnitude;
                    // Tiny gaps under 0.005 and large gaps over 0.75 are closed at once, which
                    // clears the slipped state.
                    if ((trackingOffset < TRACKING_POSITION_SNAP_DISTANCE) || (trackingOffset > TRACKING_POSITION_UNNUDGEABLE_DISTANCE))
                    {
                        transform.localPosition = targetUnityPosition;
                        trackingSlipped = false;
                        trackingSlipMagnitude = 0;
                    }
                    else if (transform.localPosition != previousTargetUnityPosition)
                    {
                        Vector3 intendedDelta = targetUnityPosition - previousTargetUnityPosition;
                        Vector3 oomph = targetUnityPosition - transform.localPosition; // The larger the remaining error, the stronger the error-correction nudge.
                        // Example: if the target moved 0.1 while the rig trails by 0.3, the rig
                        // moves the same 0.1 plus 0.02 toward the target, closing the gap slowly
                        // without jumping.
                        Vector3 compensationDelta = intendedDelta + TRACKING_TRANSLATION_NUDGE_FACTOR * intendedDelta.magnitude * oomph.normalized;
                        transform.localPosition = transform.localPosition + compensationDelta;
                        trackingSlipMagnitude = (targetUnityPosition - transform.localPosition).magnitude;
                    }
                }
                else
                {
                    transform.localPosition = targetUnityPosition;
                    trackingSlipMagnitude = 0;
                }
            }
            else
            {
                // After telemetry has stalled, the next fresh values nudge the position instead of
                // snapping it.
                trackingSlipped = true;
            }
        }
        previousTargetUnityPosition = targetUnityPosition;
        centerEyeAnchor.transform.localPosition = Vector3.zero; // feedback avoidance

    }

    public void UpdateTargetICETelemetry(Vector3 position, float heading)
    {
        // Repeated identical values are ignored, so the timestamp ages and the data can expire.
        if (!(position.Equals(targetICEPosition) && (heading == targetICEHeadingDegrees))) // Only if it's actually new
        {
            targetICEPosition = position;
            targetICEHeadingDegrees = heading;
            targetUpdateTime = DateTime.UtcNow;
            if (targetStartHeading == null)
            {
                targetStartHeading = heading;
            }
        }
    }

}
