/*
 * Declares a Unity component with no members at all.
 */
using UnityEngine;

public class ThreeButtonDialog : MonoBehaviour
{
}
