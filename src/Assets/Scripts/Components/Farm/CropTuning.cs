using System;
using System.Linq;
using FoW;
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Catalog;

namespace Assets.Scripts.Components.Farm
{
	[DisallowMultipleComponent]
	public class CropTuning : TuningDefinitionComponent
	{
		[SerializeField]
		int m_FoodStacksPerCrop = 2;
		public int FoodStacksPerCrop { get { return m_FoodStacksPerCrop; } }
		public float YOffset = 0.3f;
		public float MinutesToTend = 30f;
		public CropGrowthPhase DamagedPhase;

		// need this serializable array so that we can set the mesh options from the unity inspector.
		[SerializeField] private CropGrowthPhase[] m_GrowthPhases;
		// we then fill a simple gameObject array with those values for easy/fast access during gameplay.
		private GameObject[] mModels;

		private bool mInitialized = false; // this serves as a flag to fill the mModels array at the right time
		public CatalogInfo CropCatalog;
		private void EnsureMeshesArray()
		{
			if (mInitialized) { return; }
			mInitialized = true; // we want this to run only once ever at runtime.
			mModels = new GameObject[m_GrowthPhases.Length];
			for (int i = 0; i < m_GrowthPhases.Length; ++i)
				mModels[i] = m_GrowthPhases[i].Model;
		}

		public CropGrowthPhase GetGrowthPhaseData(int index)
		{
			if (index < 0 || index >= m_GrowthPhases.Length)
			{
				return null;
			}
			return m_GrowthPhases[index];
		}

		public void SetDamaged(Transform dirtPlotParent)
		{
			if (dirtPlotParent.childCount > 0)
			{
				Transform child = dirtPlotParent.GetChild(0);
				Services.ObjectManager.ReturnObjectToPool(child.gameObject);
			}
			GameObject newCrop = Services.ObjectManager.GetOrCreatePropFromPool(DamagedPhase.Model);
			newCrop.transform.parent = dirtPlotParent;
			newCrop.transform.localPosition = new Vector3(0f, YOffset, 0f);
			newCrop.transform.localRotation = Quaternion.identity;
		}

		public void SetUpCropPlot(Transform dirtPlotParent, int growthPhase)
		{
			EnsureMeshesArray();

			bool hasChild = dirtPlotParent.childCount > 0;
			if(growthPhase < 0)
			{
				if(hasChild)
				{
					Transform child = dirtPlotParent.GetChild(0);
					Services.ObjectManager.ReturnObjectToPool(child.gameObject);
				}
				return;
			}

			if (hasChild)
			{
				Transform child = dirtPlotParent.GetChild(0);
				Services.ObjectManager.ReturnObjectToPool(child.gameObject);
			}
			growthPhase = Mathf.Clamp(growthPhase, 0, m_GrowthPhases.Length - 1);
			GameObject newCrop = Services.ObjectManager.GetOrCreatePropFromPool(mModels[growthPhase]);
			newCrop.transform.parent = dirtPlotParent;
			newCrop.transform.localPosition = new Vector3(0f, YOffset, 0f);
			newCrop.transform.localRotation = Quaternion.identity;
		}
	}
}
