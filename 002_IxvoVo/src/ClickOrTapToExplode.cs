using System.Collections;
using UnityEngine;

/// <summary>
/// This adds explosions - it requires a collider to work as source of events+
/// </summary>
[RequireComponent(typeof(Collider))]
public class ClickOrTapToExplode : MonoBehaviour
{

    public Material dissolveMat1;
    public Material dissolveMat2;
    public Material dissolveMat3;
    public GameObject Dust01;
    public GameObject Dust02;
    public GameObject Dust03;
    public GameObject Dust04;
    public GameObject Dust05;
    public GameObject Dust06;
    public GameObject Dust07;
    public float amount;
    public float amountMax;

    private bool start;
    private float startTime = 0;
    private float duration = 5f;
    void Start() {
        // All three materials start at slice amount 0, the value fadeDissolve counts up from.
        dissolveMat1.SetFloat("_SliceAmount", amount = 0);
        dissolveMat2.SetFloat("_SliceAmount", amount = 0);
        dissolveMat3.SetFloat("_SliceAmount", amount = 0);
        
    }

    private void OnMouseDown()
    {
        StartExplosion();
    }

    void Update()
    {
        // Only touches that begin this frame count. Only the first collider along the ray is
        // tested, so anything in front of this object blocks the tap.
        var coll = GetComponent<Collider>();
        foreach (var touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Began)
            {
                RaycastHit hit;

                // Construct a ray from the current touch coordinates
                var ray = Camera.main.ScreenPointToRay(touch.position);
                if (Physics.Raycast(ray, out hit))
                {
                    // Explode if this object was hit
                    if (hit.collider == coll)
                        StartExplosion();
                }
            }
        }
    }

    private void StartExplosion()
    {
        // One-shot: repeated clicks or taps never restart the fade or repeat the broadcast.
        if (start == true) { return; }
        start = true;
        StartCoroutine(fadeDissolve());
        // Sends a message to child object with matching signature
        BroadcastMessage("Explode");
        // Let's enable the dust --- can do other things here
        
            Dust01.gameObject.SetActive(true);
            Dust02.gameObject.SetActive(true);
            Dust03.gameObject.SetActive(true);
            Dust04.gameObject.SetActive(true);
            Dust05.gameObject.SetActive(true);
            Dust06.gameObject.SetActive(true);
            Dust07.gameObject.SetActive(true);
        
    }
    
    /// <summary>
    /// Linear ramp from 0 to 1 over duration seconds, clamped at 1. For example, 2.5 s after the
    /// start gives 0.5. The object is destroyed once 1 is reached.
    /// </summary>
    IEnumerator fadeDissolve()
    {
        startTime = Time.time;
        // This local shadows the field; the field is kept in step so it shows current progress.
        float amount;

        do
        {
            yield return null; // wait for next frame
            amount = (Time.time - startTime) / duration;
            if (amount > 1.0f)
                amount = 1.0f;
            this.amount = amount;
            dissolveMat1.SetFloat("_SliceAmount", amount);
            dissolveMat2.SetFloat("_SliceAmount", amount);
            dissolveMat3.SetFloat("_SliceAmount", amount);
            Debug.Log("_SliceAmount: " + amount);

        } while (amount < 1.0f);

        // Now we can destroy ourselves
        Destroy(this.gameObject);
    }

}
