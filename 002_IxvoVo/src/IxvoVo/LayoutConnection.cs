/*
 * Plain data holder that pairs an IP address string with a description, both set by the
 * constructor.
 */
using UnityEngine;

namespace IxvoVo
{
    public class LayoutConnection
    {
        public string ipAddress, description;
        public LayoutConnection(string ipAddress, string description)
        {
            this.ipAddress = ipAddress;
            this.description = description;
        }
    }
}
