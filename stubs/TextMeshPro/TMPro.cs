// Stand-in for TextMeshPro: text components that keep their text; nothing is drawn. Our own code.
using UnityEngine.UI;

namespace TMPro {
    public class TMP_Text : Graphic {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text {}
}
