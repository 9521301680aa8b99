/*
 * Delegates for a preview event and for delivering a Texture2D photo together with its
 * Orientation.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;

    [CoreDoc(37)]
    public delegate void PreviewCallback();

    [CoreDoc(38)]
    public delegate void PhotoCallback(Texture2D photo, Orientation orientation);
}
