// Stand-in for UnityEngine.Localization LocalizedReference, LocalizedString, LocalizedAsset<T> and LocalizedMaterial:
// a table/entry pair resolved through the host's tables (UnityEngine.Headless.LocalizationTables), refreshed when the locale changes.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public abstract class LocalizedReference
    {
        [SerializeField]
        private TableReference m_TableReference;
        [SerializeField]
        private TableEntryReference m_TableEntryReference;
        [NonSerialized]
        private Action<Locale> mLocaleHandler;

        public TableReference TableReference
        {
            get { return m_TableReference; }
            set
            {
                m_TableReference = value;
                ForceUpdate();
            }
        }

        public TableEntryReference TableEntryReference
        {
            get { return m_TableEntryReference; }
            set
            {
                m_TableEntryReference = value;
                ForceUpdate();
            }
        }

        public bool IsEmpty
        {
            get { return m_TableReference.IsEmpty || m_TableEntryReference.IsEmpty; }
        }

        public void SetReference(TableReference table, TableEntryReference entry)
        {
            m_TableReference = table;
            m_TableEntryReference = entry;
            ForceUpdate();
        }

        // Re-announces the value to the subscribers (after a change of reference or locale).
        internal virtual void ForceUpdate()
        {
        }

        internal void WatchLocale(bool watch)
        {
            if (watch && mLocaleHandler == null)
            {
                mLocaleHandler = locale => ForceUpdate();
                LocalizationSettings.Instance.OnSelectedLocaleChanged += mLocaleHandler;
            }
            else if (!watch && mLocaleHandler != null)
            {
                LocalizationSettings.Instance.OnSelectedLocaleChanged -= mLocaleHandler;
                mLocaleHandler = null;
            }
        }

        public override string ToString()
        {
            return m_TableReference + "/" + m_TableEntryReference;
        }
    }

    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        public delegate void ChangeHandler(string value);

        [NonSerialized]
        private ChangeHandler mChangeHandler;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            SetReference(tableReference, entryReference);
        }

        // As Unity: a new subscriber is called at once with the current text, and all of them again when the locale changes.
        public event ChangeHandler StringChanged
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                mChangeHandler += value;
                WatchLocale(true);
                value(GetLocalizedString());
            }
            remove
            {
                mChangeHandler -= value;
                if (mChangeHandler == null)
                {
                    WatchLocale(false);
                }
            }
        }

        // The entry's text in the selected locale, or the entry key itself where no table holds a text.
        public string GetLocalizedString()
        {
            string text;
            if (LocalizationTables.TryGetString(TableReference, TableEntryReference, out text))
            {
                return text;
            }
            // Where no text is found, Unity returns its missing-translation message, which names
            // the key and the table. This stub returns only the entry key.
            return TableEntryReference.Key;
        }

        public string GetLocalizedString(params object[] arguments)
        {
            string text = GetLocalizedString();
            if (arguments == null || arguments.Length == 0)
            {
                return text;
            }
            Locale locale = LocalizationSettings.SelectedLocale;
            try
            {
                return string.Format(locale != null ? locale.Formatter : CultureInfo.InvariantCulture, text, arguments);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        public void RefreshString()
        {
            mChangeHandler?.Invoke(GetLocalizedString());
        }

        // Unity's Clear removes the string's local variables; none are kept here, and the table reference stays as it is.
        public void Clear()
        {
        }

        internal override void ForceUpdate()
        {
            if (mChangeHandler != null)
            {
                RefreshString();
            }
        }
    }

    [Serializable]
    public class LocalizedAsset<TObject> : LocalizedReference where TObject : Object
    {
        public delegate void ChangeHandler(TObject value);

        [NonSerialized]
        private ChangeHandler mChangeHandler;

        public event ChangeHandler AssetChanged
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                mChangeHandler += value;
                WatchLocale(true);
                if (!IsEmpty)
                {
                    value(LoadAsset());
                }
            }
            remove
            {
                mChangeHandler -= value;
                if (mChangeHandler == null)
                {
                    WatchLocale(false);
                }
            }
        }

        // The asset the host's tables hold for this entry in the selected locale, or null.
        public TObject LoadAsset()
        {
            return LocalizationTables.GetAsset(TableReference, TableEntryReference) as TObject;
        }

        internal override void ForceUpdate()
        {
            if (mChangeHandler != null && !IsEmpty)
            {
                mChangeHandler(LoadAsset());
            }
        }
    }

    [Serializable]
    public class LocalizedMaterial : LocalizedAsset<Material>
    {
    }
}
