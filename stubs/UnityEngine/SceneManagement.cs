// Stand-in for the Unity engine: SceneManager; there are no scene files, so a load only climbs its progress.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        // EngineLoop.RunFrame ticks it; the objects in the world are kept.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Debug.Log("Loading scene " + sceneName);
            AsyncOperation operation = new AsyncOperation();
            EngineLoop.operations.Add(operation);
            return operation;
        }
    }
}
