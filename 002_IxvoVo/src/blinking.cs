/*
 * Blinks by closing blend shape 0 in steps of 10 per frame once RandomWait raises blinker, then
 * snaps it back to lidHeightMax.
 */
using UnityEngine;
using System.Collections;

public class blinking : MonoBehaviour
{
    int blinkDown = 10;
    int counter = 100;
    bool blinker;
    int blendSpeed = 50;
    SkinnedMeshRenderer skinMeshRenderer;
    public int lidHeightMax = 10;
    // Use this for initialization
    void Start()
    {
        StartCoroutine(RandomWait());
        skinMeshRenderer = GetComponent<SkinnedMeshRenderer>();
    }
    IEnumerator RandomWait()
    {
        while (true)
        {
            // With int arguments the wait is a whole number of seconds from 0 to 4.
            yield return new WaitForSeconds(Random.Range(0, 5));
            blinker = true;
        }

    }
    // Update is called once per frame
    void Update()
    {
        skinMeshRenderer.SetBlendShapeWeight(0, blinkDown);
        if (blinker & blinkDown < counter)
        {
            blinkDown += 10;
        }
        else
        {
            // Reopening needs blinkDown to land exactly on 100, so lidHeightMax must be 100 minus
            // a multiple of 10. The loop brings it to lidHeightMax within a single frame.
            if (blinkDown == 100)
            {
                while (blinkDown > lidHeightMax)
                {
                    blinkDown--;
                }
                blinker = false;
            }
        }
    }
    void blinkLerp()
    {
        skinMeshRenderer.SetBlendShapeWeight(0, Mathf.Lerp(0, 100, blendSpeed * Time.deltaTime));
    }
}
