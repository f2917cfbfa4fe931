using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
namespace Assets.Scripts.Components.Farm
{
	/// <summary>
	/// Component used on each dirt plot to keep track of its state and current growth 
	/// </summary>
	[DisallowMultipleComponent]
	public class FarmDirtPlotComponent : MonoBehaviour, IPersistable
	{
		public FarmComponent Owner { get; private set; }

		public Material DirtWet;
		public Material DirtDry;
		public SlotComponent.SlotName[] RoutingSlots;
		public MeshRenderer Mesh;

		/// <summary>
		/// Current State of Dirt. 
		/// </summary>
		public enum DirtState
		{
			Invisible,
			Healthy,
			Damaged,
		}

		[PersistedField]
		private DirtState mState;
		[PersistedField]
		private int mCurrentGrowthPhase = -1;
		[PersistedField]
		private bool mRequiresTending = true;
		private CropTuning mSelectedCrop;

		public bool CanBeTended
		{
			get { return mRequiresTending || IsDamaged; }
		}

		public bool IsDamaged { get { return mState == DirtState.Damaged; } }

		//// <summary>
		/// Set up the component
		/// </summary>
		/// <param name="owner">The farm object that contains these plots</param>
		public void SetOwner(FarmComponent owner)
		{
			Owner = owner;
			mSelectedCrop = Owner.GetComponent<CropTuning>();
			UpdateVisuals();
		}

		public void UpdateVisuals()
		{
			Mesh.sharedMaterial = mRequiresTending ? DirtDry : DirtWet;
			Mesh.enabled = mState != DirtState.Invisible;

			if (mState == DirtState.Damaged)
			{
				mSelectedCrop.SetDamaged(transform);
				return;
			}


			mSelectedCrop.SetUpCropPlot(transform, mCurrentGrowthPhase);
		}

		public void RemoveChildVisual()
		{
			if (transform.childCount <= 0)
			{
				return;
			}
			var child = transform.GetChild(0);
			Services.ObjectManager.ReturnObjectToPool(child.gameObject);
		}

		/// <summary>
		/// According to this phase, can it be damaged in its current state (healthy, harvestable)?
		/// </summary>
		/// <returns>Can it be damaged?</returns>
		public bool CanBeDamaged()
		{
			if (mState == DirtState.Damaged)
			{
				return false;
			}
			var phase = mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase);

			if (phase == null ||
				(phase.PhaseType != GrowthPhaseType.GROWING && phase.PhaseType != GrowthPhaseType.HARVESTABLE))
			{
				return false;
			}

			return true;
		}
		//// <summary>
		/// Start this plot over by specifying a new phase.
		/// </summary>
		/// <param name="newGrowthPhase">what current phase should be</param>
		public void ForceSetGrowthPhase(int newGrowthPhase)
		{
			mCurrentGrowthPhase = newGrowthPhase;
			if (mCurrentGrowthPhase >= 0)
			{
				mState = DirtState.Healthy;
			}
		}

		public void TryGrow(int parentGrowthPhase)
		{
			var parentPhaseData = mSelectedCrop.GetGrowthPhaseData(parentGrowthPhase);
			if (parentPhaseData != null && parentPhaseData.PhaseType == GrowthPhaseType.WITHERED)// the parent was withered
			{
				if (mCurrentGrowthPhase >= 0)
				{
					mCurrentGrowthPhase = parentGrowthPhase;
					mRequiresTending = true;
				}
			}
			else
			{
				//grow
				mCurrentGrowthPhase = parentGrowthPhase;
				mRequiresTending = true;
			}
			UpdateVisuals();
		}

		public void SetDamaged(bool newDamaged)
		{
			if (mState != DirtState.Damaged && newDamaged)
			{
				mState = DirtState.Damaged;
				UpdateVisuals();
				return;
			}
			if (mState == DirtState.Damaged && !newDamaged)
			{
				mState = DirtState.Healthy;
				UpdateVisuals();
			}
		}

		/// <summary>
		/// Tend this plot.  General effects: Makes it healthy and requires no more tending until it grows again.  
		/// If harvestable and not damaged, spawns the crop with FoodStacksPerCrop stacks.
		/// If harvestable or withered, switches to invisible.
		/// </summary>
		/// <param name="farmer">The object that tended the crop</param>
		public void Tend(GameObject farmer)
		{
			if (!CanBeTended)
			{
				return;
			}
			mRequiresTending = false;


			bool isDamaged = IsDamaged;
			mState = DirtState.Healthy;


			var phase = mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase);
			//If it doesn't exist, its not harvestable (possibly invisible)
			bool isHarvestable = phase != null ? phase.PhaseType == GrowthPhaseType.HARVESTABLE : false;

			if (mCurrentGrowthPhase < 0)
			{
				//Start the growth
				mCurrentGrowthPhase = 0;
				mState = DirtState.Healthy;
			}
			else if (isHarvestable)
			{
				if (!isDamaged)
				{
					var newStacked = mSelectedCrop.CropCatalog.CreateNewObject(null, transform.position, transform.rotation);
					var newFoodcomp = newStacked.GetComponent<StackedGatherableComponent>();
					if (newFoodcomp != null)
						newFoodcomp.ChangeStacks(mSelectedCrop.FoodStacksPerCrop - 1);
				}
				//Yank it and reset growth to 'invisible'
				mCurrentGrowthPhase = -1;

				mState = DirtState.Invisible;
			}
			else if (phase != null && phase.PhaseType == GrowthPhaseType.WITHERED)
			{
				//Yank it, but practically nothing to pick up.
				mCurrentGrowthPhase = -1;
				mState = DirtState.Invisible;
			}

			UpdateVisuals();
			//Let the farm know this plot was tended
			Owner.OnDirtPlotTended(this);
		}
	}
}
