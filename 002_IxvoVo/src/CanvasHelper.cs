/*
 * Keeps a Canvas reference, filling it from the same GameObject in Awake when it is left
 * unassigned.
 */
using UnityEngine;
[RequireComponent(typeof(Canvas))]
public class CanvasHelper : MonoBehaviour
{
    public Canvas Canvas;

	private void Awake()
	{
        if (Canvas == null)
            Canvas = GetComponent<Canvas>();
	}

    // Use this for initialization
    void Start()
    {
        
    }
}
