// Stand-in for TextMeshPro's input validator base (TMPro): a data asset that accepts or rejects each typed character.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
