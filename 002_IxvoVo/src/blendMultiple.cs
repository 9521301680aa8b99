/*
 * On meshes with more than two blend shapes, raises blend shape 0 from 0 to 100 and then shape 1
 * the same way. Each weight steps by blendSpeed per frame.
 */
using UnityEngine;

public class blendMultiple : MonoBehaviour
{
    int blendShapeCount;

    SkinnedMeshRenderer skinnedMeshRenderer;
    Mesh skinnedMesh;
    float blendOne;
    float blendSpeed = 2f;
    float blendTwo;
    bool blendOneFinished;

    void Awake()
    {
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        skinnedMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
    }
    // Use this for initialization
    void Start()
    {
        blendShapeCount = skinnedMesh.blendShapeCount;
    }

    // Update is called once per frame
    void Update()
    {
        if (blendShapeCount > 2)
        {
            if (blendOne < 100)
            {
                // The weight is written before the step, so the writes go 0, 2, … 98 over 50
                // frames. When blendOne reaches 100, the second shape starts. The pace depends on
                // frame rate, not on time.
                skinnedMeshRenderer.SetBlendShapeWeight(0, blendOne);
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
            }
        }
    }
}
