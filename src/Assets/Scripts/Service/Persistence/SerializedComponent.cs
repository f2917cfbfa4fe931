using System.Collections.Generic;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	[PersistedClass]
	public class FieldNamePair
	{
		public enum FieldType
		{
			UNDEFINED = -1,
			GENERIC_SERIALIZABLE = 0,
			OBJECT_REFERENCE = 1
		}

		// Fields
		public string FieldName;

		public string TypeString;

		public object Data;

		public FieldNamePair(string name, string type, object data)
		{
			FieldName = name;
			TypeString = type;
			Data = data;
		}
	}
	
	// this represents the flattened version of a PersistableComponent that can be serialized
	// and persisted out to an arbitrary medium
	[PersistedClass]
	public class SerializedComponent
	{
		public string Identifier;
		
		public List<FieldNamePair> SavedFields = new List<FieldNamePair>();
		
		public FieldNamePair GetField(string fieldName)
		{
			foreach (FieldNamePair pair in SavedFields)
			{
				if (fieldName.Equals(pair.FieldName))
				{
					return pair;
				}
			}
			
			return null;
		}
	}
}
