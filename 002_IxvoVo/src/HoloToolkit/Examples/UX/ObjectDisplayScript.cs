/*
 * Declares an empty Unity component with no fields or behaviour of its own.
 */
namespace HoloToolkit.Examples.UX
{
    public class ObjectDisplayScript : UnityEngine.MonoBehaviour
    {
        public ObjectDisplayScript()
        {
        }
    }
}
