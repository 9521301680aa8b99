// Stand-in for the engine's UnityEngine.SceneManagement module: one running scene; no scene files exist, so loading one
// by name or index only raises sceneLoaded.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public GameObject[] GetRootGameObjects() => GameObject.all.Where(g => !g.destroyed && g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene { name = "", buildIndex = 0 };
        /// <summary>
        /// Single mode destroys no objects here, unlike the engine, which unloads the current
        /// scene's objects.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Loaded(new Scene { buildIndex = sceneBuildIndex, name = "" }, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { LoadScene(sceneBuildIndex); return new AsyncOperation { isDone = true }; }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Loaded(new Scene { buildIndex = -1, name = sceneName }, mode);
            return new AsyncOperation { isDone = true };
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => new AsyncOperation { isDone = true };
        static void Loaded(Scene s, LoadSceneMode mode) => sceneLoaded?.Invoke(s, mode);
    }
}
