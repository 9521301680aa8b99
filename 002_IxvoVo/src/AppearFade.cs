/*
 * Fades three dissolve materials back in once, when this object's collider is clicked or touched.
 * Start sets each material's _SliceAmount to 1. startDissolve then launches fadeDissolve and
 * switches on seven dust objects. The coroutine lowers the shared amount from 1 to 0 over duration
 * seconds, writes the same value to all three materials each frame, and stops at 0.
 */
using UnityEngine;
using System.Collections;
public class AppearFade : MonoBehaviour {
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
    float duration = 4.0f;
    /// <summary>
    /// Guards startDissolve so that repeated clicks or touches start only one coroutine; nothing
    /// clears it, so the effect plays once per component.
    /// </summary>
    bool start;
    float startTime;
    void Start()
    {
        dissolveMat1.SetFloat("_SliceAmount", amount = 1);
        dissolveMat2.SetFloat("_SliceAmount", amount = 1);
        dissolveMat3.SetFloat("_SliceAmount", amount = 1);
    }
    void OnMouseDown()
    {
        startDissolve();
    }
    void Update()
    {
        Collider c = GetComponent<Collider>();
        foreach (Touch touch in Input.touches)
        {
            RaycastHit hit = new RaycastHit();
            // Only touches in their Began phase count, and the ray reports the first collider it
            // meets, so another object in front blocks the touch.
            if (touch.phase == TouchPhase.Began &&
            Physics.Raycast(Camera.main.ScreenPointToRay(touch.position), out hit))
            {
                if (hit.collider == c)
                {
                    startDissolve();
                    return;
                }
            }
        }
    }
    void startDissolve()
    {
        if (start)
            return;
        start = true;
        StartCoroutine(fadeDissolve());
        Dust01.gameObject.SetActive(true);
        Dust02.gameObject.SetActive(true);
        Dust03.gameObject.SetActive(true);
        Dust04.gameObject.SetActive(true);
        Dust05.gameObject.SetActive(true);
        Dust06.gameObject.SetActive(true);
        Dust07.gameObject.SetActive(true);
    }
    IEnumerator fadeDissolve()
    {
        startTime = Time.time;
        while (true)
        {
            // Yielding first puts the first write one frame after the start. Example: 1 s in, ampt
            // is 0.25 and amount is 0.75.
            yield return null;
            float ampt = (Time.time - startTime) / duration;
            // The clamp makes the last pass write exactly 0 before the loop breaks.
            if (ampt > 1) ampt = 1;
            amount = 1 - ampt;
            dissolveMat1.SetFloat("_SliceAmount", amount);
            dissolveMat2.SetFloat("_SliceAmount", amount);
            dissolveMat3.SetFloat("_SliceAmount", amount);
            if (ampt >= 1) break;
        }
    }
}
