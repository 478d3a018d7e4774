// Stand-in for TextMeshPro's text components (TMPro): the text, its size, and the line count laid out by ForceMeshUpdate.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string shown = "";
        [System.NonSerialized] private TMP_TextInfo info;

        public virtual string text
        {
            get { return shown; }
            set { shown = value ?? ""; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (info == null)
                {
                    info = new TMP_TextInfo();
                }
                return info;
            }
        }

        public void ForceMeshUpdate()
        {
            textInfo.lineCount = shown.Length == 0 ? 0 : shown.Split('\n').Length;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        public int lineCount;
    }
}
