using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	public class UnityVectorSerializationSurrogate : ISerializationSurrogate
	{
		public void GetObjectData (object obj, SerializationInfo info, StreamingContext context)
		{
			// Iterate over all the fields on the object, and add each of them to the
			// SerializationInfo
			FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (FieldInfo field in fields)
			{
				info.AddValue(field.Name, field.GetValue(obj));
			}
		}
		
		public object SetObjectData (object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			// We assume the object's type is the same as the SerializationInfo's type
			FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (FieldInfo field in fields)
			{
				float value = info.GetSingle(field.Name);
				field.SetValue(obj, value);
			}
			
			// We just mutate the passed-in object, so we don't need to return anything here.
			return null;
		}
	}
}
