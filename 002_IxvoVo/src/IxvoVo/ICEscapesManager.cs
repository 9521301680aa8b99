/*
 * Fetches a text list of scapes from a server, builds one empty child GameObject per scape listed
 * for the current platform, and then switches which child is active, loading that scape's scene
 * additively and moving its ICEscapeRoot under the chosen child. loadLevel is the entry point: the
 * first call only records the requested name and starts the Initialize coroutine, which replays
 * that request when it is done. After a scene is in place, finishLoadAndSetIceScapesSite applies
 * fog, ambient volume and the site location, then a coroutine re-layers the renderers for ten
 * seconds. isLoading blocks overlapping loads and holds back site placement until a load finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IxvoVo
{
  /// <summary>
  /// This class takes care of loading ICEscapes.
  /// Initializing will cause a WWW request to a server to fetch the list of available ICEscapes.
  /// </summary>
  public class ICEscapesManager : MonoBehaviour
  {
    public const int ICESCAPES_VERSION = 3;
    /// <summary>
    /// Uses Settings.AssetsUrl when it is non-null and the built-in host otherwise; the version
    /// constant becomes a path segment, so with version 3 the path ends in
    /// /ICEscapesData/3/available_scapes.txt.
    /// </summary>
    internal string url => (Settings.AssetsUrl ?? "https://assets.scapes.example") + "/ICEscapesData/" + ICESCAPES_VERSION + "/available_scapes.txt";
    public const string available_txt_folder = "/ICEscapesData/";
    /// <summary>
    /// Set in Awake, so the most recently awakened manager is the one other code reaches.
    /// </summary>
    public static ICEscapesManager Instance;

    /// <summary>
    /// Filled from the 'Scapes:' line of the downloaded list and maps a scape name to the scene
    /// that loadIceScape loads; only names found here get a child GameObject.
    /// </summary>
    private Dictionary<string, string> levelToSceneMap = new Dictionary<string, string>();
    internal Dictionary<string, string> scapeHashes = new Dictionary<string, string>();
    internal Dictionary<string, uint> scapeCRCs = new Dictionary<string, uint>();
    public const string EMPTY_ICESCAPE_NAME = "Empty";

    // Lifetime variables
    private bool initialized = false;
    private bool initializing = false;
    /// <summary>
    /// Set from the point where loadLevel commits to a switch until finishLoadAndSetIceScapesSite
    /// runs; while it is set, loadLevel returns false, Update shows a loading message and
    /// setIceScapesSiteLocation skips its work.
    /// </summary>
    private bool isLoading;
    private string CurrentIceScape = null;
    /// <summary>
    /// The active child of this manager, or null; its name, not the level argument, selects the
    /// scene and decides how the Empty scape is handled.
    /// </summary>
    internal GameObject currentIceScape = null;
    /// <summary>
    /// Name requested before initialization finished; only the latest request is kept, and it is
    /// replayed as both level and name.
    /// </summary>
    private string pendingIceScape = null;
    /// <summary>
    /// Kept so that finishLoadAndSetIceScapesSite can apply the site after a load, because
    /// placement is skipped while isLoading is true.
    /// </summary>
    internal string currentSiteLocation;
    private WWW www;
    private GameObject iceScapesOrigin;
    private GameObject iceSiteLocation;
    /// <summary>
    /// Cache of 'Site N Assets' objects keyed by their name; it is cleared when a scape scene loads
    /// and refilled by setIceScapesSiteLocation.
    /// </summary>
    private Dictionary<string, GameObject> siteAssets = new Dictionary<string, GameObject>();

    /// <summary>
    /// Acts only for Android VR clients that connect directly: the stage goes back to the origin
    /// with no rotation, removeFromStage is called, and the main camera is placed 1.5 units up and
    /// 3 units back.
    /// </summary>
    internal void resetCameraAtSite()
    {
      //fix camera position in case they are overridden by ScapeSettings
      if (Settings.connectDirectlyToICE && ClientChooser.GetClientType().Equals(ClientChooser.ClientType.ANDROID_VR))
      {
        GameObject stage = EntityManager.Instance.getStageGameObject();
        stage.transform.localPosition = Vector3.zero;
        stage.transform.localRotation = Quaternion.identity;
        EntityManager.Instance.removeFromStage();

        GameObject camera = ClientChooser.getMainCamera();
        camera.transform.transform.localPosition = new Vector3(0, 1.5f, -3);
        camera.transform.transform.localRotation = Quaternion.identity;
      }
    }

    /// <summary>
    /// Registers the singleton and clears the init state; Start does nothing, so initialization
    /// waits until the first loadLevel call.
    /// </summary>
    void Awake()
    {
      Instance = this;
      initialized = false;
      pendingIceScape = null;
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// The download is attempted on Android VR whatever the reachability, and on other clients only
    /// when the network is reachable. With no network or a request error, initialization still
    /// completes but adds no scape children.
    /// </summary>
    private IEnumerator Initialize()
    {
      Debug.Log("ICEscapesManager Initializing");
      initializing = true;

      if (ClientChooser.GetClientType().Equals(ClientChooser.ClientType.ANDROID_VR) || Application.internetReachability != NetworkReachability.NotReachable)
      {
        string textURL = url;
        www = new WWW(textURL);
        // Polls once per frame until the request finishes, yielding so the frame loop keeps
        // running.
        while (!www.isDone)
        {
          yield return null;
        }
        // Selects which platform line of the list is used; three client types map to
        // StandaloneWindows, and any other type keeps the empty string, which matches only a line
        // that starts with '='.
        string platform = "";
        if (ClientChooser.GetClientType().Equals(ClientChooser.ClientType.OCULUS_RIFT) || ClientChooser.GetClientType().Equals(ClientChooser.ClientType.RIFT_OPTITRACK))
        {
          platform = "StandaloneWindows";
        }
        else if (ClientChooser.GetClientType().Equals(ClientChooser.ClientType.STEAMVR))
        {
          platform = "StandaloneWindows";
        }
        else if (ClientChooser.GetClientType().Equals(ClientChooser.ClientType.ANDROID_VR))
        {
          platform = "StandaloneWindows";
        }

        if (www.error != null)
        {
          Debug.Log(www.error);
        }
        else
        {
          Debug.Log("Downloaded : " + textURL);
          string text = www.text;
          if (text != null)
          {
            // Splits on both newline and carriage return and drops empty entries, so LF, CR or
            // CRLF endings all give the same lines.
            string[] lines = text.Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; lines != null && i < lines.Length; i++)
            {
              string line = lines[i].Trim();

              if (!line.StartsWith("#"))
              {
                // A 'Scapes:' line holds comma-separated name=scene pairs, e.g. 'Scapes:Big
                // City=CityScene' maps Big City to CityScene. Split(':') uses only the text
                // between the first and second colon, and Dictionary.Add throws on a duplicate
                // name.
                if (line.StartsWith("Scapes:"))
                {
                  string[] data = line.Split(':');

                  if (data != null && data.Length > 1)
                  {
                    string[] maps = data[1].Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);

                    for (int j = 0; maps != null && j < maps.Length; j++)
                    {
                      string[] map = maps[j].Split('=');

                      if (map != null && map.Length == 2)
                      {
                        levelToSceneMap.Add(map[0], map[1]);
                      }
                    }
                  }
                }

                // Every non-comment line, including a Scapes line, is also tried as
                // 'platform=scape1,scape2'. The first line whose key equals the platform string is
                // used and the loop stops there, so the Scapes line must come before it.
                string[] platformData = line.Split('=');
                if (platformData != null && platformData.Length == 2 && platformData[0].Equals(platform))
                {
                  string[] scapes = platformData[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                  AssetBundleLoader abl = GetComponent<AssetBundleLoader>();
                  if (scapes != null)
                  {
                    for (int j = 0; j < scapes.Length; j++)
                    {
                      // A child is made only for a scape already in levelToSceneMap: an empty
                      // GameObject named after the scape at the manager's origin, which loadLevel
                      // later activates by name.
                      if (levelToSceneMap.ContainsKey(scapes[j]))
                      {
                        GameObject scape = new GameObject(scapes[j]);
                        scape.transform.SetParent(transform);
                        scape.transform.localPosition = Vector3.zero;
                        scape.transform.localRotation = Quaternion.identity;
                      }
                    }
                  }
                  // Set only once a matching platform line has been found and its children exist.
                  abl.WaitForDepenency = false;
                  break;
                }
              }
            }
          }
        }
        // Released after both a successful and a failed request.
        www.Dispose();
      }

      Debug.Log("ICEscapesManager Initialization Completed");
      initializing = false;
      initialized = true;
      // Replays the request that started initialization, passing the stored name as both level and
      // name.
      if (pendingIceScape != null)
      {
        loadLevel(pendingIceScape, pendingIceScape);
      }
    }

    // Update is called once per frame
    void Update()
    {
      // Refreshes the loading message each frame while a switch is in progress.
      if (isLoading)
      {
        ApplicationUIState.displayInfoIfRunning("Loading ICEscapes...", 1f, false);
      }
    }

    /// <summary>
    /// With no scape or the Empty scape, fog runs from 1000 to 12000 units; otherwise the distances
    /// come from ScapeSettings found under this manager, where only the chosen scape child is
    /// active. Fog distances stay unchanged when ClientChooser.Maltese is set. isLoading must be
    /// cleared before setIceScapesSiteLocation, which does nothing while a load runs.
    /// </summary>
    private void finishLoadAndSetIceScapesSite()
    {
      Debug.Log("finishLoadAndSetIceScapesSite() start");

      if (currentIceScape == null || currentIceScape.name.Equals(EMPTY_ICESCAPE_NAME))
      {
        RenderSettings.fog = true;

        if (!ClientChooser.Maltese)
        {
          RenderSettings.fogStartDistance = 1000;
          RenderSettings.fogEndDistance = 12000;
        }
      }

      if (currentIceScape != null && !currentIceScape.name.Equals(EMPTY_ICESCAPE_NAME))
      {
        ScapeSettings scapeSettings = GetComponentInChildren<ScapeSettings>();

        RenderSettings.fog = true;
        if (!ClientChooser.Maltese)
        {
          RenderSettings.fogStartDistance = scapeSettings.FogStartDistance;
          RenderSettings.fogEndDistance = scapeSettings.FogEndDistance;
        }
      }
      SoundManager.Instance.resetSound();

      updateIceScapesAmbientVolume();
      EntityManager.Instance.updateCloudVisibility(false);

      isLoading = false;
      setIceScapesSiteLocation(currentSiteLocation);

      StartCoroutine(updateLayerOfIceScapesObjects());
      SceneAnalyzer.Instance.countVerticesInIceScapes();

      Debug.Log("finishLoadAndSetIceScapesSite() end");
    }

    /// <summary>
    /// Five passes two seconds apart, ten seconds in all, each moving every active renderer under
    /// this manager to the 'SkyBox Light' layer, which catches renderers that show up after
    /// loading.
    /// </summary>
    private IEnumerator updateLayerOfIceScapesObjects()
    {
      //There are materials that load in after we setup ICEscapesManager, not sure which ones, changing layer won't affect renderqueue.
      //check for extra renderers every 2 seconds for the next 10 seconds.
      for (int i = 0; i < 5; i++)
      {
        yield return new WaitForSeconds(2.0f);

        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderers)
        {
          renderer.gameObject.layer = LayerMask.NameToLayer("SkyBox Light");//weird but true, weather rendering has an issue with SkyBox layer objects so we use a copied version of the Skybox layer.
        }
      }
    }

    /// <summary>
    /// Ambient volume is 0.01 for a loaded scape and 0 for no scape, the Empty scape or the scape
    /// named Big City; nothing changes when no EnviroSkyMgr instance exists.
    /// </summary>
    internal void updateIceScapesAmbientVolume()
    {
      if (EnviroSkyMgr.instance != null)
      {
        EnviroSkyMgr.instance.ambientAudioVolume = 0.01f;

        if (currentIceScape == null || currentIceScape.name.Equals("Big City") || currentIceScape.name.Equals(EMPTY_ICESCAPE_NAME))
        {
          EnviroSkyMgr.instance.ambientAudioVolume = 0.0f;
        }
      }
    }

    /// <summary>
    /// Created at the origin on first use and reused afterwards; setIceScapesOrigin positions it.
    /// </summary>
    public GameObject getIceScapesOriginObject()
    {
      if (iceScapesOrigin == null)
      {
        iceScapesOrigin = new GameObject("ICEscapes Origin");
        iceScapesOrigin.transform.position = Vector3.zero;
        iceScapesOrigin.transform.rotation = Quaternion.identity;
      }
      return iceScapesOrigin;
    }

    /// <summary>
    /// Created at the origin on first use; setIceScapesSiteLocation copies a matching
    /// SiteLocation's pose into it.
    /// </summary>
    public GameObject getIceSiteLocationObject()
    {
      if (iceSiteLocation == null)
      {
        iceSiteLocation = new GameObject("Ice Site Location");
        iceSiteLocation.transform.position = Vector3.zero;
        iceSiteLocation.transform.rotation = Quaternion.identity;
      }
      return iceSiteLocation;
    }

    /// <summary>
    /// Clears currentIceScape. The loaded children of any scape except Empty are destroyed, but the
    /// scape's own GameObject stays, so the scape can be loaded again by name.
    /// </summary>
    internal void DestroyCurrentScape()
    {
      if (currentIceScape != null)
      {
        if (!currentIceScape.name.Equals(EMPTY_ICESCAPE_NAME))
        {
          EntityManager.Instance.DestroyChildren(currentIceScape);
        }
        currentIceScape = null;
      }
    }

    /// <summary>
    /// Returns true when the named scape is already current or a switch has started. Returns false
    /// when the request is queued for initialization, a switch is running, this manager's
    /// AssetBundleLoader is not DownloadedAndLoaded, or the current scape's loader is mid-download.
    /// The level argument is not read here.
    /// </summary>
    internal bool loadLevel(string level, string name)
    {
      if (!initialized)
      {
        // Later calls made before initialization overwrite this, so only the last requested name
        // is loaded.
        pendingIceScape = name;
        if (!initializing)
        {
          StartCoroutine(Initialize());
        }
        return false;
      }
      if (isLoading)
      {
        return false;
      }

      AssetBundleLoader abl = GetComponent<AssetBundleLoader>();
      if (abl.downloaded != AssetBundleLoader.DownloadState.DownloadedAndLoaded)
      {
        return false;
      }

      if(currentIceScape!=null && name.Equals(currentIceScape.name))
      {
        return true;
      }

      isLoading = true;
      // Leaving a real scape: if its loader is neither Unknown nor DownloadedAndLoaded, the switch
      // is abandoned and isLoading is reset. Otherwise the scape's loaded content is destroyed and
      // unused assets are unloaded before the next scene comes in.
      if (currentIceScape != null && !currentIceScape.name.Equals(EMPTY_ICESCAPE_NAME))
      {
        abl = currentIceScape.GetComponentInChildren<AssetBundleLoader>();
        if (abl.downloaded != AssetBundleLoader.DownloadState.Unknown && abl.downloaded != AssetBundleLoader.DownloadState.DownloadedAndLoaded)
        {
          isLoading = false;
          return false;
        }
        EntityManager.Instance.DestroyChildren(currentIceScape);
        Resources.UnloadUnusedAssets();
      }
      currentIceScape = null;

      GameObject defaultIcescape = null;
      // Deactivates every child and reactivates the one named like the request; the Empty child is
      // remembered as the fallback when no child matches.
      int cnt = transform.childCount;
      for (int i = 0; i < cnt; i++)
      {
        Transform c = transform.GetChild(i);
        c.gameObject.SetActive(false);
        if (c.gameObject.name.Equals(name))
        {
          c.gameObject.SetActive(true);
          currentIceScape = c.gameObject;
        }
        if (c.gameObject.name.Equals(EMPTY_ICESCAPE_NAME))
        {
          defaultIcescape = c.gameObject;
        }
      }
      if(currentIceScape==null)
      {
        currentIceScape = defaultIcescape;
      }

      // A scape with no mapping, such as Empty, gets a null scene, so loadIceScape finishes during
      // StartCoroutine itself, before loadLevel returns.
      string scene = null;
      if (levelToSceneMap.ContainsKey(currentIceScape.name))
      {
        scene = levelToSceneMap[currentIceScape.name];
      }
      Debug.Log("loadLevel: " + currentIceScape.name + " " + scene);

      EmptyWorld.Instance.updateBackdropVisibility();
      if (UserInteractionManager.Instance.infiniteGrid != null)
      {
        UserInteractionManager.Instance.infiniteGrid.updateGridVisibility();
      }

      StartCoroutine(loadIceScape(currentIceScape.name, scene));

      return true;
    }

    /// <summary>
    /// Loads the scene additively, moves its ICEscapeRoot under the current scape child keeping its
    /// local transform values, then unloads the scene, so the content lives on under this manager.
    /// </summary>
    private IEnumerator loadIceScape(string name, string scene)
    {
      if (scene != null)
      {
        Debug.Log("Load scape scene in the background " + scene);
        // High priority speeds up the background load at the cost of frame time.
        Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;
        AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
        // Checked every 0.2 seconds; a null operation ends the wait at once.
        while (async != null && !async.isDone)
        {
          yield return new WaitForSeconds(0.2f);
        }
        Debug.Log("Done loading scape scene in the background " + scene);

        // Drops site objects cached for the previous scape so the cache is refilled from the new
        // scene.
        siteAssets.Clear();

        // GameObject.Find returns only an active object with this name, so the new scene's root
        // must be active and be the first object found under that name.
        GameObject go = GameObject.Find("ICEscapeRoot");
        if (go != null)
        {
          go.transform.SetParent(currentIceScape.transform, false);
        }
        else
        {
          Debug.LogError("ICEscape is missing 'ICEscapeRoot' object.");
        }
        UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);

        finishLoadAndSetIceScapesSite();
      }
      else
      {
        finishLoadAndSetIceScapesSite();
      }

      StopCoroutine(loadIceScape(name, scene));
    }

    /// <summary>
    /// Negates the values and swaps the last two axes, e.g. (10, 20, 5, 90) puts the origin at
    /// (-10, -5, -20) with a -90 degree yaw, moving it opposite to the given offset.
    /// </summary>
    internal void setIceScapesOrigin(float x, float y, float z, float rotation)
    {
      GameObject scapesOrigin = getIceScapesOriginObject();
      scapesOrigin.transform.localPosition = new Vector3(-x, -z, -y);
      scapesOrigin.transform.localRotation = Quaternion.Euler(0, -rotation, 0);
    }

    /// <summary>
    /// Always records the name, but places the site only when no load is running, a scape is
    /// current and the name is longer than six characters; otherwise finishLoadAndSetIceScapesSite
    /// applies the recorded name later.
    /// </summary>
    internal void setIceScapesSiteLocation(string name)
    {
      Debug.Log("Set new Site location '" + name + "'.");
      currentSiteLocation = name;

      if (!isLoading && currentIceScape!=null && name!=null && name.Length > 6)
      {
        // The first six characters act as a prefix against 'Site N Assets' names, e.g. 'Site 2
        // Dock' gives 'Site 2', so Site 2 Assets stays active and the others are hidden.
        string location = name.Substring(0, 6);

        // Find sees only active objects, so the cache keeps sites hidden by an earlier call
        // reachable for later switches.
        for (int i = 0; i < 3; ++i)
        {
          string siteAssetsTag = "Site " + (i + 1) + " Assets";

          GameObject siteAsset = GameObject.Find(siteAssetsTag);
          if (siteAsset != null)
          {
            if (siteAssets.ContainsKey(siteAssetsTag))
            {
              siteAssets.Remove(siteAssetsTag);
            }
            siteAssets.Add(siteAssetsTag, siteAsset);
          }
        }

        foreach (string siteAssetsTag in siteAssets.Keys)
        {
          if (siteAssets.ContainsKey(siteAssetsTag))
          {
            GameObject siteAsset = siteAssets[siteAssetsTag];
            if (siteAsset != null)
            {
              if (siteAsset.name.StartsWith(location))
              {
                siteAsset.SetActive(true);
              }
              else
              {
                siteAsset.SetActive(false);
              }
            }
          }
        }

        // Copies the world pose of the first active SiteLocation under the scape whose
        // SiteLocationName equals the full name; with no match, the site object keeps its previous
        // pose.
        GameObject siteLocation = getIceSiteLocationObject();
        SiteLocation[] list = currentIceScape.GetComponentsInChildren<SiteLocation>(false);
        for (int i = 0; i < list.Length; ++i)
        {
          if (list[i].SiteLocationName.Equals(name))
          {
            siteLocation.transform.localPosition = list[i].transform.position;
            siteLocation.transform.localRotation = list[i].transform.rotation;
            return;//found
          }
        }
      }
    }

    /// <summary>
    /// Toggles only the scape child's active state; the loaded content and currentIceScape stay as
    /// they are, unlike DestroyCurrentScape.
    /// </summary>
    internal void hideCurrentIceScape()
    {
      if (currentIceScape != null)
      {
        currentIceScape.SetActive(false);
      }
    }

    internal void showCurrentIceScape()
    {
      if (currentIceScape != null)
      {
        currentIceScape.SetActive(true);
      }
    }
  }
}
