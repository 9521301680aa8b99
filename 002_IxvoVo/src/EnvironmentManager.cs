/*
 * Exposes environment prefabs and skybox materials through a static Instance set in Awake, and
 * records the skybox in RenderSettings at that moment as DefaultSkyBox.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class EnvironmentManager : MonoBehaviour
{
    public static EnvironmentManager Instance;

	public GameObject EnviroStandard;
	public GameObject EnviroStandardVR;
	public GameObject EnviroMobile;

	public Material GradientSkyBox;
	public Material[] ImageSkyBox;

	internal Material DefaultSkyBox;
	
    void Awake()
    {
        Instance = this;
	    DefaultSkyBox = RenderSettings.skybox;
    }

    // Use this for initialization
    void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}	
}
