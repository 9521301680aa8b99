/*
 * Fetches experience records from a hub web service as coroutines and hands them to an
 * IxvoVoHubCaller through result, singleResult or error. Both requests wait until the config file
 * has been parsed, because the base URL comes from Settings.HubUrl. Each then sends a GET under
 * "/rest/hub/v2". ConnectionDetail and Experience are the serializable shapes JsonUtility fills,
 * so their field names must match the JSON keys. The list response is a bare JSON array and is
 * wrapped in an object before parsing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using System;
using SimpleJSON;

namespace IxvoVo
{
    [Serializable]
    public class ConnectionDetail
    {
        public string geometryServiceName;
        public string geometryHost;
        public int geometryPort;
        public string geometryContextPath;

        public string remoteUIServiceName;
        public string remoteUIHost;
        public int remoteUIPort;
        public string remoteUIContextPath;

        public string clientServiceName;
        public string clientHost;
        public int clientPort;
        public string clientContextPath;

        public string iceFlurryHost;
        public int iceFlurryPort;

        public string transportType;
    }

    [Serializable]
    public class Experience
    {
        public int id;
        public string layoutId;
        public string description;
        public List<ConnectionDetail> connectionDetails;
        public string location;
        public bool privateExperience;
        public int experienceCode;
    }

    public class IxvoVoHub
    {
        private static readonly string API_VERSION = "/v2";
        /// <summary>
        /// Gives "/rest/hub/v2/getpublic"; the lookup path below ends in a slash so getExperience
        /// can append the code directly.
        /// </summary>
        private static string IXVOVO_HUB_GETPUBLIC = "/rest/hub" + API_VERSION + "/getpublic";
        private static string IXVOVO_HUB_GETONE = "/rest/hub" + API_VERSION + "/findexperience/";

        /// <summary>
        /// JsonUtility cannot deserialize a top-level array, so the list body is wrapped as a
        /// one-field object whose key matches this field's name.
        /// </summary>
        [Serializable]
        private class Wrapper<T>
        {
            public T[] array;
        }

        public static IEnumerator getPublicExperiences(IxvoVoHubCaller caller)
        {
            while (!AssetBundleLoaderManager.Instance.configFileParsed)
            {
                yield return new WaitForSeconds(.05f);
            }

            var url = Settings.HubUrl + IXVOVO_HUB_GETPUBLIC;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                Debug.Log("Contacting IxvoVoHub to get all public experiences " + url);
                webRequest.chunkedTransfer = false;
                yield return webRequest.SendWebRequest();
                // An error is reported only when the code is not 200 and Unity also flags a
                // network or HTTP error; any other non-200 response falls through to parsing.
                if (webRequest.responseCode != 200)
                {
                    if (webRequest.isNetworkError || webRequest.isHttpError)
                    {
                        caller.error("Error contacting IxvoVoHub : " + webRequest.error + " " + webRequest.responseCode);
                        yield break;
                    }
                }
                try
                {
                    string ss = System.Text.Encoding.UTF8.GetString(webRequest.downloadHandler.data);
                    Debug.Log("IxvoVoHub returned: " + ss);
                    // For example, a body of [{"id":1},{"id":2}] becomes
                    // {"array":[{"id":1},{"id":2}]}.
                    string json = "{\"array\":" + ss + "}";
                    List<Experience> results;
                    if (ClientChooser.GetClientType() == ClientChooser.ClientType.HOLOLENS ||
                        ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
                    {
                        //Deal with HL's inability to parse arrays.
                        var j = JSON.Parse(json);
                        // The wrapper's first and only child is the "array" value.
                        var x = j.Children.GetEnumerator();
                        x.MoveNext();
                        var y = x.Current.AsArray;
                        var z = y.GetEnumerator();
                        z.MoveNext();
                        results = new List<Experience>();
                        // The element enumerator is advanced once before the loop and once after
                        // each read, so Current holds element i on pass i; each element is
                        // re-serialized and parsed by JsonUtility as a single object.
                        for (int i = 0; i < y.Count; i++)
                        {
                            JSONNode node = (JSONNode)z.Current;
                            z.MoveNext();
                            JSONObject o = node.AsObject;
                            var r = o.GetEnumerator();
                            r.MoveNext();
                            Experience exp = JsonUtility.FromJson<Experience>(o.ToString());
                            results.Add(exp);
                        }
                    }
                    else
                    {
                        // Element order from the response is kept in the list.
                        results = new List<Experience>(JsonUtility.FromJson<Wrapper<Experience>>(json).array);
                    }
                    caller.result(results);
                }
                catch (Exception e)
                {
                    // Exceptions thrown from inside caller.result are caught here too and are
                    // reported as parse errors.
                    caller.error("Error parsing IxvoVo JSON: " + e.Message);
                }
            }
        }

        public static IEnumerator getExperience(string experienceCode, IxvoVoHubCaller caller)
        {
            while (!AssetBundleLoaderManager.Instance.configFileParsed)
            {
                yield return new WaitForSeconds(.05f);
            }
            var url = Settings.HubUrl + IXVOVO_HUB_GETONE + experienceCode;
            Debug.Log("Contacting IxvoVoHub with url " + url);
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                // Only this lookup sets a timeout; the list request uses Unity's default.
                webRequest.timeout = 3; // sec
                webRequest.chunkedTransfer = false;
                yield return webRequest.SendWebRequest();
                if (webRequest.responseCode != 200)
                {
                    if (webRequest.isNetworkError || webRequest.isHttpError)
                    {
                        caller.error("Error contacting IxvoVoHub : " + webRequest.error + " " + webRequest.responseCode);
                        yield break;
                    }
                }
                try
                {
                    string ss = System.Text.Encoding.UTF8.GetString(webRequest.downloadHandler.data);
                    Debug.Log("IxvoVoHub returned: " + ss);
                    // The body is a single object, so no wrapper is needed.
                    Experience experience = JsonUtility.FromJson<Experience>(ss);
                    caller.singleResult(experience);
                }
                catch (Exception e)
                {
                    caller.error("Error parsing IxvoVo JSON: " + e.Message);
                }
            }
        }
    }

}
