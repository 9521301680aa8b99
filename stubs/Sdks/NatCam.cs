// Stand-in for the NatCam camera plugin's documentation attributes (NatCamU.Core.Utilities); the camera
// types themselves are in 002_IxvoVo/src/NatCamU/Core.
using System;

namespace NatCamU.Core.Utilities
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CoreDocAttribute : Attribute
    {
        public CoreDocAttribute(int descriptionKey, int exampleKey = 0) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ExtDocAttribute : Attribute
    {
        public ExtDocAttribute(int descriptionKey) { }
    }
}
