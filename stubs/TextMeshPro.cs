// Stand-in for TextMeshPro's input field (TMPro), which can't be had here. Selecting the field or
// ActivateInputField asks for typing to start; its next frame update starts it (isFocused), as
// TextMeshPro does, and DeactivateInputField ends it.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        bool m_ShouldActivateNextUpdate;

        public bool isFocused { get; private set; }

        public override void OnSelect()
        {
            base.OnSelect();
            ActivateInputField();
        }

        public void ActivateInputField() => m_ShouldActivateNextUpdate = true;

        public void DeactivateInputField() => isFocused = false;

        void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                isFocused = true;
            }
        }
    }
}
