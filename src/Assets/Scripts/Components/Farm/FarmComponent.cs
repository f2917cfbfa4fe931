using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Widgets;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;
using StateMachine = Assets.Scripts.UI.StateMachine;

namespace Assets.Scripts.Components.Farm
{
	// Handles farm logic for an individual farm.
	
	[DisallowMultipleComponent]
	[RequireComponent(typeof(InteractionProviderComponent))]
	public class FarmComponent : MonoBehaviour, IPersistable, IGlobalEventHandler
	{
    public List<FarmDirtPlotComponent> DirtPlots { get; private set; }

	public int StartingGrowthPhase = -1;
	public bool UseDebugGrowthTime;
	private const float kDebugGrowthTimeHours = 1.0f;
	private const float kDebugWitherTimeHours = 4.0f;
	public bool AutoGrow;
	public bool DestroyOnHarvestable;
	
	public float MinutesToTend { get { return mSelectedCrop.MinutesToTend; } }

	[HeaderAttribute("Buffs that affect growth rate")]
	public BuffAssetDefinition FertilizedBuff;
	public float GrowthTimeMultiplierFertilized = 0.8f;
	public BuffAssetDefinition PoorSoilBuff;
	public float GrowthTimeMultiplierPoorSoil = 1.5f;

	[PersistedField]
	private int mCurrentGrowthPhase = -2;
	
	[PersistedField]
	private long mAlarmTriggerTime = -1;
	[PersistedField]
	private PersistedAlarmHandle mGrowthPhaseAlarmHandle;

	private CropTuning mSelectedCrop;

	private void Awake()
	{
		mSelectedCrop = GetComponent<CropTuning>();
		
	}

	void OnRestore()
	{
		// this occurs before we're alerted we've been built, so we use it to hook things up.
		// onbuilding completed happens later.

		//This will only be non-null if we're being restored. Hook things up.
		if(mGrowthPhaseAlarmHandle != null)
		{
			mGrowthPhaseAlarmHandle.Restore(gameObject, OnGrowthPhaseFinished);
		}

		// support for an earlier version of the save data structure
		if (mAlarmTriggerTime != -1)
		{
			if (mGrowthPhaseAlarmHandle == null)
			{
				mGrowthPhaseAlarmHandle =
					new PersistedAlarmHandle(Services.AlarmService.AddAlarmForExactTriggerTime(gameObject, "GrowthAlarm",
						mAlarmTriggerTime, OnGrowthPhaseFinished));
				mAlarmTriggerTime = -1;
			}
		}
		else if (mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase) == null)
		{
			// if our growth phase is invalid, reset the growth phase to -1;
			mCurrentGrowthPhase = -1;
		}
	}
	
	void Start()
	{
		Services.EventsManager.AddListener(GlobalEventType.kUIStateChanged, this.gameObject);
	}

	//It turns out some codepaths don't actually push a new state onto the state machine, which means we can't rely solely on that event to tell
	//us if we're building decorations or buildings. Call these from the complete build functions.
	private void OnBuildingCompleted()
	{
		InitializeDirtPlots();
	}

	private void OnDecorationPlaced()
	{
		InitializeDirtPlots();
	}

	private void InitializeDirtPlots()
	{
		DirtPlots = new List<FarmDirtPlotComponent>(GetComponentsInChildren<FarmDirtPlotComponent>());

		if (mCurrentGrowthPhase < -1)
		{
			mCurrentGrowthPhase = StartingGrowthPhase;
			foreach (FarmDirtPlotComponent plot in DirtPlots)
			{
				plot.ForceSetGrowthPhase(mCurrentGrowthPhase);
			}
		}

		foreach (FarmDirtPlotComponent plot in DirtPlots)
		{
			plot.SetOwner(this);
		}

		AutoGrowIfNecessary();
	}

	private void AutoGrowIfNecessary()
	{
		// if we want to start immediately, we set things up so that the whole plot acts as though it's been tended.
		if (AutoGrow)
		{
			foreach (FarmDirtPlotComponent plot in DirtPlots)
			{
				plot.Tend(gameObject);
			}
		}
	}
	
	public bool CanBeTended()
	{
		if(DirtPlots == null)
		{
			return false;
		}
		
		foreach(FarmDirtPlotComponent dirtPlot in DirtPlots)
		{
			if (dirtPlot.CanBeTended)
			{
				return true;
			}
		}

		return false;
	}

	public GrowthPhaseType GetCurrentGrowthPhaseType()
	{
		if (mCurrentGrowthPhase >= 0)
		{
			return mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase).PhaseType;
		}

