/* Stand-in for the TextMeshPro package (TMPro): text components that keep their text. */
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
