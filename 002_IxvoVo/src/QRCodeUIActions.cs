/*
 * Manages the scan-code page. Show sets the title, hides the loading text, and shows the
 * public-experience objects, titled from the first public experience's filename, only when one
 * exists. Hide stops the QR reader with Blank so no follow-up state is scheduled. The buttons
 * forward to the UI root or the connection manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IxvoVo;
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo.Multiplayer;
using ZENBEVIO.UI;

/// <summary>
/// The QRCode page is a bit of a misnomer.
/// </summary>
public class QRCodeUIActions : MonoBehaviour
{
    public static QRCodeUIActions Instance;

    public QRCodeReader qrCodeReader;
    public GameObject[] PublicExperienceObjects;
    public Text PublicExpText;
    public Text loadingText;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
    }

    public void Show()
        {
            ApplicationUIState.setTitleBarText("Scan Code");
            this.gameObject.SetActive(true);
            loadingText.gameObject.SetActive(false);

            var name = ConnectionManager.Instance.GetFirstPublicExperienceName();
            // A null name hides every public-experience object.
            if (name != null)
            {
                foreach (var o in PublicExperienceObjects)
                {
                    o.SetActive(true);
                }
                PublicExpText.text = ConversionUtilities.ConvertFilenameToTitle(name);
            }
            else
            {
                foreach (var o in PublicExperienceObjects)
                {
                    o.SetActive(false);
                }
            }
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
        // Stopping with Blank releases the scanner without queuing a next state.
        if(QRCodeReader.Instance != null)
        {
            QRCodeReader.Instance.Stop(MobileUIRootActions.UIState.Blank);
        }
    }

    public void ExperienceCodeButtonClicked()
    {
        MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.EnterExperienceCode);
    }

    public void PublicButtonClicked()
    {
        ConnectionManager.Instance.JoinFirstPublicExperience();
    }

    public void EmailButtonClicked()
    {
        ConnectionManager.Instance.SendInfoEmail();
    }
}