		return GrowthPhaseType.NONE;
	}

	void OnDestroy()
	{
		//Edge case for crops being placed. When they're placed, Start() is called twice, once when the building is first dragged out, which alarms are not yet set up, and then again when the building is placed, after which alarms are instantiated.
		//The problem comes when a bunch of crops are placed before time is triggered past the first hour. They all get alarms, which is fine, but then when time is triggered, only the most recent alarm is run, and the rest hang out forever.
		//The fix: cancel all timers when this is called.
		if (!(Services.IsShuttingDown))
		{
		    CancelAlarm();
		}
	}

	public void OnDirtPlotTended(FarmDirtPlotComponent dirt)
	{
		if (CanBeTended())
		{
			return;
		}

		StartGrowthAlarm();
	}

	public void StartGrowthAlarm()
	{
		if (mCurrentGrowthPhase < 0)
		{
			mCurrentGrowthPhase = 0;
		}

		CropGrowthPhase nextPhaseData = mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase);
		bool thisIsHarvestable = nextPhaseData.PhaseType == GrowthPhaseType.HARVESTABLE;
		
		if (mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase + 1) != null)
		{
			// don't start an alarm if this is harvestable; we'll be removed instead.
			if (thisIsHarvestable)
			{
				mCurrentGrowthPhase = -1;
				CancelAlarm();
			}
			else
			{
				float growthTime = UseDebugGrowthTime ? kDebugGrowthTimeHours : nextPhaseData.HoursTillNextPhase;
				BuffComponent buffComponent = GetComponent<BuffComponent>();
				if (buffComponent != null)
				{
					if (buffComponent.HasBuff(FertilizedBuff))
					{
						growthTime *= GrowthTimeMultiplierFertilized;
					}
					else if (buffComponent.HasBuff(PoorSoilBuff))
					{
						growthTime *= GrowthTimeMultiplierPoorSoil;
					}
				}
				int alarmId = Services.AlarmService.AddAlarm(gameObject, "GrowthAlarm", growthTime, OnGrowthPhaseFinished);
				mGrowthPhaseAlarmHandle = new PersistedAlarmHandle(alarmId);
			}
		}
		else
		{
			mCurrentGrowthPhase = -1;
		}

		if (mCurrentGrowthPhase < 0)
		{
			foreach (FarmDirtPlotComponent dirtPlot in DirtPlots)
			{
				dirtPlot.TryGrow(mCurrentGrowthPhase);
			}
		}
	}

	public void OnGrowthPhaseFinished()
	{
		if(mGrowthPhaseAlarmHandle != null)
		{
			mGrowthPhaseAlarmHandle.CancelAlarm();
		}

		mCurrentGrowthPhase++;

		CropGrowthPhase nextPhaseData = mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase);
		bool thisIsHarvestable = nextPhaseData != null && nextPhaseData.PhaseType == GrowthPhaseType.HARVESTABLE;

		if (thisIsHarvestable)
		{
			CropGrowthPhase nextPhaseData2 = mSelectedCrop.GetGrowthPhaseData(mCurrentGrowthPhase + 1);
			if (nextPhaseData2 != null)
			{
				float witherTime = UseDebugGrowthTime ? kDebugWitherTimeHours : nextPhaseData2.HoursTillNextPhase;
				int alarmId = Services.AlarmService.AddAlarm(gameObject, "WitherAlarm", witherTime, OnGrowthPhaseFinished);
				mGrowthPhaseAlarmHandle = new PersistedAlarmHandle(alarmId);
			}
		}

		foreach(FarmDirtPlotComponent dirtPlot in DirtPlots)
		{
			dirtPlot.TryGrow(mCurrentGrowthPhase);
		}
		
		AutoGrowIfNecessary();

		if (thisIsHarvestable && DestroyOnHarvestable)
		{
			Utils.DestroyObjectSafe(gameObject);
		}
	}

	public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
	{
		if (eventType == GlobalEventType.kUIStateChanged)
		{
			HeadlineManagerComponent headlineManagerComponent = GetComponent<HeadlineManagerComponent>();
			if (headlineManagerComponent !=  null && headlineManagerComponent.SelectionDisplay != null)
			{
				bool applyExceptionToHighlightingRule = Services.UI.GetCurrentState().StateType == StateMachine.StateType.IN_BUILD;
				headlineManagerComponent.SelectionDisplay.ForceVisible(applyExceptionToHighlightingRule);
				headlineManagerComponent.SelectionDisplay.OnEvent(GlobalEventType.kCharacterSelectChanged, null);
			}
		}
	}

	public void ExtendAlarm(float hoursAndMinutes)
	{
		if (mGrowthPhaseAlarmHandle != null)
		{
			mGrowthPhaseAlarmHandle.ExtendAlarm(hoursAndMinutes);
		}
	}
		
	private void CancelAlarm()
	{
		if(mGrowthPhaseAlarmHandle != null)
		{
			mGrowthPhaseAlarmHandle.CancelAlarm();
		}
	}
}
}
