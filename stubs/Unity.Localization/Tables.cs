// Stand-in for UnityEngine.Localization.Tables TableReference and TableEntryReference: which table, and which entry in it.
using System;
using System.Globalization;
using UnityEngine;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField]
        private string m_TableCollectionName;

        public string TableCollectionName
        {
            get { return m_TableCollectionName ?? ""; }
        }

        internal bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace(m_TableCollectionName); }
        }

        /// <summary>
        /// Every non-blank string counts as a collection name here, whereas the Localization
        /// package reads a string that begins with "GUID:" as a table GUID.
        /// </summary>
        public static implicit operator TableReference(string tableCollectionName)
        {
            TableReference r = new TableReference();
            r.m_TableCollectionName = string.IsNullOrWhiteSpace(tableCollectionName) ? null : tableCollectionName;
            return r;
        }

        public override string ToString()
        {
            return IsEmpty ? "TableReference(Empty)" : "TableReference(" + m_TableCollectionName + ")";
        }
    }

    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField]
        private long m_KeyId;
        [SerializeField]
        private string m_Key;

        public long KeyId
        {
            get { return m_KeyId; }
        }

        // An entry named by id has no key name here; an empty reference has the empty key (what Unity's serializer stores).
        public string Key
        {
            get { return m_Key ?? ""; }
        }

        internal bool IsEmpty
        {
            get { return m_KeyId == 0 && string.IsNullOrWhiteSpace(m_Key); }
        }

        public static implicit operator TableEntryReference(string key)
        {
            TableEntryReference r = new TableEntryReference();
            r.m_Key = string.IsNullOrWhiteSpace(key) ? null : key;
            return r;
        }

        public static implicit operator TableEntryReference(long keyId)
        {
            TableEntryReference r = new TableEntryReference();
            r.m_KeyId = keyId;
            return r;
        }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(m_Key))
            {
                return "TableEntryReference(" + m_Key + ")";
            }
            return m_KeyId != 0 ? "TableEntryReference(" + m_KeyId.ToString(CultureInfo.InvariantCulture) + ")" : "TableEntryReference(Empty)";
        }
    }
}
