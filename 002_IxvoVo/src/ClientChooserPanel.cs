/*
 * Drives the client chooser screen, which has three pages. Start waits for the config to be
 * parsed, then on the beta hub decides whether the beta has expired. It then gives every page a
 * Context reference and opens device selection. TransitionToPage refreshes the beta banners, hides
 * the current page and shows the requested one.
 */
using System;
using System.Collections;
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class ClientChooserPanel : MonoBehaviour
{
    public enum Page
    {
        DeviceSelection,
        VRConnectionSuccess,
        VRConnectionFailed,
    }

    [SerializeField] private DeviceSelectionPage deviceSelectionPage;
    [SerializeField] private VRConnectionFailedPage vrConnectionFailedPage;
    [SerializeField] private VRConnectionSuccessPage vrConnectionSuccessPage;
    private ClientChooserPage currentPage;
    public GameObject WillExpireText;
    public GameObject ExpiredText;
    public GameObject BetaTextDesktop;
    public GameObject BetaTextVR;

    private const int EXPIRE_YEAR = 2020;
    private const int EXPIRE_MONTH = 6;
    private const int EXPIRE_DAY = 30;
    /// <summary>
    /// Static so DeviceSelectionPage can block both client-mode buttons once the beta has expired.
    /// </summary>
    internal static bool isExpired = false;

    public IEnumerator Start()
    {
        // Polls every 0.05 s so that Settings.HubUrl is not read before the config file has been
        // parsed.
        while (!AssetBundleLoaderManager.Instance.configFileParsed)
        {
            yield return new WaitForSeconds(0.05f);
        }
        if (IxvoVo.Settings.HubUrl.Equals("http://hub-beta.example"))
        {
            DateTime now = DateTime.Now;
            // Compares year, then month, then day, so the expiry day itself still counts as valid
            // and expiry begins the next day.
            if (now.Year > EXPIRE_YEAR ||
                (now.Year == EXPIRE_YEAR && now.Month > EXPIRE_MONTH) ||
                ((now.Year == EXPIRE_YEAR && now.Month == EXPIRE_MONTH && now.Day > EXPIRE_DAY)))
            {
                isExpired = true;
            }
        }
        deviceSelectionPage.Context = this;
        vrConnectionFailedPage.Context = this;
        vrConnectionSuccessPage.Context = this;
        // The Context references must be set before any page is shown, because page buttons call
        // Context.TransitionToPage.
        TransitionToPage(Page.DeviceSelection);
    }

    public void TransitionToPage(Page page)
    {
        // The expiry banners are reset on every transition. Exactly one of them is shown, and only
        // when the beta hub is selected.
        if (IxvoVo.Settings.HubUrl.Equals("http://hub-beta.example"))
        {
            ExpiredText.SetActive(false);
            WillExpireText.SetActive(false);
            BetaTextDesktop.SetActive(true);
            BetaTextVR.SetActive(true);
            if (isExpired)
            {
                ExpiredText.SetActive(true);
                ExpiredText.GetComponentInChildren<Text>().text = "This beta software expired " + EXPIRE_YEAR + "-" + EXPIRE_MONTH.ToString("00") + "-" + EXPIRE_DAY.ToString("00") + ".";
            }
            else
            {
                WillExpireText.SetActive(true);
                WillExpireText.GetComponentInChildren<Text>().text = "This beta software will expire " + EXPIRE_YEAR + "-" + EXPIRE_MONTH.ToString("00") + "-" + EXPIRE_DAY.ToString("00") + ".";
            }
        }
        // currentPage is null on the first call, so nothing is hidden then.
        currentPage?.Hide();
        switch (page)
        {
            case Page.DeviceSelection:
                deviceSelectionPage.Show();
                currentPage = deviceSelectionPage;
                break;
            case Page.VRConnectionSuccess:
                vrConnectionSuccessPage.Show();
                currentPage = vrConnectionSuccessPage;
                break;
            case Page.VRConnectionFailed:
                vrConnectionFailedPage.Show();
                currentPage = vrConnectionFailedPage;
                break;
            default:
                break;
        }
    }

    public void EmailButtonClicked()
    {
        ConnectionManager.Instance.SendInfoEmail();
    }

    
}
