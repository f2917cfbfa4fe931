using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using TMPro;

namespace Assets.Scripts.UI.Helpers
{
  /// <summary>
  /// Non-generic subclass so Unity can serialize the localized font reference and show it in the
  /// inspector.
  /// </summary>
  [Serializable]
  public class LocalizedTMPFont : LocalizedAsset<TMP_FontAsset>
  {
  }

  /// <summary>
  /// Non-generic so Unity can serialize the event and listeners can be wired in the inspector.
  /// </summary>
  [Serializable]
  public class UnityEventTMPFont : UnityEvent<TMP_FontAsset>
  { }

  /// <summary>
  /// Component to keep a <see cref="UnityEngine.Object"/> up to date based on the <see cref="Locale"/> and
  /// the configured <see cref="LocalizedReference"/>.
  /// </summary>
  [AddComponentMenu("Localization/Asset/Localize TMP Font Event")]
  public class LocalizeTMPFontEvent : LocalizedAssetEvent<TMP_FontAsset, LocalizedTMPFont, UnityEventTMPFont> { }
}
