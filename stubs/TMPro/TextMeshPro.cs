// Stand-in for TextMesh Pro (TMPro): the text components hold their text; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        /// <summary>
        /// A plain field here; in TMPro, text is a property.
        /// </summary>
        public string text;
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}
