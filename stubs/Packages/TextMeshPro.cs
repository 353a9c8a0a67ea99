// Stand-in for the TextMeshPro package: text components that hold their text and style.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public Color color = new Color(1f, 1f, 1f);
        public TextAlignmentOptions alignment;

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }
}
