// Stand-in for UnityEngine.Localization.Components.LocalizedAssetEvent: while enabled, passes its localized asset to a UnityEvent
// (at enable and on every locale change).
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    public class LocalizedAssetEvent<TObject, TReference, TEvent> : MonoBehaviour
        where TObject : Object
        where TReference : LocalizedAsset<TObject>, new()
        where TEvent : UnityEvent<TObject>, new()
    {
        [SerializeField]
        private TReference m_LocalizedAssetReference = new TReference();
        [SerializeField]
        private TEvent m_UpdateAsset = new TEvent();
        [NonSerialized]
        private LocalizedAsset<TObject>.ChangeHandler mChangeHandler;

        public TReference AssetReference
        {
            get { return m_LocalizedAssetReference; }
            set
            {
                ClearChangeHandler();
                m_LocalizedAssetReference = value;
                if (isActiveAndEnabled)
                {
                    RegisterChangeHandler();
                }
            }
        }

        public TEvent OnUpdateAsset
        {
            get { return m_UpdateAsset; }
            set { m_UpdateAsset = value; }
        }

        protected virtual void OnEnable()
        {
            RegisterChangeHandler();
        }

        protected virtual void OnDisable()
        {
            ClearChangeHandler();
        }

        private void RegisterChangeHandler()
        {
            if (m_LocalizedAssetReference == null || mChangeHandler != null)
            {
                return;
            }
            mChangeHandler = UpdateAsset;
            m_LocalizedAssetReference.AssetChanged += mChangeHandler;
        }

        private void ClearChangeHandler()
        {
            if (m_LocalizedAssetReference != null && mChangeHandler != null)
            {
                m_LocalizedAssetReference.AssetChanged -= mChangeHandler;
            }
            mChangeHandler = null;
        }

        // An entry the host's tables do not hold leaves the target as it is.
        protected virtual void UpdateAsset(TObject localizedAsset)
        {
            if (localizedAsset != null)
            {
                m_UpdateAsset.Invoke(localizedAsset);
            }
        }
    }
}
