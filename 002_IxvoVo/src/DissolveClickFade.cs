using UnityEngine;
public class DissolveClickFade : MonoBehaviour {


    public Material dissolveMat;
    public float amount;
    public float amountMax;

	// Use this for initialization
	void Start () {
        // amountMax must not be 0. With amountMax 100, each Space press adds 5, which moves the
        // slice by 0.05.
        dissolveMat.SetFloat("_SliceAmount", amount / amountMax);
    }
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Space))
        {
            amount = amount + 5;
            dissolveMat.SetFloat("_SliceAmount", amount / amountMax);
        }
	}
}
