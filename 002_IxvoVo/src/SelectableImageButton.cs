/*
 * Declares a Unity component that has no fields or behaviour.
 */
using UnityEngine;

public class SelectableImageButton : MonoBehaviour
{
}
