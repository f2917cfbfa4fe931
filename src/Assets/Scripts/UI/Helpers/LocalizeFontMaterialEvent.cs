using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace Assets.Scripts.UI.Helpers
{
  /// <summary>
  /// Non-generic subclass so Unity serializes the event; listeners receive the material for the
  /// current locale.
  /// </summary>
  [Serializable]
  internal class UnityEventMaterial : UnityEvent<Material>
  { }

  /// <summary>
  /// Component to keep a <see cref="UnityEngine.Object"/> up to date based on the <see cref="Locale"/> and
  /// the configured <see cref="LocalizedReference"/>.
  /// </summary>
  internal class LocalizeFontMaterialEvent : LocalizedAssetEvent<Material, LocalizedMaterial, UnityEventMaterial> { }
}
