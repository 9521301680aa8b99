/*
 * Dissolves three materials away once, when this object's collider is clicked or touched, and then
 * destroys this object. Start resets each _SliceAmount to 0. startDissolve launches fadeDissolve
 * and switches on seven dust objects. The coroutine raises the shared value from 0 to 1 over
 * duration seconds and writes it to all three materials each frame.
 */
using UnityEngine;
using System.Collections;
public class DissolveFade : MonoBehaviour {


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
    /// Set on the first trigger and never cleared, so later clicks or touches are ignored.
    /// </summary>
    bool start;
    float startTime;
    void Start()
    {
        dissolveMat1.SetFloat("_SliceAmount", amount = 0);
        dissolveMat2.SetFloat("_SliceAmount", amount = 0);
        dissolveMat3.SetFloat("_SliceAmount", amount = 0);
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
            // Only touches in their Began phase count; the ray stops at the first collider, so
            // anything in front blocks it.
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
            // Example: 2 s after the start, ampt is 0.5. The clamp lets the final pass write
            // exactly 1.
            yield return null;
            float ampt = (Time.time - startTime) / duration;
            if (ampt > 1) ampt = 1;
            amount = ampt;
            dissolveMat1.SetFloat("_SliceAmount", ampt);
            dissolveMat2.SetFloat("_SliceAmount", ampt);
            dissolveMat3.SetFloat("_SliceAmount", ampt);
            if (ampt >= 1) break;
        }
        // Runs only after the loop has written 1; the three materials are left at that value.
        Destroy(this.gameObject);
    }
}
