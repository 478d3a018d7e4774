// Stand-in for TextMeshPro's dropdown (TMPro): the selected option index.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public int value { get; set; }
    }
}
