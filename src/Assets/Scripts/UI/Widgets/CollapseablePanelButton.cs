/*
 * Shows or hides a panel on each click of this button and swaps the button image between the open
 * and closed sprites. Awake caches the Image and hooks up the click; Start then applies
 * OpenByDefault.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    public class CollapseablePanelButton : MonoBehaviour
    {
        public Sprite IconOpen;
        public Sprite IconClosed;
        public bool OpenByDefault;
        public GameObject CollapseablePanel;

        private Image mBackgroundImage;
        private bool mIsOpen;

        protected virtual void Awake()
        {
            mBackgroundImage = GetComponent<Image>();

            GetComponent<Button>().onClick.AddListener(Toggle);
        }

        protected virtual void Start()
        {
            SetIsOpen(OpenByDefault);
        }

        public bool IsOpen()
        {
            return mIsOpen;
        }

        public virtual void Toggle()
        {
            SetIsOpen(!mIsOpen);
        }

        public virtual void SetIsOpen(bool isOpen)
        {
            mIsOpen = isOpen;
            CollapseablePanel.SetActive(mIsOpen);
            if (mBackgroundImage != null)
            {
                // The sprite swap is skipped when this object has no Image.
                mBackgroundImage.sprite = isOpen ? IconOpen : IconClosed;
            }
        }
    }
}
