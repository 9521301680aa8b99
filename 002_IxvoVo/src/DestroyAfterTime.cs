/*
 * Destroys its GameObject once waitTime seconds have passed since Start began.
 */
using System.Collections;
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
    public float waitTime;

    private IEnumerator Start ()
    {
        yield return new WaitForSeconds (waitTime);
        Destroy (gameObject);
    }
}
