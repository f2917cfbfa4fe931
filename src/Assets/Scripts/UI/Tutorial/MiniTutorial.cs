/*
 * Defines tip assets, each with a localized popup name, an ordinal and a set of dialog pages. When
 * loaded, each tip adds itself to a static lookup keyed by asset name, so other code can find any
 * loaded tip by that name.
 */
using Assets.Scripts.Components.Tuning;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Localization = UnityEngine.Localization;

namespace Assets.Scripts.UI.Tutorial
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Tutorial/Tip", order = 1)]
    public class MiniTutorial : AssetTuningDefinition
    {
        public static Dictionary<string, MiniTutorial> sAllTips = new Dictionary<string, MiniTutorial>();

        [Tooltip("Displayed when the tip is shown as a small pop up")]
        public Localization.LocalizedString Name;

        public int Ordinal;

        [System.Serializable]
        public class TipPage
        {
            [FormerlySerializedAs("LocalizedTitle")]
            public string Name;
            public Sprite Image;
            public Localization.LocalizedString Description;
        }

        public TipPage[] DialogPages;

        public override void OnLoadedByResourceDB()
        {
            // A tip loaded later with the same asset name replaces the earlier entry.
            sAllTips[this.name] = this;
        }
    }
}
