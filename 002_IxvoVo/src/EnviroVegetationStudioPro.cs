/*
 * Empty MonoBehaviour listed under a component menu path.
 */
using UnityEngine;

							[AddComponentMenu("Enviro/Integration/VS Pro Integration")]
							public class EnviroVegetationStudioPro : MonoBehaviour {

							}
