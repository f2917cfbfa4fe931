// Stand-in for UnityEngine.Localization Locale and LocaleIdentifier: a language code, its display name and its culture's formatter.
using System;
using System.Globalization;
using UnityEngine;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier
    {
        [SerializeField]
        private string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code ?? "";
        }

        public string Code
        {
            get { return m_Code ?? ""; }
        }

        // The .NET culture of the code, or null where this runtime does not know it.
        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(m_Code))
                {
                    return null;
                }
                try
                {
                    return CultureInfo.GetCultureInfo(m_Code);
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }
        }

        public static implicit operator LocaleIdentifier(string code)
        {
            return new LocaleIdentifier(code);
        }

        public override string ToString()
        {
            CultureInfo culture = CultureInfo;
            return culture != null ? culture.EnglishName + " (" + Code + ")" : Code;
        }
    }

    public class Locale : ScriptableObject
    {
        [SerializeField]
        private LocaleIdentifier m_Identifier;
        [SerializeField]
        private string m_LocaleName;
        [NonSerialized]
        private IFormatProvider mFormatter;
        [NonSerialized]
        private IFormatProvider mCultureFormatter;

        public LocaleIdentifier Identifier
        {
            get { return m_Identifier; }
            set
            {
                m_Identifier = value;
                mCultureFormatter = null;
            }
        }

        public string LocaleName
        {
            get { return !string.IsNullOrEmpty(m_LocaleName) ? m_LocaleName : name; }
            set { m_LocaleName = value; }
        }

        // The culture of the identifier unless set; the invariant culture where the culture is unknown.
        public IFormatProvider Formatter
        {
            get
            {
                if (mFormatter != null)
                {
                    return mFormatter;
                }
                if (mCultureFormatter == null)
                {
                    mCultureFormatter = (IFormatProvider)m_Identifier.CultureInfo ?? CultureInfo.InvariantCulture;
                }
                return mCultureFormatter;
            }
            set { mFormatter = value; }
        }

        public static Locale CreateLocale(string code)
        {
            LocaleIdentifier identifier = new LocaleIdentifier(code);
            Locale locale = CreateInstance<Locale>();
            locale.m_Identifier = identifier;
            locale.name = identifier.ToString();
            return locale;
        }

        public override string ToString()
        {
            return LocaleName;
        }
    }
}
