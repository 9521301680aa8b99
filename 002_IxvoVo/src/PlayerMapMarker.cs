/*
 * Turns the arrow to the given orientation's yaw, dropping pitch and roll.
 */
using UnityEngine;

public class PlayerMapMarker : MonoBehaviour
{
	public GameObject Arrow;


	public void Orient(Quaternion orientation)
	{
		Arrow.transform.localRotation = Quaternion.Euler(0.0f, orientation.eulerAngles.y, 0.0f);
	}
}
