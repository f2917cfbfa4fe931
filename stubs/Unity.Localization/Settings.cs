// Stand-in for UnityEngine.Localization.Settings: the available locales and the selected one, announcing changes as Unity does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
    }

    internal sealed class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings sInstance;

        [NonSerialized]
        private ILocalesProvider mAvailableLocales;
        [NonSerialized]
        private Locale mSelectedLocale;

        public event Action<Locale> OnSelectedLocaleChanged;

        public static LocalizationSettings Instance
        {
            get
            {
                if ((object)sInstance == null)
                {
                    sInstance = CreateInstance<LocalizationSettings>();
                }
                return sInstance;
            }
        }

        // The game ships English: a fresh player knows the one locale en-US until the host adds or replaces locales.
        public static ILocalesProvider AvailableLocales
        {
            get { return Instance.GetAvailableLocales(); }
        }

        public static Locale SelectedLocale
        {
            get { return Instance.GetSelectedLocale(); }
            set { Instance.SetSelectedLocale(value); }
        }

        private ILocalesProvider GetAvailableLocales()
        {
            if (mAvailableLocales == null)
            {
                mAvailableLocales = new LocalesProvider();
                mAvailableLocales.Locales.Add(Locale.CreateLocale("en-US"));
            }
            return mAvailableLocales;
        }

        // Until one is chosen, the first available locale is the selected one.
        private Locale GetSelectedLocale()
        {
            // Unity asks its startup locale selectors for the first locale here; this stub has no
            // selectors.
            if (mSelectedLocale == null)
            {
                List<Locale> locales = GetAvailableLocales().Locales;
                mSelectedLocale = locales.Count > 0 ? locales[0] : null;
            }
            return mSelectedLocale;
        }

        private void SetSelectedLocale(Locale locale)
        {
            if (ReferenceEquals(mSelectedLocale, locale))
            {
                return;
            }
            mSelectedLocale = locale;
            OnSelectedLocaleChanged?.Invoke(locale);
        }
    }
}
