/*
 * Gives a game object a persisted long id and registers it with the shared object manager, drawing
 * a new id from the manager whenever the stored one is zero. Start registers scene objects,
 * OnCreateFromCatalog registers spawned ones, and OnRestoreFromPersistence registers restored
 * ones; OnDestroy unregisters.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class ObjectIdComponent : MonoBehaviour, IPersistable
    {
        [SerializeField, PersistedField, ReadOnly]
        private long m_Id;

        /// <summary>
        /// True only after RegisterObject returned true; it stops Start from registering twice and
        /// lets OnDestroy unregister only accepted objects.
        /// </summary>
        private bool mSuccessfullyRegistered;

        public long Id
        {
            get
            {
                // Reading Id can assign a new id, so it stays zero only while no object manager
                // exists.
                EnsureObjectId();
                return m_Id;
            }
        }

        public void ForceAssignNewStaticObjectId(long id)
        {
            m_Id = id;
        }

        void Start()
        {
            // For static objects, we want to register the ID
            if (Services.ObjectManager != null && 
                mSuccessfullyRegistered == false)
            {
                EnsureObjectId();
                mSuccessfullyRegistered = Services.ObjectManager.RegisterObject(this);
            }
        }

        public void OnCreateFromCatalog()
        {
            EnsureObjectId();
            if (Services.ObjectManager != null)
            {
                mSuccessfullyRegistered = Services.ObjectManager.RegisterObject(this);
            }
        }

        public void OnRestoreFromPersistence()
        {
            // A zero id here is only logged and left unregistered, not replaced with a new id.
            if (m_Id == 0)
            {
                Debug.LogWarning("{0} object's component id is invalid id on restore".Fmt(gameObject.name), gameObject);
                return;
            }

            mSuccessfullyRegistered = Services.ObjectManager.RegisterObject(this);
        }

        void EnsureObjectId()
        {
            if (m_Id == 0 && Services.ObjectManager != null)
            {
                m_Id = Services.ObjectManager.GetNextInstancedObjectId();
            }
        }

        void OnDestroy()
        {
            if (Services.ObjectManager != null && mSuccessfullyRegistered)
            {
                Services.ObjectManager.UnregisterObject(m_Id);
                mSuccessfullyRegistered = false;
            }
        }
    }
}
