/*
 * Marks a placed object as a gift holding a catalog item from one character to another, with both
 * identified by Guid and everything kept in persisted fields. SetGiftData fills the data and
 * renames the object after the receiver, and Start makes any decoration on it unsellable.
 */
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class GiftComponent : MonoBehaviour, IPersistable, ILevelLoadedListener
    {
        public Guid Giver { get { return mGiver; } }
        public Guid Receiver { get { return mReceiver; } }
        /// <summary>
        /// Resolves the persisted reference to its CatalogInfo tuning on each read.
        /// </summary>
        public CatalogInfo Contents { get { return mContents.GetTuning<CatalogInfo>(); } }

        [PersistedField]
        private Guid mGiver;
        [PersistedField]
        private Guid mReceiver;
        [PersistedField]
        private TuningDefinitionRef mContents;

        // Functions

        private void Start()
        {
            DecorationComponent decor = GetComponent<DecorationComponent>();
            if (decor != null)
            {
                decor.SetSellable(false);
            }
        }

        /// <summary>
        /// Names the gift after the receiver's full name when the object has a NameComponent; the
        /// receiver's description is looked up through the character manager by Guid.
        /// </summary>
        public void SetGiftData(Guid giver, Guid receiver, CatalogInfo contents)
        {
            mGiver = giver;
            mReceiver = receiver;
            mContents = new TuningDefinitionRef(contents);
            NameComponent nameComp = GetComponent<NameComponent>();
            if (nameComp != null)
            {
                CharacterDescriptionComponent charDesc = Services.CharacterManager.GetCharacterDescription(mReceiver);
                nameComp.SetPersistedName(charDesc.FullName);
            }
        }

        public void OnLevelLoaded()
        {
        }
    }
}
