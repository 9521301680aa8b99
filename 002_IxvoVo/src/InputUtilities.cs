using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

	/// <summary>
	/// Edge detection keeps state between calls, so each key or button should be polled once per
	/// frame; a second poll in the same frame returns false.
	/// </summary>
	public class InputUtilities
	{
		private static InputUtilities singleton;

		public static InputUtilities Instance()
		{
			if (singleton == null)
			{
				singleton = new InputUtilities();
			}
			return singleton;
		}
		
		private Dictionary<KeyCode, bool> keyStates = new Dictionary<KeyCode, bool>();

		/// <summary>
		/// Returns true only on the first call after the key goes down; further calls while it is
		/// held return false until a release is seen.
		/// </summary>
		public static bool KeyPressed(KeyCode keyCode)
		{
			Instance();
			if (Input.GetKey(keyCode))
			{
				if (singleton.keyStates.ContainsKey(keyCode))
				{
					if (singleton.keyStates[keyCode])
					{
						// still down
						return false;
					}
					else
					{
						// was just pressed
						singleton.keyStates[keyCode] = true;
						return true;
					}
				}
				else
				{	
					// was just pressed
					singleton.keyStates[keyCode] = true;
					return true;
				}
			}
			else
			{
				if (singleton.keyStates.ContainsKey(keyCode))
				{
					if (singleton.keyStates[keyCode])
					{
						// release
						singleton.keyStates[keyCode] = false;
					}
				}
				return false;
			}
		}

		private Dictionary<int, bool> mouseButtonStates = new Dictionary<int, bool>();

		/// <summary>
		/// Same press-edge logic as KeyPressed, with state kept per mouse button index.
		/// </summary>
		public static bool MouseButtonClicked(int button)
		{
			Instance();
			if (Input.GetMouseButton(button))
			{
				if (singleton.mouseButtonStates.ContainsKey(button))
				{
					if (singleton.mouseButtonStates[button])
					{
						// still down
						return false;
					}
					else
					{
						// was just clicked
						singleton.mouseButtonStates[button] = true;
						return true;
					}
				}
				else
				{	
					// was just clicked
					singleton.mouseButtonStates[button] = true;
					return true;
				}
			}
			else
			{
				if (singleton.mouseButtonStates.ContainsKey(button))
				{
					if (singleton.mouseButtonStates[button])
					{
						// release
						singleton.mouseButtonStates[button] = false;
					}
				}
				return false;
			}
		}

		public static bool RayIntersectsRectTransform(RectTransform rectTransform, Ray ray, out Vector3 worldPos)
		{
			// get 3D RectTransform corners and forward Vector3 in world space
			Vector3[] corners = new Vector3[4];
			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order;
			// the edge vectors below rely on it.
			rectTransform.GetWorldCorners(corners);

			// Compute vectors along two edges of the 3D RectTransform and
			//  also normal of plane 3D RectTransform is on
			Plane plane = new Plane(corners[0], corners[1], corners[2]);

			// If 3D ray intersects plane, then ray collides with 3D RectTransform 
			//  plane in world space --- we need to determine if it hit 
			//  within the 2D RectTransform rectangle boundaries as well 
			float enter;
			if (!plane.Raycast(ray, out enter))
			{
				worldPos = Vector3.zero;
				return false;
			}

			//Get the point of intersection in the form of a Vector3 in world space 
			Vector3 intersectPoint = ray.GetPoint(enter);

			// Needs to use vectors that represent how the 4 
			// corners are positioned in the world, if the 2 points 
			// we've used to represent the top left and top  
			// right (pointA and pointD) or bottom left  
			// and bottom right (pointB and pointC) are not  
			// exactly world aligned. 
			// 
			// This projection uses thinking of one vector 
			// as the base line, we project the intersectPoint 
			// vector onto the base line. Then we get this 
			// new vector that is similarly positioned to our 
			// intersectPoint vector, it's just that it's scaled 
			// (made smaller) to the size of our base line and 
			// positioned along that base line. 
			// 
			// This scaling of our projectVec tells us how far 
			// it traveled along our horizontal vector (in the  
			// case of the following two vectors from left to   
			// right) and also from bottom to top (in the case 
			// of the following two vectors)
			Vector3 parallel1 = corners[3] - corners[0]; // bottomLeft ---> bottomRight, top Left --> top Right
			Vector3 parallel2 = corners[1] - corners[0]; // bottomLeft ---> topLeft, bottomRight ---> topRight
			// These dot products are scaled by each edge's squared length, so the inside test
			// compares against sqrMagnitude instead of 1.
			float normalizedX = Vector3.Dot(intersectPoint - corners[0], parallel1);
			float normalizedY = Vector3.Dot(intersectPoint - corners[0], parallel2);

			// We're checking to see that the normalizedX value 
			// isn't positioned past the right edge of our arrow, 
			// that is further along our horizontal vector, and 
			// we're also checking that it's not before or less than
			// zero which is the left edge. This tells us that our 
			// intersect point is not inside of our arrow on the 
			// horizontal vector. And then we do the same for our 
			// normalizedY value in the case of our vector 
			// spanning from the bottom to the top.
			if ((normalizedX < parallel1.sqrMagnitude) && (normalizedY < parallel2.sqrMagnitude) && (normalizedX >= 0) && (normalizedY >= 0))
			{
				// Dividing by sqrMagnitude turns each coordinate back into a 0..1 fraction of its
				// edge before rebuilding the point.
				worldPos = corners[0] + normalizedY * parallel2 / parallel2.sqrMagnitude + normalizedX * parallel1 / parallel1.sqrMagnitude;
				return true;
			}
			else
			{
				worldPos = Vector3.zero;
				return false;
			}
		}

	}
