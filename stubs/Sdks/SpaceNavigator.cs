// Stand-in for the SpaceNavigator 3D-mouse driver (SpaceNavigatorDriver): no 3D mouse is connected, so it
// reports no translation and no rotation.
using System;
using UnityEngine;

namespace SpaceNavigatorDriver
{
    public class SpaceNavigator : IDisposable
    {
        private static SpaceNavigator instance;

        public static SpaceNavigator Instance { get { return instance ?? (instance = SpaceNavigatorWindows.SubInstance); } }
        public static Vector3 Translation { get { return Vector3.zero; } }
        public static Quaternion Rotation { get { return Quaternion.identity; } }

        public Quaternion GetRotation() { return Quaternion.identity; }
        public void Dispose() { instance = null; }
    }

    public class SpaceNavigatorWindows : SpaceNavigator
    {
        public static SpaceNavigatorWindows SubInstance { get; } = new SpaceNavigatorWindows();
        public static bool isConnected() { return false; }
    }
}
