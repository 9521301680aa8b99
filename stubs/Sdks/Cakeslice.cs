// Stand-in for the cakeslice outline effect: outlines are not rendered here.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour { }
    public class OutlineEffect : MonoBehaviour { }
}
