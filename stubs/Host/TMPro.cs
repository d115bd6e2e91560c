// Stand-in for TextMeshPro: a text component holding what is drawn, with no drawing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
        public bool richText;
        public Color color = new Color(1f, 1f, 1f);
        public float fontSize = 36f;
    }
}
