using System.Collections.Generic;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	[PersistedClass]
	public class SerializedGameObject
	{
		/// <summary>
		/// ID used everywhere, including networking, etc
		/// </summary>
		public long Id;
		
		/// <summary>
		/// Name of prefab, used when instantiating or querying by name
		/// </summary>
		public string PrefabPath;

		/// <summary>
		/// Name defined in editor. Mostly non-critical, but used in networking if available.
		/// </summary>
		public string DebugName;

		public Vector3 Position;
		
		public Vector3 Rotation;
		
		public List<SerializedComponent> Components = new List<SerializedComponent>();
		
		// @note!!! This is critical! can't modify without a new save data version!
		// SerializedComponent mapping (Full fully qualified name is key)
		[NotPersisted]
		private Dictionary<string,SerializedComponent> mComponentNameToDataMap;
		
		private void CreateComponentMap()
		{
			this.mComponentNameToDataMap = new Dictionary<string, SerializedComponent>();
			foreach (SerializedComponent serializedComponent in this.Components)
			{
				this.mComponentNameToDataMap[serializedComponent.Identifier] = serializedComponent;
			}
		}
		
		public SerializedComponent GetComponent(string typeIdentifier)
		{
			if (this.mComponentNameToDataMap == null)
			{
				CreateComponentMap();
			}
			
			SerializedComponent component;
			if (this.mComponentNameToDataMap.TryGetValue(typeIdentifier, out component))
			{
				return component;
			}
			return null;
		}
	}
}
