using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// A named pair of points sent by the server, used to check the tracking area's scale.
    /// </summary>
    public class Yardstick
    {
        public string name;
        public Vector3 pos1;
        public Vector3 pos2;

        public Yardstick(string name, Vector3 pos1, Vector3 pos2)
        {
            this.name = name;
            this.pos1 = pos1;
            this.pos2 = pos2;
        }
    }
}
