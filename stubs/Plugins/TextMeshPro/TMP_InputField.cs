// Stand-in for TMPro's TMP_InputField and TMP_Dropdown (TextMesh Pro): the edited text and the chosen option are kept and
// shown on their text components. There is no keyboard editing or drop-down list outside Unity.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [SerializeField]
        TMP_Text m_TextComponent;
        [SerializeField]
        protected string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? "";
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = m_Text;
                }
            }
        }

        // Clicking or submitting would start keyboard editing in Unity; there is none to start here.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [SerializeField]
        TMP_Text m_CaptionText;
        [SerializeField]
        List<string> m_Options = new List<string>();
        [SerializeField]
        int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                if (m_Options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
            }
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : "";
            }
        }
    }
}
