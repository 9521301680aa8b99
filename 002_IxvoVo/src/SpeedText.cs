/*
 * Shows the current Speed value, rounded to two decimals, in this object's Text, and only rewrites
 * the text when the value has changed.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoVo;

public class SpeedText : MonoBehaviour
{
    private float oldSpeed;
    public float Speed { get; set; }
    public static SpeedText Instance { get; set; }

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (oldSpeed != Speed)
        {
            // Example: Speed 1.2345 becomes 123.45, rounds to 123, and is shown as "Speed: 1.23".
            GetComponent<Text>().text = "Speed: " + System.Math.Round((Speed * 100)) / 100;
            oldSpeed = Speed;
        }
    }
}
