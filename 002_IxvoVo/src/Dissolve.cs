/*
 * Dissolves this object's material and then destroys the object, after a randomly staggered start.
 * Start picks startTime. Update then drives _SliceAmount from 0 to 1 over effectDuration. When
 * allowParticles is set, the first frame past startTime spawns the DissolveDust prefab from
 * Resources, shapes it to source's mesh and parents it under source. That system starts playing
 * once a third of the effect has passed. At startTime + effectDuration the object is destroyed.
 */
using UnityEngine;

public class Dissolve : MonoBehaviour
{

    public float startTime;
    public float effectDuration = 5f;
    public GameObject source;
    public float availableTimeSpan;
    public float delayUntilStart;
    ParticleSystem ps;
    bool particlesPlaying = false;
    bool needToCreateParticles = true;
    Material mat;
    public bool allowParticles;

    // Use this for initialization
    void Start()
    {

        // Only the slack beyond effectDuration is randomized, so the effect ends within
        // availableTimeSpan after the delay. Example: span 8, duration 5 and delay 1 give a start
        // 1 to 4 s from now.
        float extraTimeSpan = Mathf.Max(0, availableTimeSpan - effectDuration);
        startTime = Time.time + Random.value * extraTimeSpan + delayUntilStart;

    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time > startTime)
        {
            if (needToCreateParticles && allowParticles)
            {
                needToCreateParticles = false;
                Debug.Log("Creating thanos particle system for mesh: " + source.name);
                GameObject psgo = Instantiate(Resources.Load("DissolveDust") as GameObject);
                ps = psgo.GetComponent<ParticleSystem>();
                ps.Stop();
                var psShape = ps.shape;
                psShape.mesh = source.GetComponent<MeshFilter>().sharedMesh;
                psShape.shapeType = ParticleSystemShapeType.Mesh;

                // An empty holder under source carries the particle system so that it follows
                // source. Passing false keeps local values instead of the world pose.
                GameObject newPsPosition = new GameObject();
                Vector3 sourceLocalScale = source.transform.localScale;


                newPsPosition.transform.SetParent(source.transform, false);
                psgo.transform.SetParent(newPsPosition.transform, false);


                psgo.transform.localRotation = Quaternion.identity;
                psgo.transform.localPosition = Vector3.zero;

                // With effectDuration 5, duration is 2 s and start lifetime about 1.33 s. Emission
                // begins at about 1.67 s and ends at 3.67 s, so the last particles die near 5 s,
                // when the object goes.
                var main = ps.main;
                // duration is how long all particles are processed (cpu)
                main.duration = effectDuration * 0.6f * 2 / 3;
                //startlifetime is how long the partile exist 
                main.startLifetime = new ParticleSystem.MinMaxCurve((effectDuration * 0.4f * 2 / 3));
                psShape.scale = sourceLocalScale;
                Debug.Log("Created thanos particle system for mesh: " + source.name);
            }
            if(mat == null)
            {
                mat = gameObject.GetComponent<Renderer>().material;
            }

            float ampt = (Time.time - startTime) / effectDuration;
            if (ampt > 1) ampt = 1;

            // ps exists only when allowParticles was set on the creation frame, and this check
            // also requires allowParticles.
            if (ampt > 0.333f && !particlesPlaying && allowParticles)
            {
                Debug.Log("Start to Play thanos particle system for mesh: " + source.name);

                particlesPlaying = true;
                ps.Play();
                Debug.Log("Started to Play thanos particle system for mesh: " + source.name);
            }

            mat.SetFloat("_SliceAmount", ampt);
        }
        if (Time.time >= startTime + effectDuration)
        {
            Debug.Log("Destroying mesh and its thanos effects for mesh: " + source.name);
            Destroy(gameObject);
        }

    }
}
