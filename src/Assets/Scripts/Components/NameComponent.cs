/*
 * Holds a persisted name string and returns it either raw or passed through a localized string
 * wrapper to the localization service.
 */
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class NameComponent : MonoBehaviour, IPersistable
    {
        [PersistedField, SerializeField]
        private string m_PersistedName = "";

        public LocalizedString NameWrapper;
        public bool ForceUseWrapper;

        public string GetName(bool useWrapper)
        {
            // ForceUseWrapper overrides the caller's choice, and with both false the raw name is
            // returned. An empty wrapper also falls back to the raw name.
            if (!useWrapper && !ForceUseWrapper)
            {
                return m_PersistedName;
            }

            if (!NameWrapper.IsEmpty)
            {
                return Localization.LocalizeString(NameWrapper, m_PersistedName);
            }
            else
            {
                return m_PersistedName;
            }
        }

        public void SetPersistedName(string name)
        {
            m_PersistedName = name;
        }
    }
}
