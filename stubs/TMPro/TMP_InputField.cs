// Stand-in for TextMesh Pro's TMPro: TMP_InputField.
using UnityEngine.UI;

namespace TMPro
{
    // The stand-in has no keyboard focus, so there is never an active field to drop.
    public partial class TMP_InputField : Selectable
    {
        public void DeactivateInputField(bool clearSelection = false) { }
    }
}
