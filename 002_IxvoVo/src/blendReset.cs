/*
 * Loops a blend shape sequence on meshes with more than two blend shapes. When RandomWait sets
 * resetBlend, Update raises shape 2 and then shape 1 to 100 in steps of blendSpeed per frame.
 * blendWait then pauses, sets weights 0 and 1 to zero and clears all progress so the next cycle
 * can begin.
 */
using UnityEngine;
using System.Collections;

public class blendReset : MonoBehaviour
{

    
    bool resetBlend;
    int blendShapeCount;
    
    int blendResetSpeed = 50;
    float blendSpeed = 4f;
    SkinnedMeshRenderer skinnedMeshRenderer;
    Mesh skinnedMesh;
    
    float blendOne;
    float blendTwo;
    bool blendOneFinished;
    bool blendWaiting;

    // Use this for initialization
    void Start()
    {
        // Starting the coroutine before the renderer fields are filled is fine, because it yields
        // before touching any of them.
        StartCoroutine(RandomWait());
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        skinnedMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
        blendShapeCount = skinnedMesh.blendShapeCount;
    }
    IEnumerator RandomWait()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0, 1));
            resetBlend = true;
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (resetBlend && blendShapeCount > 2)
        {
            if (blendOne < 100)
            {
                // Steps of 4 from 0 reach 100 after 25 frames, and the last weight written is 96.
                skinnedMeshRenderer.SetBlendShapeWeight(2, blendOne);
                blendOne += blendSpeed;
            }
            else
            {
                blendOneFinished = true;
            }
            if (blendOneFinished)
            {
                if ((blendTwo < 100))
                {
                    skinnedMeshRenderer.SetBlendShapeWeight(1, blendTwo);
                    blendTwo += blendSpeed;
                }
                else
                {
                    // This runs on every frame that blendTwo stays at 100, but only the first
                    // call starts a blendWait.
                    if (!blendWaiting)
                    {
                        blendWaiting = true;
                        blendTime();
                    }
                }
            }
        }
    }
    void OnDisable()
    {
        // Deactivation halts a running blendWait, which then never clears the flag itself.
        blendWaiting = false;
    }
    void blendTime()
    {
            StartCoroutine(blendWait());     
    }
    IEnumerator blendWait()
    {
        
        // The int overload excludes the upper bound, so the pause is 3 or 4 whole seconds.
        yield return new WaitForSeconds(Random.Range(3,5));
        skinnedMeshRenderer.SetBlendShapeWeight(0, 0);
        skinnedMeshRenderer.SetBlendShapeWeight(1, 0);
        blendOneFinished = false;
        blendWaiting = false;
        resetBlend = false;
        // The counters return to 0, so the next cycle writes from zero weight again.
        blendOne = 0;
        blendTwo = 0;
    }
}
