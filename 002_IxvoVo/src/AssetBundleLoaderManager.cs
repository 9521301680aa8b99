/*
 * Downloads, over Unity's WWW, an optional version config file and two text lists that name the
 * available avatars and items, then on request fetches a bundle's manifest, compares its CRC and
 * hash with values stored in PlayerPrefs, downloads the bundle to persistentDataPath only when
 * needed, loads the named prefab from it and instantiates it. Start launches the text downloads,
 * and every download or load coroutine takes turns through the integer oneLock field, waiting
 * until it is zero and then setting it to one before touching the network. Bundle loads first wait
 * until available_bundles reaches 2, meaning both lists have finished. Prefabs can be kept as
 * inactive copies in per-type dictionaries, so later requests clone those instead of reopening the
 * bundle. Static entry points reach the object through Instance, set in Awake, and Update shows a
 * loading message while the shared downloaded state is in a middle stage.
 */
using Assets.IxvoVo.Scripts.Multiplayer;
using IxvoVo;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class AssetBundleLoaderManager : MonoBehaviour
{
    const string CDN_URL = "https://assets.example";
    /// <summary>
    /// In this class DIRECT_URL is used only to build the version config file URL; the fallback
    /// applies only when Settings.AssetsUrl is null.
    /// </summary>
    static string DIRECT_URL => Settings.AssetsUrl ?? "https://bundles.example";
    public const string PROD_ASSETS_URL = "https://assets.example";
    public const string DEV_ASSETS_URL = "https://bundles.example";
    public const string LAB_ASSETS_URL = "https://bundles.example";
    public const string BETA_ASSETS_URL = "https://assets.example";
    public const string LOCAL_ASSETS_URL = "https://bundles.example";
    /// <summary>
    /// Prefix for both list files and for every bundle and manifest URL, so changing
    /// Settings.AssetsUrl moves all of them together.
    /// </summary>
    public static string BASE_URL => Settings.AssetsUrl ?? "https://assets.example";
    /// <summary>
    /// Joined with the version number and file name, e.g. BASE_URL + "/ICEavatarsData/" + "3" +
    /// "/available_avatars.txt".
    /// </summary>
    public const string available_avatars_txt_folder = "/ICEavatarsData/";
    public const string available_items_txt_folder = "/ICEitemsData/";
    /// <summary>
    /// Set only after the matching list downloaded and parsed; a failed or empty download leaves
    /// them false.
    /// </summary>
    internal bool availableAvatarsReady;
    internal bool availableItemsReady;

    public enum BundleType { Avatar, GenericItem };
    /// <summary>
    /// Each version constant appears both in its list path and in its bundle path, so changing one
    /// moves both the list and the bundles it names.
    /// </summary>
    public const int AVATARS_VERSION = 3;
    public const string ITEMS_VERSION = "3";

    /// <summary>
    /// Restarted at the start of each bundle load and read only for the timing log lines.
    /// </summary>
    internal static System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

    /// <summary>
    /// A single state shared by every load: InProgress when a load starts, Downloaded after saving
    /// a file, Loaded once the bundle is open, DownloadedAndLoaded at the end, Unknown on any
    /// failure. Update reads it to decide whether to show the loading message.
    /// </summary>
    internal AssetBundleLoaderManager.DownloadState downloaded;
    public float progress;
    public enum DownloadState
    {
        Unknown,
        InProgress,
        Downloaded,
        Loaded,
        DownloadedAndLoaded
    };

    /// <summary>
    /// One per avatar line in the avatar list; isSimple comes from the most recent "Simple:" or
    /// "Skeleton:" header above that line.
    /// </summary>
    internal class AvatarData
    {
        internal bool isSimple;
        internal string avatarName;
        internal string assetBundleName;
        internal string prefabName;
    }
    /// <summary>
    /// Built from the name=, bundle= and prefab= fields of one item line, in any order.
    /// </summary>
    internal class ItemData
    {
        internal string itemName;
        internal string assetBundleName;
        internal string prefabName;
    }

    /// <summary>
    /// Keyed by the avatar name exactly as written in the list, while the item map is keyed by the
    /// lower-cased item name, so item lookups need lower-case keys.
    /// </summary>
    internal Dictionary<string, AvatarData> avatarNameToPrefabNameMap = new Dictionary<string, AvatarData>();
    /// <summary>
    /// The caches hold instantiated, inactive copies parked under a caching parent and keyed by the
    /// same key passed to the load; later requests clone these copies.
    /// </summary>
    internal Dictionary<string, GameObject> avatarPrefabCache = new Dictionary<string, GameObject>();

    internal Dictionary<string, ItemData> itemNameToPrefabNameMap = new Dictionary<string, ItemData>();
    internal Dictionary<string, GameObject> itemPrefabCache = new Dictionary<string, GameObject>();

    /// <summary>
    /// Keyed by the lower-cased bundle name and filled only when a manifest yields a usable Hash
    /// line, so later loads of that bundle skip the manifest download for the rest of the session.
    /// </summary>
    internal Dictionary<string, string> bundleHashes = new Dictionary<string, string>();
    internal Dictionary<string, uint> bundleCRCs = new Dictionary<string, uint>();

    private float downloadProgress = -1;
    /// <summary>
    /// Cleared only when the "available_scapes" key is loaded and never set again here, so from
    /// then on the loading message stays hidden.
    /// </summary>
    private bool showProgressBar = true;

    public string DefaultAvatarName { get; private set; }
    /// <summary>
    /// Both defaults come from the first avatar line parsed, whichever section it sits in.
    /// </summary>
    public AvatarChoice DefaultAvatarChoice { get; private set; }
    /// <summary>
    /// Set in Awake; with several instances the last one to wake wins, and the static methods act
    /// only on that one.
    /// </summary>
    public static AssetBundleLoaderManager Instance = null;

    public Text m_MyText;

    int textLock;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Every frame during a load, asks for a one-second "Loading..." message; the Unknown and
    /// DownloadedAndLoaded states end it.
    /// </summary>
    private void Update()
    {
        if (showProgressBar)
        {
            if (downloaded == DownloadState.InProgress || downloaded == DownloadState.Downloaded || downloaded == DownloadState.Loaded)
            {
                bool showPercentComplete = false;
                int percentComplete = 0;
                if (downloadProgress >= 0)
                {
                    showPercentComplete = true;
                    percentComplete = (int)(downloadProgress * 100);
                }
                showPercentComplete = false;

                ApplicationUIState.displayInfoIfRunning("Loading... " + (showPercentComplete ? "(" + percentComplete + " %)" : ""), 1f, false);
            }
        }
    }

    /// <summary>
    /// Incremented once per finished list download, failed ones included; bundle loads wait until
    /// it reaches 2.
    /// </summary>
    internal int available_bundles = 0;

    /// <summary>
    /// Callbacks for the generic text download: one receives the error text, the other the
    /// non-empty lines of the file.
    /// </summary>
    private delegate void handleDownloadFileError(string error);
    private delegate void parseFile(string[] lines);

    /// <summary>
    /// Set true on the success path and on the error path, so it marks that the config attempt is
    /// over, not that it succeeded; when connectDirectlyToICE is set it stays false.
    /// </summary>
    internal bool configFileParsed = false;

    /// <summary>
    /// Path segment placed between BASE_URL and "/Avatars/" or "/Items/" in bundle URLs.
    /// </summary>
    public static string getPlatformDirectory()
    {
        return "StandaloneWindows";
    }

    /// <summary>
    /// With the GPU checker enabled it returns before any list download starts, so
    /// available_bundles stays 0 and any bundle load keeps waiting.
    /// </summary>
    void Start()
    {
        if (ApplicationStateManager.Instance.enableGPUChecker)
        {
            return;
        }


        if (!Settings.connectDirectlyToICE)
        {
            string version = Application.version;
            version = getFirst3VersionNumbers(version);
            // The config coroutine runs to its first yield before the list coroutines start, so it
            // takes oneLock first and the two list downloads wait behind it.
            StartCoroutine(downloadTextFile(DIRECT_URL + "/IxvoVo/config/" + version + ".cfg",
                            new parseFile(parseConfigFile),
                            new handleDownloadFileError(handleConfigFileError)
                        ));
        }

        StartCoroutine(downloadTextFile(BundleType.Avatar));
        StartCoroutine(downloadTextFile(BundleType.GenericItem));

        // The list coroutines have only reached their first yield by now, so this reset happens
        // before any avatar line can set a default.
        DefaultAvatarName = null;
    }

    string getFirst3VersionNumbers(string version)
    {
        if (version.StartsWith("editor.build"))
        {
            return "editor.build";
        }
        string[] vs = version.Split('.');
        if (vs != null)
        {
            if (vs.Length <= 3)
            {
                return version;
            }
            int cnt = 0;
            string newVersion = "";
            for (int i = 0; i < vs.Length; i++)
            {
                if (newVersion.Length > 0 && cnt < 2)
                {
                    newVersion += ".";
                    cnt++;
                }
                newVersion += vs[i];

                if (cnt >= 2)
                {
                    break;
                }
            }

            return newVersion;
        }

        return version;
    }

    /// <summary>
    /// Splits each line at its first "=", so values may contain "=" themselves; keys are trimmed
    /// and lower-cased, so "HubUrl = x" matches. Only huburl is read, and a later huburl line
    /// overwrites an earlier one.
    /// </summary>
    void parseConfigFile(string[] lines)
    {
        for (int i = 0; i < lines.Length; i++)
        {
            int indexOfEqualSign = lines[i].IndexOf("=");
            if (indexOfEqualSign != -1)
            {
                string prefix = lines[i].Substring(0, indexOfEqualSign).Trim().ToLower();
                string suffix = lines[i].Substring(indexOfEqualSign + 1).Trim();
                
                if (prefix.Equals("huburl"))
                {
                    Settings.HubUrl = suffix;
                }
            }
        }
        configFileParsed = true;

    }

    void handleConfigFileError(string error)
    {
        Debug.LogError("Error with version configuration file.");
        Debug.LogError(error);
        configFileParsed = true;
    }

    /// <summary>
    /// Generic download used for the config file: reports no internet straight to the error
    /// callback, except for ANDROID_VR clients where the reachability check is skipped.
    /// </summary>
    IEnumerator downloadTextFile(string url,
                                        parseFile parseFileFunction,
                                        handleDownloadFileError handleDownloadFileErrorFunction)
    {
        if (ClientChooser.GetClientType() != ClientChooser.ClientType.ANDROID_VR)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                handleDownloadFileErrorFunction("No internet to download files.");
                yield break;
            }
        }

        // Wait for other downloads and loads to release oneLock; no yield falls between this check
        // and taking the lock, so two coroutines cannot both take it.
        while (oneLock > 0)
        {
            yield return new WaitForSeconds(.01f);
        }
        oneLock = 1;

        string textURL = url;
        Debug.Log("Going to download: " + textURL);

        // Stored in the www field shared with the list downloads; holding oneLock keeps them from
        // using it at the same time.
        www = new WWW(textURL);
        while (!www.isDone)
        {
            yield return new WaitForSeconds(0.2f);
        }
        if (www.error != null && www.error.Length > 0)
        {
            Debug.LogError("Error downloading: " + textURL);
            Debug.Log(www.error);
            handleDownloadFileErrorFunction(www.error);
        }
        else
        {
            Debug.Log("Downloaded : " + textURL);
            string text = www.text;
            if (text != null)
            {
                // Splitting on both "\n" and "\r" with empty entries removed means CRLF endings
                // and blank lines produce no empty lines.
                string[] lines = text.Split(new string[] { "\n", "\r" }, System.StringSplitOptions.RemoveEmptyEntries);

                if (parseFileFunction != null)
                {
                    parseFileFunction(lines);
                }
            }
            else
            {
                handleDownloadFileErrorFunction("Missing text in file.");
            }
        }
        www.Dispose();
        oneLock = 0;
    }

    /// <summary>
    /// Downloads and parses one of the two lists, filling the avatar or item map, then counts
    /// itself in available_bundles.
    /// </summary>
    IEnumerator downloadTextFile(BundleType bundleType)
    {
        if (ClientChooser.GetClientType() != ClientChooser.ClientType.ANDROID_VR)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield break;
            }
        }
        while (oneLock > 0)
        {
            yield return new WaitForSeconds(.01f);
        }
        oneLock = 1;

        string textURL = "";
        if (bundleType == BundleType.Avatar)
        {
            // E.g. BASE_URL + "/ICEavatarsData/3/available_avatars.txt"; the item list uses
            // "/ICEitemsData/3/available_items.txt".
            textURL = BASE_URL + available_avatars_txt_folder + AVATARS_VERSION.ToString() +"/available_avatars.txt";
        }
        else if (bundleType == BundleType.GenericItem)
        {
            textURL = BASE_URL + available_items_txt_folder + ITEMS_VERSION + "/available_items.txt";
        }

        Debug.Log("Going to download: " + textURL);

        www = new WWW(textURL);
        while (!www.isDone)
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (www.error != null && www.error.Length > 0)
        {
            Debug.LogError("Error downloading: " + textURL);
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("Downloaded : " + textURL);
            string text = www.text;
            if (text != null)
            {
                string[] lines = text.Split(new string[] { "\n", "\r" }, System.StringSplitOptions.RemoveEmptyEntries);

                // Carries over from line to line: a "Simple:" header makes the following avatar
                // lines simple until a "Skeleton:" header, and lines before any header count as
                // skeleton.
                bool isSimpleAvatar = false;
                for (int i = 0; lines != null && i < lines.Length; i++)
                {
                    // Trimmed first, so indented comments and headers are still recognised.
                    string line = lines[i].Trim();

                    if (line.StartsWith("#"))
                    {
                        continue;
                    }
                    bool parseLine = true;

                    // Check to see if it's a simple/skeleton avatar list and parse accordingly.
                    if (bundleType == BundleType.Avatar)
                    {
                        // Header lines only switch the mode and are not parsed as avatars; item
                        // lists have no headers, so every non-comment item line is parsed.
                        parseLine = false;
                        if (line.StartsWith("Simple:"))
                        {
                            isSimpleAvatar = true;
                        }
                        else if (line.StartsWith("Skeleton:"))
                        {
                            isSimpleAvatar = false;
                        }
                        else
                        {
                            parseLine = true;
                        }
                    }

                    if (parseLine)
                    {
                        // Lines with fewer than three ';' fields are dropped for both lists, even
                        // though item fields are named.
                        string[] values = line.Split(';');
                        if (values != null && values.Length >= 3)
                        {
                            if (bundleType == BundleType.Avatar)
                            {
                                // Avatar fields are positional and extra fields are ignored, e.g.
                                // "Bob;BobBundle;BobPrefab" gives name "Bob", bundle "bobbundle",
                                // prefab "BobPrefab".
                                AvatarData ad = new AvatarData();
                                ad.isSimple = isSimpleAvatar;
                                ad.avatarName = values[0];
                                ad.assetBundleName = values[1].ToLower();
                                ad.prefabName = values[2];

                                // Only the first avatar line parsed sets the default name and
                                // choice.
                                if (DefaultAvatarName == null)
                                {
                                    DefaultAvatarName = ad.avatarName;
                                    Debug.Log("Default avatar name is " + DefaultAvatarName);
                                    if (ad.isSimple)
                                    {
                                        DefaultAvatarChoice = AvatarChoice.Simple;
                                    }
                                    else
                                    {
                                        DefaultAvatarChoice = AvatarChoice.Skeleton;
                                    }
                                }

                                // On a duplicate name the first entry is kept and later ones are
                                // only logged.
                                if (!avatarNameToPrefabNameMap.ContainsKey(values[0]))
                                {
                                    avatarNameToPrefabNameMap.Add(values[0], ad);
                                }
                                else
                                {
                                    Debug.LogError(values[0] + " listed multiple times on the server.");
                                }
                            }
                            else if (bundleType == BundleType.GenericItem)
                            {
                                ItemData id = new ItemData();
                                // E.g. "prefab=ChairPrefab;name=Chair;bundle=Furniture" gives
                                // itemName "chair", bundle "furniture", prefab "ChairPrefab".
                                for (int j = 0; j < values.Length; j++)
                                {
                                    string[] namevalue = values[j].Split('=');
                                    // A field whose value itself contains "=" splits into three
                                    // parts and is ignored, as are unknown keys.
                                    if (namevalue.Length == 2)
                                    {
                                        string name = namevalue[0].ToLower().Trim();
                                        string value = namevalue[1].Trim();

                                        if (name.Equals("name"))
                                        {
                                            id.itemName = value.ToLower();
                                        }
                                        else if (name.Equals("bundle"))
                                        {
                                            id.assetBundleName = value.ToLower();
                                        }
                                        else if (name.Equals("prefab"))
                                        {
                                            id.prefabName = value;
                                        }
                                    }
                                }
                                // An item line without a name= field leaves itemName null, and
                                // such a line is skipped.
                                if (id.itemName == null)
                                {
                                    Debug.LogError("Item line without a name on the server: " + line);
                                }
                                else if (!itemNameToPrefabNameMap.ContainsKey(id.itemName))
                                {
                                    itemNameToPrefabNameMap.Add(id.itemName, id);
                                }
                                else
                                {
                                    Debug.LogError(id.itemName + " listed multiple times on the server.");
                                }
                            }
                        }
                    }
                }

                // Each list logs both map counts, so the first log shows the other list's count as
                // it stands at that moment.
                Debug.Log("Available Items: " + itemNameToPrefabNameMap.Count);
                Debug.Log("Available Avatars: " + avatarNameToPrefabNameMap.Count);
                if (bundleType == BundleType.Avatar)
                {
                    availableAvatarsReady = true;
                }
                else if (bundleType == BundleType.GenericItem)
                {
                    availableItemsReady = true;
                }
            }
        }
        // Counts every finished download, a failed one or one whose text was null included, so
        // the wait in the loader can still end.
        available_bundles++;
        www.Dispose();
        oneLock = 0;
    }

    /// <summary>
    /// Exact, case-sensitive match against the names as written in the avatar list; false until
    /// that list has been parsed.
    /// </summary>
    public bool AvatarExists(string uniqueNameKey)
    {
        if (avatarNameToPrefabNameMap.ContainsKey(uniqueNameKey))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Looks the key up in avatarPrefabCache and returns an unparented clone; since cached copies
    /// are deactivated, the clone starts inactive. Returns null when the key is not cached.
    /// </summary>
    public static GameObject InstantiateFromCache(BundleType bundleType, string bundleName)
    {
        if (Instance.avatarPrefabCache.ContainsKey(bundleName))
        {
            GameObject go = Instantiate(Instance.avatarPrefabCache[bundleName]);
            return go;
        }
        return null;
    }

    /// <summary>
    /// Starts a load only when Instance exists and the key is already in the matching map;
    /// otherwise the call is silently dropped, so calls made before the lists are parsed do nothing
    /// and action never runs.
    /// </summary>
    public static void loadAssetBundle(BundleType bundleType, string uniqueNameKey, GameObject cachingParent, GameObject liveParent, System.Action action)
    {
        if (Instance != null)
        {
            bool itemAvailable = false;
            if (bundleType == BundleType.Avatar)
            {
                if (Instance.avatarNameToPrefabNameMap.ContainsKey(uniqueNameKey))
                {
                    itemAvailable = true;
                }
            }
            else if (bundleType == BundleType.GenericItem)
            {
                if (Instance.itemNameToPrefabNameMap.ContainsKey(uniqueNameKey))
                {
                    itemAvailable = true;
                }
            }
            if (itemAvailable)
            {
                Instance.StartCoroutine(Instance.loadAssetBundleCoroutine(bundleType, uniqueNameKey, cachingParent, liveParent, action));
            }
        }
    }

    /// <summary>
    /// Loads one prefab and either clones a cached copy or goes through manifest, download and
    /// bundle load, then runs action on success.
    /// </summary>
    IEnumerator loadAssetBundleCoroutine(BundleType bundleType, string uniqueNameKey, GameObject cachingParent, GameObject liveParent, System.Action action)
    {

        while (available_bundles < 2)
        {
            yield return new WaitForSeconds(0.1f);
        }


        // Checked again after the wait, since the key may have been absent when the lists were
        // first checked.
        bool itemAvailable = false;
        if (bundleType == BundleType.Avatar)
        {
            if (avatarNameToPrefabNameMap.ContainsKey(uniqueNameKey))
            {
                itemAvailable = true;
            }
        }
        else if (bundleType == BundleType.GenericItem)
        {
            if (itemNameToPrefabNameMap.ContainsKey(uniqueNameKey))
            {
                itemAvailable = true;
            }
        }
        if (!itemAvailable)
        {
            yield break;
        }

        // Waits for the lock without taking it, because the cached path below needs no network.
        while (oneLock > 0)
        {
            yield return new WaitForSeconds(.01f);
        }


        if ((bundleType == BundleType.Avatar && Instance.avatarPrefabCache.ContainsKey(uniqueNameKey)) ||
            (bundleType == BundleType.GenericItem && Instance.itemPrefabCache.ContainsKey(uniqueNameKey)))
        {
            // Cache hit: the clone goes under liveParent with its local transform kept and is
            // activated; action still runs when liveParent is null.
            if (liveParent != null)
            {
                GameObject go = null;
                if (bundleType == BundleType.Avatar)
                {
                    go = Instantiate(Instance.avatarPrefabCache[uniqueNameKey]);
                }
                else
                {
                    go = Instantiate(Instance.itemPrefabCache[uniqueNameKey]);
                }
                go.transform.SetParent(liveParent.transform, false);
                go.SetActive(true);
            }
            if (action != null)
            {
                action();
            }
            yield break;
        }

        // Taken only now, after the cache check, and released at the end of this coroutine.
        oneLock = 1;

        if (uniqueNameKey.Equals("available_scapes"))
        {
            showProgressBar = false;
        }

        string fixedURL = "";
        string assetBundleName;
        string prefabName;
        if (bundleType == BundleType.Avatar)
        {
            AvatarData ad = avatarNameToPrefabNameMap[(uniqueNameKey)];
            assetBundleName = ad.assetBundleName;
            prefabName = ad.prefabName;
            // E.g. BASE_URL + "/StandaloneWindows/Avatars/3/" + bundle name; the manifest adds
            // ".manifest" to the same URL.
            fixedURL = BASE_URL+"/" + getPlatformDirectory() + "/Avatars/" + AVATARS_VERSION + "/" + assetBundleName;
        }
        else
        {
            ItemData id = itemNameToPrefabNameMap[uniqueNameKey];
            assetBundleName = id.assetBundleName;
            prefabName = id.prefabName;
            fixedURL = BASE_URL + "/" + getPlatformDirectory() + "/Items/" + ITEMS_VERSION + "/" + assetBundleName;
        }


        Debug.Log("Going to load asset bundle manifest for : " + fixedURL);


        downloadProgress = -1;
        downloaded = DownloadState.InProgress;

        string hashOnServer = "";
        uint CRC = 0;

        // Uses the values read from this bundle's manifest earlier in the session instead of
        // downloading it again.
        if (bundleHashes.ContainsKey(assetBundleName))
        {
            hashOnServer = bundleHashes[assetBundleName];
            CRC = bundleCRCs[assetBundleName];
        }
        else
        {
            if (Application.internetReachability != NetworkReachability.NotReachable || ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
            {
                //  Grab the manifest from our server
                string manifestFile = fixedURL + ".manifest";

                WWW wwwManifest = new WWW(manifestFile);
                while (!wwwManifest.isDone)
                {
                    yield return new WaitForSeconds(0.01f);
                }

                if (wwwManifest.error != null && wwwManifest.error.Length > 0)
                {
                    Debug.Log(wwwManifest.error);
                }
                else
                {
                    Debug.Log("Downloaded : " + manifestFile);
                    string manifestText = wwwManifest.text;
                    if (manifestText != null)
                    {

                        // A CRC line such as "CRC: 12345" splits on spaces and values[1] becomes
                        // the CRC. The first Hash line with exactly two tokens sets the hash and
                        // stores both values, so a CRC line must come before it to be remembered;
                        // a line containing "Hash:" with no value after it gives one token and is
                        // passed over.
                        string[] lines = manifestText.Split(new string[] { "\n", "\r" }, System.StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (lines[i].Contains("CRC:"))
                            {
                                string[] values = lines[i].Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                                CRC = uint.Parse(values[1]);
                                Debug.Log("CRC=" + CRC);
                            }
                            if (lines[i].Contains("Hash:"))
                            {
                                string[] values = lines[i].Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                                if (values.Length == 2)
                                {
                                    hashOnServer = values[1];
                                    bundleHashes[assetBundleName] = hashOnServer;
                                    bundleCRCs[assetBundleName] = CRC;
                                    Debug.Log("Hash=" + hashOnServer);
                                    break;
                                }
                            }
                        }
                    }
                }
                wwwManifest.Dispose();
            }
        }

        Debug.Log("Loading asset bundle from web or cache : " + fixedURL);
        // Parsed only for the log line below; the comparisons use the hash string itself.
        Hash128 hashVer = Hash128.Parse(hashOnServer);
        Debug.Log("CRC = " + CRC + " Hash = " + hashVer);


        stopwatch.Restart();

        string pathToLoad = "";
        // The stored value is "CRC;hash;path", e.g. "12345;abc123;<persistentDataPath>/furniture";
        // anything that does not split into exactly three parts counts as no record.
        string key = "ASSET_BUNDLE_" + assetBundleName;
        string pathInfo = PlayerPrefs.GetString(key, "");
        string[] bundlePath = null;
        if (pathInfo != null && pathInfo.Length > 0)
        {
            bundlePath = pathInfo.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
        }
        bool needToDownload = true;

        // Offline, the stored file is used as is; ANDROID_VR clients skip this check.
        if (ClientChooser.GetClientType() != ClientChooser.ClientType.ANDROID_VR)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("Can't download, internet is unreachable.  Use local file if possible.");
                needToDownload = false;
            }
        }


        // The stored path is taken even when CRC or hash differ; when online, a match on both
        // means the saved file is current and no download is needed.
        if (bundlePath != null && bundlePath.Length == 3)
        {
            pathToLoad = bundlePath[2];
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR || Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (uint.Parse(bundlePath[0]) == CRC && bundlePath[1].Equals(hashOnServer))
                {
                    needToDownload = false;
                    Debug.Log("Do NOT Need to download, asset bundle is same on server.");
                }
                else
                {
                    Debug.Log("Need to download, asset bundle has changed on server.");
                }
            }
        }
        else
        {
            Debug.Log("Need to download, missing player prefs of previously downloaded asset bundle.");
        }

        // With no path or a missing file a download is forced even offline, where the WWW request
        // then fails and the load ends as Unknown.
        if (pathToLoad.Length == 0)
        {
            needToDownload = true;
        }
        else
        {
            FileInfo theSourceFile = new FileInfo(pathToLoad);
            if (!theSourceFile.Exists)
            { 
                needToDownload = true;
                Debug.Log("Need to download, asset bundle file is missing " + pathToLoad);
            }
        }
        bool bundleFailed = false;
        if (needToDownload)
        { 
            // A local request, separate from the www field used by the text downloads.
            WWW www = new WWW(fixedURL);
            while (!www.isDone)
            {
                // Sampled every quarter second for the progress value read by Update.
                downloadProgress = www.progress;
                yield return new WaitForSeconds(0.25f);
            }

            if (www.error != null && www.error.Length > 0)
            {
                // Unable to download data.
                Debug.Log(www.error);
                bundleFailed = true;

                downloaded = DownloadState.Unknown;
            }
            else
            {
                Debug.Log("Downloaded : " + fixedURL);
                Debug.Log("Time at download complete: " + stopwatch.ElapsedMilliseconds + " ms.");

                downloaded = DownloadState.Loaded;

                // Saved under persistentDataPath by bundle name, replacing the file of any older
                // version.
                pathToLoad = Application.persistentDataPath + "/" + assetBundleName;

                Debug.Log("Save file to " + pathToLoad);
                File.WriteAllBytes(pathToLoad, www.bytes);
                Debug.Log("Finished saving.");


                // The record is written only after the file is saved, so a stored record points at
                // a file that was fully written.
                PlayerPrefs.SetString(key, CRC + ";" + hashOnServer + ";" + pathToLoad);
                PlayerPrefs.Save();
                downloaded = DownloadState.Downloaded;
            }
        }

            if (bundleFailed)
            {
                downloaded = DownloadState.Unknown;
            }
            else
            {
                if (pathToLoad.Length > 0)
                {
                    Debug.Log("Going to load asset bundle from downloaded file.");
                    AssetBundle bundle = null;
                    // Reuses a bundle that is already open under the same name, since Unity fails
                    // to open a second copy of a loaded bundle.
                    IEnumerable<AssetBundle> bundles = AssetBundle.GetAllLoadedAssetBundles();
                    foreach (AssetBundle b in bundles)
                    {
                        if (b.name.Equals(assetBundleName))
                        {
                            bundle = b;
                            break;
                        }
                    }
                    if (bundle == null)
                    {
                        AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(pathToLoad);

                        while (!bundleLoadRequest.isDone)
                        {
                            yield return new WaitForSeconds(0.1f);
                        }

                        bundle = bundleLoadRequest.assetBundle;
                    }

                    Debug.Log("Time at load from cache: " + stopwatch.ElapsedMilliseconds + " ms.");

                    downloaded = DownloadState.Loaded;

                    bool InstantiateRightAway = true;

                    if (bundle != null)
                    {
                        if(bundle.isStreamedSceneAssetBundle) { 
                            string[] x = bundle.GetAllScenePaths();
                            string[] y = bundle.GetAllScenePaths();
                        }
                        string resourcename = prefabName;
                        Debug.Log("Loading " + resourcename + " from bundle " + bundle.name);
                        // The asset is looked up by the listed prefab name plus ".prefab".
                        AssetBundleRequest asyncAsset = bundle.LoadAssetAsync(resourcename + ".prefab");
                        while (!asyncAsset.isDone)
                        {
                            yield return new WaitForSeconds(0.1f);
                        }

                        Debug.Log("Loaded " + resourcename + " from bundle " + bundle.name);

                        if (InstantiateRightAway == true)
                        {
                            if (asyncAsset.asset == null)
                            {
                                Debug.Log("Missing asset!!!! " + resourcename);
                            }


                            if (asyncAsset.asset != null)
                            {
                                GameObject go = Instantiate(asyncAsset.asset) as GameObject;
                                if (go != null)
                                {
                                    // With both parents given, the first load only fills the
                                    // cache; a live copy appears only on later requests that hit
                                    // the cache. With neither parent the clone is destroyed and
                                    // action is not called.
                                    if (cachingParent != null || liveParent != null)
                                    {

                                        if (cachingParent != null)
                                        {
                                            if (bundleType == BundleType.Avatar)
                                            {
                                                // If the key is already cached, the existing entry
                                                // is kept; this copy is still parented and
                                                // deactivated.
                                                if (!avatarPrefabCache.ContainsKey(uniqueNameKey))
                                                {
                                                    avatarPrefabCache.Add(uniqueNameKey, go);
                                                }
                                            }
                                            else if (bundleType == BundleType.GenericItem)
                                            {
                                                if (!itemPrefabCache.ContainsKey(uniqueNameKey))
                                                {
                                                    itemPrefabCache.Add(uniqueNameKey, go);
                                                }
                                            }
                                            go.transform.SetParent(cachingParent.transform, false);
                                            go.SetActive(false);
                                        }
                                        else if (liveParent != null)
                                        {
                                            go.transform.SetParent(liveParent.transform, false);
                                        }
                                        if (action != null)
                                        {
                                            action();
                                        }


                                    }
                                    else
                                    {
                                        Destroy(go);
                                    }

                                }
                                else
                                {
                                    Debug.Log("Error instantiating asset " + resourcename + ".  Something wrong in the asset bundle?");
                                }
                            }
                            else
                            {
                                Debug.Log("Missing asset: " + resourcename + " in asset bundle: " + bundle.name);
                            }
                        }
                        Debug.Log("Finished loading all assets in the bundle.");
                        if (InstantiateRightAway == true)
                        {
                            // Unloading with false frees the bundle but keeps loaded objects, so
                            // cached copies stay usable and a later load reopens the file.
                            bundle.Unload(false);
                        }
                        Debug.Log("Time at finish loading from cache: " + stopwatch.ElapsedMilliseconds + " ms.");
                        downloaded = DownloadState.DownloadedAndLoaded;
                    }
                    else
                    {
                        downloaded = DownloadState.Unknown;
                    }
                }
                else
                {
                    downloaded = DownloadState.Unknown;
                }
            }

        // Clears the progress so the next load starts with no percentage, then frees the lock for
        // waiting coroutines.
        downloadProgress = -1;

        Debug.Log("Done with loading from asset bundle.");
        oneLock = 0;
    }

    /// <summary>
    /// Always starts with "None"; RIFT_OPTITRACK clients see only skeleton avatars. The rest follow
    /// the dictionary's enumeration order, and with no Instance only "None" comes back.
    /// </summary>
    internal static string[] getAvailableAvatars()
    {
        string[] avatarChoices = { "None" };
        if (Instance != null)
        {
            List<string> avatarList = new List<string>();
            avatarList.Add("None");
            foreach (var ad in Instance.avatarNameToPrefabNameMap.Values)
            {
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.RIFT_OPTITRACK)
                {
                    if (!ad.isSimple)
                    {
                        avatarList.Add(ad.avatarName);
                    }
                }
                else
                {
                    avatarList.Add(ad.avatarName);
                }
            }
            avatarChoices = avatarList.ToArray();
        }

        return avatarChoices;
    }

    /// <summary>
    /// Shared by the two text download coroutines, which take turns through oneLock.
    /// </summary>
    private WWW www;
    /// <summary>
    /// 0 means free, 1 means a download or bundle load holds the network.
    /// </summary>
    int oneLock = 0;
    private bool shouldClear;

}
