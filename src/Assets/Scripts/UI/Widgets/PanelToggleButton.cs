using UnityEngine;

namespace Assets.Scripts.UI.Widgets
{
    
    /// <summary>
    /// A generic button class that toggles a panel being visible,
    /// useful for building tabs
    /// </summary>
    public class PanelToggleButton : ToggleButton
    {
        public GameObject PanelPrefab = null;
        public Transform Parent = null;
        public int PreferredChildIndex = 0;
        public TMPro.TextMeshProUGUI ButtonText = null;

        public Transform InstantiatedPanelTransform
        {
            get { return mInstantiatedPanel.transform; }
        }
        private GameObject mInstantiatedPanel = null;

        public Color TextColorDisabled = Color.clear;
        private Color mInitialTextColor;

        /////
        /// MonoBehaviour
        /////
        protected override void Awake()
        {
            base.Awake();
            mInitialTextColor = ButtonText != null ? ButtonText.color : TextColorDisabled;
            if (mInstantiatedPanel == null)
            {
                // This guaranteed the prefab it's attached to has the same parent transform as the
                // prefab it's supposed to spawn. In this, case we don't bother instantiating,
                // we can just directly assign the child of our parent to our passed in panel
                if ((PanelPrefab.transform.parent == Parent) || PanelPrefab.gameObject.activeInHierarchy)
                {
                    mInstantiatedPanel = PanelPrefab;
                }
                else
                {
                    mInstantiatedPanel = Instantiate(PanelPrefab, Parent);
                    mInstantiatedPanel.transform.SetAsFirstSibling();
                }
            }
        }

        protected override void Start()
        {
            if (PreferredChildIndex >= 0)
            {
                mInstantiatedPanel.transform.SetSiblingIndex(PreferredChildIndex);
            }
            base.Start();
        }

        public override void SetIsActive(bool shouldBeActive)
        {
            base.SetIsActive(shouldBeActive);
            mInstantiatedPanel.SetActive(shouldBeActive);
            if (ButtonText != null)
            {
                ButtonText.color = shouldBeActive ? mInitialTextColor : TextColorDisabled;
            }
        }

        public void TogglePanel()
        {
            bool desiredVisualState = !mInstantiatedPanel.gameObject.activeInHierarchy;
            SetIsActive(desiredVisualState);
        }
    }
}
