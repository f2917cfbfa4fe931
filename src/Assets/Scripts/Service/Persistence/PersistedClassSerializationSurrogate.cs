using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using Assets.Scripts.HelperClasses;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	public class PersistedClassSerializationSurrogate : ISerializationSurrogate
	{
		public void GetObjectData (object obj, SerializationInfo info, StreamingContext context)
		{
			// Iterate over all the fields on the object, and add each of them to the
			// SerializationInfo
			
			foreach (FieldInfo field in obj.GetType().GetAllFields(PersistenceService.sSavedFieldsBindingFlags))
			{
				if (IsPersisted(field))
				{
					info.AddValue(field.Name, field.GetValue(obj));
				}
			}
		}
		
		/// <summary>
		/// Determines whether a field should be persisted or not.
		/// </summary>
		/// <returns><c>true</c> if this instance is persisted the specified field; otherwise, <c>false</c>.</returns>
		/// <param name="field">Field.</param>
		private bool IsPersisted(FieldInfo field)
		{
			// this field was marked with NonSerialized, so we won't persist it.
			if (field.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length != 0) {
				return false;
			}
			
			// this field was specifically marked not to be persisted.
			if (field.GetCustomAttributes(typeof(NotPersistedAttribute), true).Length != 0) {
				return false;
			}
			
			return true;
		}
		
		public object SetObjectData (object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			// We assume the object's type is the same as the SerializationInfo's type
			foreach (FieldInfo field in obj.GetType().GetAllFields(PersistenceService.sSavedFieldsBindingFlags))
			{
				if (IsPersisted(field))
				{
					try {
						object value = info.GetValue(field.Name, field.FieldType);
						field.SetValue(obj, value);
					}
					catch (SerializationException) {
						object[] defaultValueAttributes = field.GetCustomAttributes(typeof(DefaultValueAttribute), false);
						
						if (defaultValueAttributes.Length > 0) {
							DefaultValueAttribute defaultValueRef = defaultValueAttributes[0] as DefaultValueAttribute;
							field.SetValue(obj, defaultValueRef.Value);
						}
						else {
							Debug.Log("Could not load field " + field.Name + " because it doesn't exist in the saved info! and no default value was provided.");
						}
					}
					catch (Exception ex) {
						Debug.LogError("Failed to load field " + field.Name + ". Exception " + ex);
					}
				}
			}
			
			// We just mutate the passed-in object, so we don't need to return anything here.
			return null;
		}
	}
}
