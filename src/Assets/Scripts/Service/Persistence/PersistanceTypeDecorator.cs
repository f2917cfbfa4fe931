/*
 * Provides the marker attributes that tag classes and fields for the persistence system, and two
 * persisted data classes. LevelMetaData holds per-level timing and flags. LevelSaveData holds a
 * level's serialized services and game objects, with an id lookup built on first use.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;

namespace Assets.Scripts.Service.Persistence
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class PersistedFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class PersistedClassAttribute : Attribute
    {
    }

    /// <summary>
    /// Unlike the other two markers, this one sets Inherited to true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class NotPersistedAttribute : Attribute
    {
    }

    [PersistedClass]
    public class LevelMetaData
    {
        public string LevelName;

        public float CompletionTime;

        public float TotalPlayTime;

        [DefaultValue((string)null)]
        public string TownName;

        [DefaultValue(false)]
        public bool PlayedRevealAnimation;

        /// <summary>
        /// A level counts as completed only when CompletionTime is positive; 0, the default, means
        /// not completed.
        /// </summary>
        public bool IsCompleted
        {
            get { return CompletionTime > 0.0f; }
        }
    }

    //contains game data for a specific level.
    [PersistedClass]
    public class LevelSaveData
    {
        public string LevelName;

        //Services can store almost ANYTHING! In that case they have to do their own
        //custom persistence code to save/restore their members.
        public SerializedGameObject ServicesData;

        /// <summary>
        /// Not persisted; it is built on the first GetGameObject call. Objects added to
        /// AllGameObjects after that are not found, and for duplicate ids the last entry wins.
        /// </summary>
        [NotPersisted]
        private Dictionary<long, SerializedGameObject> mIdToGameObjectMap;

        public List<SerializedGameObject> AllGameObjects = new List<SerializedGameObject>();

        /// <summary>
        /// Returns null when no serialized object has the id.
        /// </summary>
        public SerializedGameObject GetGameObject(long id)
        {
            if (mIdToGameObjectMap == null)
            {
                InitializeMap();
            }

            if (mIdToGameObjectMap.TryGetValue(id, out var serializedGameObject))
            {
                return serializedGameObject;
            }

            return null;
        }

        private void InitializeMap()
        {
            mIdToGameObjectMap = new Dictionary<long, SerializedGameObject>();

            foreach (SerializedGameObject serializedGameObject in AllGameObjects)
            {
                mIdToGameObjectMap[serializedGameObject.Id] = serializedGameObject;
            }
        }
    }
}
