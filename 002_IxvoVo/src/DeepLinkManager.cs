using IxvoVo;
using UnityEngine;

public class DeepLinkManager : MonoBehaviour
{
    private const string IXVOVO_PROTOCOL_PREFIX = "ixvovo://";

    public static DeepLinkManager Instance;

    /// <summary>
    /// Static, so a queued link survives this component being replaced.
    /// </summary>
    private static string QUEUED_DEEP_LINK = string.Empty;


    void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        string[] cmdargs = System.Environment.GetCommandLineArgs();
        if (cmdargs.Length > 0)
        {
            Debug.Log("-----------------------Command line args start");
            for (int i = 0; i < cmdargs.Length; i++)
            {
                Debug.Log(cmdargs[i]);

                // Links given on the command line are only queued here, to be processed later
                // through ProcessQueuedDeepLink.
                if (cmdargs[i].StartsWith(IXVOVO_PROTOCOL_PREFIX))
                {
                    QueueDeepLinkForLater(cmdargs[i]);
                }
            }
            Debug.Log("-----------------------Command line args end");
        }
    }

    public void OnDeepLinkReceived(string uri)
    {
        Debug.Log("-----------------------Deep link received: " + uri);

        // Close the current connection (the deep link may open a connection to a different experience)
        ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);

        var experienceCode = ExtractCodeFromUri(uri);
        // The hub address is parsed but not used for the connection below.
        var hubUrl = ExtractHubUrlFromUri(uri);

        // Connect to the Experience specified by the deep link
        StartCoroutine(IxvoVoHub.getExperience(experienceCode, ConnectionManager.Instance));
    }

    public void QueueDeepLinkForLater(string uri)
    {
        Debug.Log("-----------------------Deep link queued: " + uri);
        // Only the latest queued link is kept; queuing again overwrites it.
        QUEUED_DEEP_LINK = uri;
    }

    public bool HasQueuedDeepLink()
    {
        return !string.IsNullOrEmpty(QUEUED_DEEP_LINK);
    }

    public void ProcessQueuedDeepLink()
    {
        Debug.Log("-----------------------Processing queued deep link: " + QUEUED_DEEP_LINK);
        OnDeepLinkReceived(QUEUED_DEEP_LINK);
        // Set to null after processing, which HasQueuedDeepLink also treats as empty.
        QUEUED_DEEP_LINK = null;
    }

    private string ExtractCodeFromUri(string uri)
    {
        // The experience code is the last 9 characters of the URI
        // Example: ixvovo://10.0.0.4/join/819251337
        var code = uri.Substring(uri.Length - 9);

        Debug.Log("Parsed experience code " + code);

        return code;
    }

    private string ExtractHubUrlFromUri(string uri)
    {
        // A URI without "/join" gives a null hub address.
        if (uri.Contains("/join"))
        {
            // Keep everything before the /join path
            // Example: ixvovo://10.0.0.4/join/819251337  =>  ixvovo://10.0.0.4
            var joinStart = uri.IndexOf("/join");
            Debug.Log("Found /rest starting at index " + joinStart);

            var url = uri.Substring(0, joinStart);
            Debug.Log("hubUrl is " + url);

            return url;
        }

        return null;
    }
}
