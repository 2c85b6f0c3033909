// Stand-in for Unity's UI (UnityEngine.UI) and scene manager: the widgets hold their values.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
        public Font font { get; set; }
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
