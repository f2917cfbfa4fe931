using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Tuning;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	[PersistedClass]
	public class TuningDefinitionRef
	{
		private string	mAssetPath;

		public string AssetPath	{ get { return this.mAssetPath; } }

		/// <summary>
		/// Flag if the tuning has been correctly assigned.
		/// </summary>
		[NotPersisted]
		private bool	mAssigned;

		/// <summary>
		/// This object holds the reference to the tuning info.
		/// </summary>
		[NotPersisted]
		private UnityEngine.Object	mResourceDBObject;

		public TuningDefinitionRef(TuningDefinitionComponent def)
		{
			this.mAssetPath = def.GetAssetPath();
		}

		public TuningDefinitionRef(AssetTuningDefinition def)
		{
			this.mAssetPath = def.AssetPath;
		}

		public T Get<T>() where T : TuningDefinitionComponent
		{
			if (!mAssigned)
			{
				mAssetPath = ResourceDB.GetResourceDBName(mAssetPath);
				mResourceDBObject = ResourceDB.GetPrefab(mAssetPath);
				if (mResourceDBObject == null)
				{
					Debug.LogError("Could not load tuning object at asset path: " + mAssetPath);
				}
				mAssigned = true;
			}
			
			if (this.mResourceDBObject != null)
			{
				return ((GameObject) this.mResourceDBObject).GetComponent<T>();
			}

			return null;
		}

		/// <summary>
		/// Checks whether the referenced tuning can be loaded; call this after all other components and services got initialized.
		/// </summary>
		/// <returns><c>true</c> if this instance is valid on load; otherwise, <c>false</c>.</returns>
		public bool IsValidOnLoad()
		{
			if (mAssetPath != null)
			{
				try
				{
					mAssetPath = ResourceDB.GetResourceDBName(mAssetPath);
					mResourceDBObject = ResourceDB.GetTuning(mAssetPath);
					return mResourceDBObject != null;
				}
				catch (Exception ex)
				{
					Debug.LogError("Could not load mAssetPath because " + ex);
					mAssetPath = null;
				}
			}
			return false;
		}

		public T GetTuning<T>() where T : AssetTuningDefinition
		{
			if (!mAssigned)
			{
				mAssetPath = ResourceDB.GetResourceDBName(mAssetPath);
				mResourceDBObject = ResourceDB.GetTuning(mAssetPath);
				if (mResourceDBObject == null)
				{
					Debug.LogError("Could not load tuning object at asset path: " + mAssetPath);
				}
				mAssigned = true;
			}
            
			if (this.mResourceDBObject != null)
			{
				return this.mResourceDBObject as T;
			}
            
			return null;
		}
	}
}
