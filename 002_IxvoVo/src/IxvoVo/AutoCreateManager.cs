using UnityEngine;

namespace IxvoVo
{
	public class AutoCreateManager : MonoBehaviour {
		public GameObject[] ManagerPrefabs;
		
		/// <summary> Instantiates every manager prefab as a child of this GO. </summary>
		private void Awake() {
			// Each prefab instance becomes a child of this object, so destroying this object also
			// destroys the managers. A null array creates nothing.
			GameObject Managers = this.gameObject;
			if (ManagerPrefabs != null) {
				for (int i = 0; i < ManagerPrefabs.Length; i++) {
					Instantiate(ManagerPrefabs[i], Managers.transform);
				}
			}
		}
	
		/// <summary> Creates a new child GO with the specified name in the given parent. </summary>
		/// <param name="Managers"> Parent GO to instantiate inside of. </param>
		/// <param name="name"> Name of the new child GO to instantiate. </param>
		/// <return> Created/instantiated GO. </return>
		private static GameObject createNewChild(GameObject Managers, string name) {
			// Passing false to SetParent keeps the child's local transform at its defaults instead
			// of preserving its world position.
			GameObject newChild = new GameObject(name);
			newChild.transform.SetParent(Managers.transform, false);
			return newChild;
		}
	
		// Use this for initialization
		void Start () {
		}
	
		// Update is called once per frame
		void Update () {
		}
	}
}
