/*
 * Base for round 3D buttons pressed by a tracked pointer. IsHovering sorts a pointer position into
 * outside, in front, inside or behind the button, GetPushed moves the centre mesh to follow the
 * pointer's depth, and Unselect restores the normal mesh. Each subclass supplies OnClick.
 */
using UnityEngine;

public abstract class TouchableButton : MonoBehaviour
{
    public GameObject CenterMeshNormal;
    public GameObject CenterMeshSelected;

    public enum HoverState
    {
        Outside,
        InFront,
        Inside,
        Behind,
    }

    protected const float BUTTON_RADIUS = 0.055f;
    protected const float BUTTON_THICKNESS = 0.05f;

    public abstract void OnClick();


    protected virtual void Start()
    {
        this.CenterMeshNormal.SetActive(true);

        if (this.CenterMeshSelected != null)
            this.CenterMeshSelected.SetActive(false);
    }


    protected virtual void Update() { }
    
    public HoverState IsHovering(Vector3 pointerPosition)
    {
        // Radius is tested in the button's own space and depth in its parent's, so the button's
        // own scale affects the radius test but not the depth.
        Vector3 inPosition = this.transform.InverseTransformPoint(pointerPosition);

        float depth = this.transform.parent.InverseTransformPoint(pointerPosition).z;
        if (new Vector2(inPosition.x, inPosition.y).magnitude < BUTTON_RADIUS)
        {
            // A point within the radius at parent-space depth 0.02 is Inside, at -0.01 it is
            // InFront, and at 0.06 it is Behind.
            if (depth >= 0.0f && depth <= BUTTON_THICKNESS)
                return HoverState.Inside;
            else if (depth < 0.0f)
                return HoverState.InFront;
            else
                return HoverState.Behind;
        }
        return HoverState.Outside;
    }


    public void GetPushed(Vector3 pointerPosition)
	{
        Vector3 inPosition = this.transform.parent.InverseTransformPoint(pointerPosition);
		
		if (this.CenterMeshSelected != null)
		{
		    this.CenterMeshNormal.SetActive(false);
		    this.CenterMeshSelected.SetActive(true);
		    this.CenterMeshSelected.transform.localPosition = new Vector3(this.CenterMeshSelected.transform.localPosition.x, this.CenterMeshSelected.transform.localPosition.y, inPosition.z);
		}
		else
		    this.CenterMeshNormal.transform.localPosition = new Vector3(this.CenterMeshNormal.transform.localPosition.x, this.CenterMeshNormal.transform.localPosition.y, inPosition.z);
    }


    public void Unselect()
    {
        // Without a selected mesh nothing is reset, so the normal mesh keeps the depth GetPushed
        // gave it.
        if (this.CenterMeshSelected != null)
        {
            this.CenterMeshSelected.SetActive(false);
            this.CenterMeshNormal.SetActive(true);
        }
    }
}
