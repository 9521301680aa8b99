/*
 * Shows a timed message on a status bar that then fades out. displayInfo sets the text and an end
 * time and turns on the background. Update fades the text and background alpha to zero over
 * FadeTime once that time has passed, and then calls hideInfo. hideInfo restores full alpha and
 * hides the background. Start records the background's original alpha as the value to fade from
 * and restore to.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusBarUIActions : MonoBehaviour
{
    public GameObject BarBackground;
    public Text StatusText;

    /// <summary>
    /// Fade length in seconds, measured from showInfoEnd.
    /// </summary>
    const float FadeTime = 1.0f;
    bool showInfo;
    float showInfoEnd;
    float backgroundMaxAlpha;
    Image barBackgroundImage;

    public static StatusBarUIActions Instance;

    void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    public void Start()
    {
        barBackgroundImage = BarBackground.GetComponent<Image>();
        if (barBackgroundImage != null)
        {
            // If there is no Image, backgroundMaxAlpha stays 0 and every fade step below skips the
            // background.
            backgroundMaxAlpha = barBackgroundImage.color.a;
        }
        else
        {
            Debug.LogWarning("StatusBar BarBackground object needs an Image component");
        }
    }

    public void Show(MobileUIRootActions.UIState uiState)
    {
        Debug.Log("Showing Status bar");
        this.gameObject.SetActive(true);
        // The background stays hidden until a message is shown.
        BarBackground.SetActive(false);
    }

    public void Hide()
    {
        Debug.Log("Hiding Status bar");
        this.gameObject.SetActive(false);
    }
    public void displayInfo(string infoTextString, float secs, bool force)
    {
        // Without force, a new message is ignored while another is still showing or fading.
        if (force) hideInfo();
        if (showInfo == false)
        {
            StatusText.text = infoTextString;
            showInfoEnd = Time.time + secs;
            BarBackground.SetActive(true);
            StatusText.gameObject.SetActive(true);
            showInfo = true;
        }
    }
    private void hideInfo()
    {
        // The alpha is reset to fully opaque so the next message starts visible.
        StatusText.text = "finish";
        Color color = StatusText.color;
        color.a = 1.0f;
        StatusText.color = color;

        if (barBackgroundImage != null)
        {
            color = barBackgroundImage.color;
            color.a = backgroundMaxAlpha;
            barBackgroundImage.color = color;
        }

        BarBackground.SetActive(false);
        showInfo = false;
    }

    // Update is called once per frame
    public void Update()
    {
        if (showInfo)
        {
            if (Time.time >= showInfoEnd)
            {
                // Example: 0.5 seconds past showInfoEnd gives alphaFactor 0.5, so the text alpha
                // is 0.5 and the background alpha is half of its maximum.
                float timeTransition = Time.time - showInfoEnd;
                if (timeTransition <= FadeTime)
                {
                    float alphaFactor = timeTransition / FadeTime;


                    Color color = StatusText.color;
                    color.a = Mathf.Lerp(1.0f, 0.0f, alphaFactor);
                    StatusText.color = color;


                    if (barBackgroundImage != null)
                        {
                        color = barBackgroundImage.color;
                        color.a = Mathf.Lerp(backgroundMaxAlpha, 0.0f, alphaFactor);
                        barBackgroundImage.color = color;
                    }
                }
                else
                {
                    hideInfo();
                }
            }
        }
    }//end update
}
