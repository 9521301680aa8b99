using SpaceNavigatorDriver;
using System;
using UnityEngine;

public class FlyAround : MonoBehaviour
{
    public bool HorizonLock = true;
    /// <summary>
    /// Some experience has been gained on how 0.971 degrees is a reasonable right turn, but
    /// how 0.402791 degrees is a reasonable left turn. The ratio of these two numbers is
    /// about 2.41667... As the world is spinning around the participant in this
    /// simulation, we need to scale the right turns in order for it to feel correct.
    /// </summary>
    const float RIGHT_TURN_BOOST = 2.41667f;


    public void Start()

    {
        try
        {
            // Touching the driver here turns a failure to load its library into a logged error at
            // startup; Update still checks isConnected every frame.
            SpaceNavigator nav = SpaceNavigatorWindows.SubInstance;
            nav.GetRotation();
        }
        catch (Exception e)
        {
            Debug.LogError("3D Mouse failed to load dll properly. " + e.Message);
            Debug.Log(e.StackTrace);
        }
    }


    /// <summary>
    /// The CAVE was built with the z-axis labeled as the y-axis in the CAVE2 coordinate system;
    /// therefore our coordinate system is effectively the 3D SpaceMouse's coordinate system rotated
    /// by 90 degrees about the x-axis.
    ///
    /// We use a right-hand coordinate system, where forward and away is in the -z axis,
    ///                                            x = right hand, y = up.
    ///
    /// As reported in the 3DConnexion SpaceMouse Wireless Excellence Specification, we would adjust
    /// the translation and rotation of the SpaceMouse to match our CAVE2 navigation with the following
    /// 3-axis rotation matrix:
    /// </summary>
    /// \f[
    /// M_{3}= \left( \begin{array}{ccc}
    ///     1 &   0  &   0 \\
    ///     0 &   0  &   1 \\
    ///     0 &  -1  &   0
    /// \end{array} \right)
    /// \f]
    ///
    public void Update()
    {
        if (SpaceNavigatorWindows.isConnected())
        {
            Vector3 translation = SpaceNavigator.Translation;
            Quaternion rotation = SpaceNavigator.Rotation;


            // The squared length is compared, so EPSILON acts as a threshold on squared distance.
            if (translation.sqrMagnitude > GameObjectUtilities.EPSILON)
            {
                transform.Translate(translation, Space.Self);
            }

            if (!rotation.Equals(Quaternion.identity))
            {
                if (HorizonLock)
                {
                    // With the horizon locked, yaw turns about world up and pitch about the local
                    // x axis; roll is never applied, so the view does not bank.
                    float yaw = rotation.Yaw();
                    if (yaw > 0)
                    {
                        // Only positive yaw is boosted, and it is in radians here: 0.01 becomes
                        // 0.0241667, about 1.385 degrees.
                        yaw = yaw * RIGHT_TURN_BOOST;
                    }
                    transform.Rotate(Vector3.up, yaw * Mathf.Rad2Deg, Space.World);                // rotate y
                    transform.Rotate(Vector3.right, rotation.Pitch() * Mathf.Rad2Deg, Space.Self); // rotate x
                }
                else
                {
                    // Without the lock, all three Euler angles, in degrees, are applied in the
                    // camera's own frame, so roll is kept.
                    Vector3 euler = rotation.eulerAngles;


                    if (euler.y > 0 && euler.y < 180)
                    {
                        euler.y = euler.y * RIGHT_TURN_BOOST;

                    }
                    transform.Rotate(euler, Space.Self);
                }
            }
        }
    }

	public void Restart3DMouse()
	{
		try
		{
			// The current instance is disposed before Instance is read again; the catch keeps a
			// failed restart from throwing into the caller.
			SpaceNavigator.Instance.Dispose();
            SpaceNavigator nav = SpaceNavigator.Instance;
			nav.GetRotation();
		}
		catch (Exception e)
		{
			Debug.LogError("3D Mouse failed to restart properly. " + e.Message);
			Debug.Log(e.StackTrace);
		}
	}
}
