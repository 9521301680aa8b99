// Stand-in for the TextMeshPro package (TMPro): a UI text that keeps its string; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
    }
}
