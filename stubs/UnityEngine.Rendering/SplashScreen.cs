// Stand-in for UnityEngine.Rendering.SplashScreen: there is no splash screen here, so it is always finished.
namespace UnityEngine.Rendering
{
    public class SplashScreen
    {
        public static bool isFinished => true;
    }
}
