/*
 * Downloads a named asset bundle over HTTP, saves it as a file under the persistent data path,
 * loads it, and can instantiate listed assets under a parent transform. The Start coroutine first
 * gets the server CRC and hash, either from ICEscapesManager's dictionaries or by parsing the
 * bundle's .manifest file. It then compares them with a PlayerPrefs record of the last saved copy
 * to decide whether to download again. The downloaded field moves through DownloadState values as
 * the coroutine runs, and Update reads it each frame to show a loading message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using IxvoVo;

using System.Diagnostics;
using System.IO;


public class AssetBundleLoader : MonoBehaviour {

    /// <summary>
    /// Appended to the URL, and also used as the key for the PlayerPrefs record, the
    /// ICEscapesManager dictionaries and the saved file name.
    /// </summary>
    public string AssetBundleName;

    /// <summary>
    /// While true, Start polls every 0.2 seconds before doing anything else, so another component
    /// must clear it.
    /// </summary>
    public bool WaitForDepenency;

    /// <summary>
    /// Written only by Start and read by Update to decide whether the loading message is shown.
    /// </summary>
    internal DownloadState downloaded;
    /// <summary>
    /// Set once the file load finishes, and null if that load failed.
    /// </summary>
    internal AssetBundle bundle;
    public float progress;
    public Text m_MyText;

    public Transform ParentRoot;
    public bool InstantiateRightAway;

    /// <summary>
    /// Used as an "X_" prefix on asset names and as part of the cache folder name in BindCache.
    /// </summary>
    public string BundleNamePrefix;
    /// <summary>
    /// Asset names loaded one after another, each given the prefix when BundleNamePrefix is
    /// non-empty.
    /// </summary>
    public string[] AssetInBundle;

    /// <summary>
    /// Reused first for the manifest request and then for the bundle request.
    /// </summary>
    private WWW www;


    /// <summary>
    /// Start sets InProgress, then Loaded and Downloaded around the file save, Loaded after the
    /// file load and DownloadedAndLoaded at the end; any failure sets Unknown.
    /// </summary>
    public enum DownloadState {
        Unknown = 0,
        InProgress = 1,
        Downloaded = 2,
        Loaded = 3,
        DownloadedAndLoaded = 4
    }

    private Stopwatch stopwatch = new Stopwatch();

    // Update is called once per frame
    private float downloadProgress=-1f;
    private bool showProgressBar = true;
    /// <summary>
    /// Shows the message only in the InProgress, Downloaded and Loaded states, so Unknown and
    /// DownloadedAndLoaded show nothing.
    /// </summary>
    void Update() {
        if (showProgressBar) {
            if (downloaded == DownloadState.InProgress || downloaded == DownloadState.Downloaded || downloaded == DownloadState.Loaded) {
                bool hasProgress = false;
                int pct = 0;
                if (downloadProgress >= 0f) {
                    hasProgress = true;
                    // Truncates toward zero, so a progress of 0.427 gives 42.
                    pct = (int)(downloadProgress * 100);
                }

                hasProgress = false; // disabled for now
                ApplicationUIState.displayInfoIfRunning("Loading... " + (hasProgress ? ("(" + pct + " %)") : ""), 1f);
            }
        }
    }

    /// <summary>
    /// Returns a fixed folder name whatever the runtime platform is; it becomes one segment of the
    /// bundle URL.
    /// </summary>
    public static string getPlatformDirectory() {

        return "StandaloneWindows";
    }

    bool shouldClear = false;

    /// <summary>
    /// Creates a folder named BundleNamePrefix plus "Cache1" under persistentDataPath and makes it
    /// Unity's cache for writing. When shouldClear is set, a failed clear is only logged.
    /// </summary>
    private void BindCache() {
        string cachePath = Path.Combine(Application.persistentDataPath, BundleNamePrefix + "Cache1");
        Directory.CreateDirectory(cachePath);
        Cache cache = Caching.GetCacheByPath(cachePath);
        Caching.currentCacheForWriting = cache;
        if (shouldClear && !Caching.ClearCache()) {
            UnityEngine.Debug.Log("Unable to clear cache");
        }
    }



    /// <summary>
    /// Exits at once, leaving the state Unknown, when the GPU checker is enabled or when there is
    /// no network and the client is not ANDROID_VR.
    /// </summary>
    IEnumerator Start() {
        if (ApplicationStateManager.Instance.enableGPUChecker) {
            yield break;
        }

        if( ClientChooser.GetClientType () != ClientChooser.ClientType.ANDROID_VR
            && Application.internetReachability == NetworkReachability.NotReachable) {
            yield break;
        }
        while (WaitForDepenency == true) {
            yield return new WaitForSeconds(0.2f);
        }

        if (AssetBundleName.Equals("available_scapes")) {
            showProgressBar = false;
        }

        // Prepare the URL for the file.
        string platformDir = getPlatformDirectory();
        string theVersion = "3";
        // The URL has the form base/StandaloneWindows/Scapes/3/name, with a fixed base used when
        // Settings.AssetsUrl is null.
        string fixedURL = (Settings.AssetsUrl ?? "https://assets.example") + "/" + platformDir + "/Scapes/" + theVersion + "/" + AssetBundleName;
        UnityEngine.Debug.Log("Going to load asset bundle manifest for : " + fixedURL);


        downloadProgress = -1f;
        downloaded = DownloadState.InProgress;
        string hashOnServer = "";
        uint CRC = 0;
        // Reuses the hash and CRC stored by an earlier manifest fetch, which writes both
        // dictionaries together further down.
        if (ICEscapesManager.Instance != null && ICEscapesManager.Instance.scapeHashes.ContainsKey(AssetBundleName)) {
            hashOnServer = ICEscapesManager.Instance.scapeHashes[AssetBundleName];
            CRC = ICEscapesManager.Instance.scapeCRCs[AssetBundleName];
        } else {
            string manifestFile = fixedURL + ".manifest";
            www = new WWW(manifestFile);
            while (!www.isDone) {
                yield return new WaitForSeconds(0.01f);

            }

            if (www.error != null) {
                UnityEngine.Debug.Log(www.error);
            } else {
                UnityEngine.Debug.Log("Downloaded : " + manifestFile);
                string info = www.text;
                if (info != null) {
                    // Splitting on both \n and \r with empty entries removed handles either line
                    // ending.
                    string[] lines = info.Split(new string[] { "\n", "\r" }, System.StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < lines.Length; i++) {
                        if (lines[i].Contains("CRC:")) {
                            string[] crcData = lines[i].Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                            // A line "CRC: 123" splits into ["CRC:", "123"], which gives 123.
                            // Every line containing "CRC:" overwrites the value until the loop
                            // stops.
                            CRC = System.UInt32.Parse(crcData[1]);
                            UnityEngine.Debug.Log("CRC=" + CRC);
                        }
                        if (lines[i].Contains("Hash:")) {
                            string[] hashData = lines[i].Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                            // Only a two-token hash line is taken, and the loop breaks right after
                            // it, so lines that follow are never read.
                            if (hashData.Length == 2) {
                                hashOnServer = hashData[1];
                                if (ICEscapesManager.Instance != null) {
                                    // The CRC stored here is whatever was parsed from lines before
                                    // the hash line.
                                    ICEscapesManager.Instance.scapeHashes[AssetBundleName] = hashOnServer;
                                    ICEscapesManager.Instance.scapeCRCs[AssetBundleName] = CRC;
                                }
                                UnityEngine.Debug.Log("Hash=" + hashOnServer);
                                break;
                            }
                        }
                    }
                }
            }

            www.Dispose();
        }

            UnityEngine.Debug.Log("Loading asset bundle from web or cache : " + fixedURL);
            Hash128 hash = Hash128.Parse(hashOnServer);
            UnityEngine.Debug.Log("CRC = " + CRC + " Hash = " + hash);

            stopwatch.Restart();

            // Start a download of the latest scape definition bundle from the server:
            string pathToLoad = "";
            // The record has the form "CRC;hash;path". Only a record with exactly three fields is
            // trusted; anything else forces a download.
            string tagKey = "ASSET_BUNDLE_" + AssetBundleName;
            string tagData = PlayerPrefs.GetString(tagKey, "");

            string[] aryData = null;
            if (tagData != null && tagData.Length > 0) {
                aryData = tagData.Split(";".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            }

            bool needToUpdate = true;
            if (aryData != null && aryData.Length == 3) {
                pathToLoad = aryData[2];
                if (System.UInt32.Parse(aryData[0]) == CRC && aryData[1].Equals(hashOnServer)) {
                    needToUpdate = false;
                    UnityEngine.Debug.Log("Do NOT Need to download, asset bundle is same on server.");
                } else {
                    UnityEngine.Debug.Log("Need to download, asset bundle has changed on server.");
                }
            } else {
                UnityEngine.Debug.Log("Need to download, missing player prefs of previously downloaded asset bundle.");
            }
            // Even a matching record forces a download if its path is empty or the file no longer
            // exists.
            if (pathToLoad.Length == 0) {
                needToUpdate = true;
            } else {
                // check to see if file still exists
                FileInfo f = new FileInfo(pathToLoad);
                if (!f.Exists) {
                    needToUpdate = true;
                    UnityEngine.Debug.Log("Need to download, asset bundle file is missing " + pathToLoad);
                }
            }
            bool bundleFailed = false;
            if (needToUpdate) {
                // Polls every 0.25 seconds and copies the progress for Update to show.
                www = new WWW(fixedURL);
                while (!www.isDone) {
                    downloadProgress = www.progress;
                    yield return new WaitForSeconds(0.25f);
                }

                // Sets bundleFailed, so the file load below is skipped and the state stays
                // Unknown.
                if (www.error != null) {
                    UnityEngine.Debug.Log(www.error);
                    bundleFailed = true;
                    downloaded = DownloadState.Unknown;
                } else {
                    UnityEngine.Debug.Log("Downloaded : " + fixedURL);
                    UnityEngine.Debug.Log("Time at download complete: " + stopwatch.ElapsedMilliseconds + " ms.");
                    downloaded = DownloadState.Loaded;

                    // The file is named after the bundle and overwrites any earlier copy. The
                    // PlayerPrefs record is written only after the bytes are saved, so a later run
                    // can skip the download when the CRC and hash still match.
                    pathToLoad = Application.persistentDataPath + "/" + AssetBundleName;
                    UnityEngine.Debug.Log("Save file to " + pathToLoad);
                    File.WriteAllBytes(pathToLoad, www.bytes);
                    UnityEngine.Debug.Log("Finished saving.");

                    PlayerPrefs.SetString(tagKey, CRC + ";" + hashOnServer + ";" + pathToLoad);
                    PlayerPrefs.Save();

                    downloaded = DownloadState.Downloaded;
                }
            }

            // Reached with either the fresh file or the previously saved one; both paths load from
            // disk.
            if (!bundleFailed && pathToLoad.Length > 0) {
                UnityEngine.Debug.Log("Going to load asset bundle from downloaded file.");

                AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(pathToLoad);
                while (!bundleLoadRequest.isDone) {
                    yield return new WaitForSeconds(0.1f);
                }
                bundle = bundleLoadRequest.assetBundle;

                UnityEngine.Debug.Log("Time at load from cache: " + stopwatch.ElapsedMilliseconds + " ms.");
                downloaded = DownloadState.Loaded;


                if (bundle != null) {
                    // preload
                    if (bundle.isStreamedSceneAssetBundle) {
                        bundle.GetAllScenePaths();
                        bundle.GetAllScenePaths();
                    }
                    if (AssetInBundle != null && AssetInBundle.Length > 0) {
                        for (int i = 0; i < AssetInBundle.Length; i++) {
                            string prefix = "";
                            if (BundleNamePrefix != null && BundleNamePrefix.Length > 0) {
                                prefix = BundleNamePrefix + "_";
                            }
                            string resPath = prefix + AssetInBundle[i];
                            UnityEngine.Debug.Log("Loading " + resPath + " from bundle " + bundle.name);
                            // Assets load one at a time, polling every 0.1 seconds, so the whole
                            // list is finished before the final state is set.
                            AssetBundleRequest asyncAsset = bundle.LoadAssetAsync(resPath);
                            while (asyncAsset.isDone == false) {
                                yield return new WaitForSeconds(0.1f);
                            }

                            if (InstantiateRightAway) {
                                if (asyncAsset.asset != null) {
                                    Instantiate(asyncAsset.asset, ParentRoot);
                                } else {
                                    UnityEngine.Debug.Log("Missing asset: " + resPath + " in asset bundle: " + bundle.name);
                                }
                            }
                        }
                    }
                    UnityEngine.Debug.Log("Finished loading all assets in the bundle.");
                    if (InstantiateRightAway) {
                        // Unload(false) frees the bundle data but keeps the objects already
                        // instantiated, so no more assets can be loaded from it afterwards.
                        bundle.Unload(false);
                    }
                    UnityEngine.Debug.Log("Time at finish loading from cache: " + stopwatch.ElapsedMilliseconds + " ms.");
                    downloaded = DownloadState.DownloadedAndLoaded;

                } else {
                    // A file that exists but cannot be loaded as a bundle ends here.
                    downloaded = DownloadState.Unknown;
                }
            } else {
                downloaded = DownloadState.Unknown;
            }

        // Resets the value so Update does not keep showing an old progress figure.
        downloadProgress = -1f;
        UnityEngine.Debug.Log("Done with loading from asset bundle.");
    }
}
