// Stand-in for the Unity engine: the UI, events and scene-management namespaces the scripts import.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
