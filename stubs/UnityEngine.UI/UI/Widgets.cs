// Stand-in for UnityEngine.UI Slider, Scrollbar, Dropdown and InputField: values clamp and fire their events as in Unity; nothing draws.
// A selected slider steps with the arrow keys, as the input module's move events make it do.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Headless;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_MinValue;
        [SerializeField]
        private float m_MaxValue = 1f;
        [SerializeField]
        protected float m_Value;
        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue != value)
                {
                    m_MinValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue != value)
                {
                    m_MaxValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        // A tenth of the range a press, right or up raising it.
        private void Update()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.currentSelectedGameObject != gameObject || !IsInteractable())
            {
                return;
            }
            float step = (m_MaxValue - m_MinValue) * 0.1f;
            // All four arrows step here, whatever the slider's direction. In Unity only the arrows
            // along the slider's axis step it, and only when no selectable lies that way; the
            // other arrows move the selection.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                Set(m_Value + step, true);
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                Set(m_Value - step, true);
            }
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            // There is no wholeNumbers option here, whereas Unity's Slider also rounds the clamped
            // value when wholeNumbers is set, and then steps by 1.
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_Value;
        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            // There is no numberOfSteps here, whereas Unity's Scrollbar snaps its value to the
            // steps when numberOfSteps is above 1.
            float newValue = Mathf.Clamp01(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }

    // A click opens the list of options, an item per option (an "Item" with a Button and its Text); a click on an item picks it and
    // closes the list, as Unity's dropdown does.
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;
            [SerializeField]
            private Sprite m_Image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public OptionData(Sprite image)
            {
                m_Image = image;
            }

            public OptionData(string text, Sprite image)
            {
                m_Text = text;
                m_Image = image;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public Sprite image
            {
                get { return m_Image; }
                set { m_Image = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private int m_Value;
        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized]
        private GameObject mList;

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        // As Unity: ignored when unchanged or when there are no options; otherwise clamped to the options, then announced.
        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options)
            {
                m_Options.Add(new OptionData(s));
            }
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite s in options)
            {
                m_Options.Add(new OptionData(s));
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (mList != null)
            {
                Hide();
            }
            else if (IsActive() && IsInteractable())
            {
                Show();
            }
        }

        private void Show()
        {
            mList = new GameObject("List", typeof(RectTransform));
            mList.transform.SetParent(transform, false);
            for (int i = 0; i < m_Options.Count; i++)
            {
                int index = i;
                // Each item is built fresh with a Button and a Text. Unity's dropdown clones its
                // template instead, makes each item a Toggle, and lays a blocker over the screen
                // that closes the list on a click outside it.
                GameObject item = new GameObject("Item", typeof(RectTransform), typeof(Button), typeof(Text));
                item.transform.SetParent(mList.transform, false);
                item.GetComponent<Text>().text = m_Options[i].text;
                item.GetComponent<Button>().onClick.AddListener(() =>
                {
                    value = index;
                    Hide();
                });
            }
        }

        private void Hide()
        {
            Destroy(mList);
            mList = null;
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected string m_Text = "";
        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [NonSerialized]
        private bool mFocused;
        [NonSerialized]
        private bool mSelectedWhole;

        public string text
        {
            get { return m_Text; }
            // Storing text raises no event here, and this field has no onValueChanged. Unity's
            // InputField setter fires onValueChanged.
            set { m_Text = value ?? ""; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        // Ending an edit (focus lost) announces the text through onEndEdit, as Unity does.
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
            mFocused = IsActive() && IsInteractable();
            mSelectedWhole = true;
        }

        // Typing edits the focused field; Enter ends the edit.
        private void LateUpdate()
        {
            if (mFocused && Devices.ApplyTyping(ref m_Text, ref mSelectedWhole))
            {
                DeactivateInputField();
            }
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
