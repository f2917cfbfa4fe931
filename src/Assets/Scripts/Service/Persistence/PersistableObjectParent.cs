using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	public class PersistableObjectParent : MonoBehaviour
	{
		public PersistableParentType ParentType;

		[ContextMenu("Randomize Child Meshes")]
		public void RandomizeChildMeshes()
		{
			foreach (object transformObject in this.transform)
			{
				var transform = (Transform)transformObject;
				var meshSelector = transform.GetComponent<MeshAndMaterialSelectorComponent>();
				if (meshSelector != null) meshSelector.Randomize();
			}
		}

		[ContextMenu("Update Child Meshes & Materials")]
		public void UpdateChildMeshes()
		{
			var meshSelectors = this.GetComponentsInChildren<MeshAndMaterialSelectorComponent>();
			foreach (var meshSelector in meshSelectors)
			{
				meshSelector.ForceUpdateMesh();
				meshSelector.ForceUpdateMaterial();
			}
		}

		#region Call OnLoaded ...

		public void CallOnLevelLoadedListeners()
		{
			if (!this.isActiveAndEnabled)
				return;

			// first, we need to gather these.  We don't want to call OnLevelLoaded in the loop below,
			// because that could call Destroy, which would invalidate the child iterator and result
			// in an exception.
			var levelLoadedList = new List<ILevelLoadedListener>();
			foreach (Transform t in this.transform)
			{
				if (t == null
					|| t.gameObject == null
					|| !t.gameObject.activeInHierarchy)
					continue;
				foreach (var listener in t.GetComponents<ILevelLoadedListener>())
				{
					if (listener != null && (listener as MonoBehaviour).isActiveAndEnabled)
						levelLoadedList.Add(listener);
				}
			}
			// Now call it for each one of them.
			foreach (var item in levelLoadedList)
			{
				if (item != null)
				{
					try
					{
						item.OnLevelLoaded();
					}
					catch (Exception ex)
					{
						Debug.LogError("Exception while calling OnLevelLoaded " + ex);
					}
				}
			}
		}
		#endregion
	}
}
