using System;
using System.Runtime.Serialization;
using Assets.Scripts.Components.Tuning;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	/// <summary>
	/// Persistence surrogate selector.
	/// Note that this class is not only responsible for intercepting serialization of
	/// legitimate UnityEngine.Object types or Unity native types, but ANYTHING that Unity thinks
	/// is serializable and then attempts to walk the fields of this type and serialize that as-is.
	/// We need to intercept that serialization and provide more validation. For example, we need to
	/// be able to avoid ANY instance of UnityEngine.Component from executing the default walker
	/// behavior and instead we will do lookups for those instances. (The bug is that if this isn't
	/// done, Unity will error out, because it tries to literally serialize them. This was hard to
	/// track down.)
	/// </summary>
	public class PersistenceSurrogateSelector : SurrogateSelector
	{
		public PersistenceSurrogateSelector(StreamingContext context)
		{
			// we want to add surrogates for Vector2, Vector3, and Vector4
			// because they don't have serializable constructors we can use
			AddSurrogate (typeof(FieldNamePair), context, new FieldNamePairSerializationSurrogate());
			AddSurrogate(typeof(Vector3), context, new UnityVectorSerializationSurrogate());
			AddSurrogate(typeof(Vector2), context, new UnityVectorSerializationSurrogate());
			AddSurrogate(typeof(Vector4), context, new UnityVectorSerializationSurrogate());
			AddSurrogate (typeof(IPersistedClass), context, new PersistedClassSerializationSurrogate ());
			
			// Add the surrogate for tuning references
			AddSurrogate (typeof(AssetTuningDefinition), context, new TuningRefSerializationSurrogate ());
		}
		
		public override ISerializationSurrogate GetSurrogate (Type type, StreamingContext context, out ISurrogateSelector selector)
		{
			// We want to add a custom surrogate for everything that derives from PersistedClass
			// use the tag PersistedClassAttribute to determine this. We think we might be able to detect this automatically,
			// but we don't right now (it might mean we're deriving from a class that derives from PersistedClass)
			if (type.GetCustomAttributes(typeof(PersistedClassAttribute), false).Length > 0)
			{
				return base.GetSurrogate(typeof(IPersistedClass), context, out selector);
			}
			// We also want to create a custom surrogate for all TuningAssetDefinitions
			else if (type.IsSubclassOf(typeof(AssetTuningDefinition))) {
				return base.GetSurrogate(typeof(AssetTuningDefinition), context, out selector);
			}
			
			return base.GetSurrogate (type, context, out selector);
		}
	}
}
