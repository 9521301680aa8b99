/*
 * Empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace IxvoVo
{
  public class InputManager : MonoBehaviour
  {
  }
}
