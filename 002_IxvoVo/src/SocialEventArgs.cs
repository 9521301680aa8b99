using System;

/// <summary>
/// Arguments for controller events.
/// </summary>
public struct ClickedEventArgs
{
	/// <summary>
	/// These argument types are structs, so each handler gets a copy, and changes a handler makes
	/// to e never reach the sender or other handlers.
	/// </summary>
	public uint controllerIndex;
	public uint flags;
	public float padX, padY;
}
/// <summary>
/// Delegate for controller events.
/// </summary>
public delegate void ClickedEventHandler(object sender, ClickedEventArgs e);

/// <summary>
/// Arguments for gaze events.
/// </summary> 
public struct GazeEventArgs
{
	public float distance;
}
/// <summary>
/// Delegate for gaze events.
/// </summary> 
public delegate void GazeEventHandler(object sender, GazeEventArgs e);

/// <summary>
/// Arguments for pointer events.
/// </summary> 
public struct PointerEventArgs
{
	public uint controllerIndex;
	public uint flags;
	public float distance;
	public UnityEngine.Transform target;
}
/// <summary>
/// Delegate for pointer events.
/// </summary> 
public delegate void PointerEventHandler(object sender, PointerEventArgs e);
