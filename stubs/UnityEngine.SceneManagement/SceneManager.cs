// Stand-in for UnityEngine.SceneManagement: LoadScene is deferred to the end of the frame and builds what the host registered (EngineHost.RegisterScene).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string mName;
        public string name => mName;
        public bool IsValid() => mName != null;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { mName = EngineHost.sSceneName };
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
    }
}
