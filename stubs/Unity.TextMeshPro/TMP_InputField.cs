// Stand-in for TMPro.TMP_InputField: the edited text, focus (selecting the whole text), typing, and its end-edit event firing on Enter
// or when focus is lost, as in TextMeshPro.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Headless;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected string m_Text = "";
        [SerializeField]
        protected Graphic m_Placeholder;
        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [NonSerialized]
        private bool mFocused;
        [NonSerialized]
        private bool mSelectedWhole;

        public string text
        {
            get { return m_Text; }
            // Storing text raises no event here, and this stub has no onValueChanged at all.
            // TextMeshPro's setter fires onValueChanged, and there SetTextWithoutNotify is what
            // skips it.
            set { m_Text = value ?? ""; }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public void SetTextWithoutNotify(string input)
        {
            m_Text = input ?? "";
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            mFocused = true;
            mSelectedWhole = true;
        }

        private void LateUpdate()
        {
            if (mFocused && Devices.ApplyTyping(ref m_Text, ref mSelectedWhole))
            {
                DeactivateInputField();
            }
        }

        // Ending an edit (focus lost) announces the text through onEndEdit, as TextMeshPro does.
        private void DeactivateInputField()
        {
            if (!mFocused)
            {
                return;
            }
            mFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
