/*
 * Toggles a transporter's cylinder object together with its sparkle and transport particle
 * systems; an idle mode plays the sparkle alone and, unlike the others, tolerates it being
 * unassigned.
 */
using UnityEngine;

public class Transporter : MonoBehaviour
{

    public GameObject Cylinder;
    public ParticleSystem SparkleVFX;
    public ParticleSystem TransportVFX;

    public void Activate()
    {
        Cylinder.SetActive(true);
        SparkleVFX.Play();
        TransportVFX.Play();
    }

    public void Deactivate()
    {
        Cylinder.SetActive(false);
        SparkleVFX.Stop();
        TransportVFX.Stop();
    }

    public void StartIdleVFX()
    {
        if (SparkleVFX != null)
        {
            SparkleVFX.Play();
        }
    }


}
