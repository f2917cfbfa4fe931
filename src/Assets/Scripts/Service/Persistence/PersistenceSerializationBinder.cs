using System;
using System.Runtime.Serialization;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	/// <summary>
	/// Lets a save or library file name only the types the game saves: its own and Unity's, and the system's plain values and
	/// generic collections of them. A file that names any other type is refused before an object of that type is made.
	/// </summary>
	public class PersistenceSerializationBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsSavedType(type))
			{
				throw new SerializationException("The file names a type the game does not save: " + typeName);
			}
			return type;
		}

		private static bool IsSavedType(Type type)
		{
			if (type.IsArray)
			{
				return IsSavedType(type.GetElementType());
			}
			if (type.IsGenericType)
			{
				foreach (Type argument in type.GetGenericArguments())
				{
					if (!IsSavedType(argument))
					{
						return false;
					}
				}
				type = type.GetGenericTypeDefinition();
			}
			return type.Assembly == typeof(PersistenceSerializationBinder).Assembly || type.Assembly == typeof(Vector3).Assembly
				|| type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(System.DateTime)
				|| type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Nullable<>) || type.Namespace == "System.Collections.Generic";
		}
	}
}
