/*
 * Tracks building progress for a placed object, counted in minutes against MinutesToConstruct;
 * subclasses redraw through UpdateVisualsBasedOnProgress after each change. On level load, the
 * saved progress decides whether the object resumes building, is treated as already built, or goes
 * straight to OnCompleted, which registers it with the town. Materials swapped during building are
 * remembered per renderer so they can be put back later. When destroyed outside shutdown, the
 * object is removed from the town and pushes characters out of its footprint, and a build with no
 * progress returns its refund.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components
{
  public abstract class BaseConstructableComponent : 
    MonoBehaviour,
    IPersistable,
    IPlacedObjectWithRefund,
    IPlacedObjectInstance,
    ILevelLoadedListener,
    IConstructableObject
  {
    [PersistedField]
    protected bool mCanBeConstructed;
    public SlotComponent.SlotName[] ConstructionRoutingSlots;
    [PersistedField]
    protected float mBuildProgress;
    protected bool mIsVizualizer;
    [PersistedField]
    protected AbilityCostTuning mRefund;
    private Dictionary<Renderer, Material[]> mOriginalMaterialMap;

    public abstract int MinutesToConstruct { get; }

    public abstract int TownPopularityContribution { get; }

    public bool CanBeConstructed => this.mCanBeConstructed;

    GameObject IConstructableObject.gameObject => this.gameObject;

    /// <summary>
    /// Progress is stored in minutes, so 30 of a 60-minute build gives 0.5; nothing clamps it, so
    /// overshooting gives values above 1.
    /// </summary>
    public float PercentageCompleted => this.mBuildProgress / (float) this.MinutesToConstruct;

    protected abstract void UpdateVisualsBasedOnProgress();

    public bool IsConstructionComplete() => (double) this.mBuildProgress >= (double) this.MinutesToConstruct;

    public long GetObjectId() => this.gameObject.GetObjectIdNoAdd();

    public string GetCatalogPath() => Services.Catalog.GetCatalog(this.gameObject).AssetPath;

    public SlotComponent.SlotName[] GetConstructionRoutingSlots() => this.ConstructionRoutingSlots;

    public virtual void OnPlaced() => this.mCanBeConstructed = true;

    public virtual void MakeVisualizer() => this.mIsVizualizer = true;

    /// <summary>
    /// The argument is added straight to mBuildProgress, on the same minute scale as
    /// MinutesToConstruct; calls made after completion change nothing. Nothing here calls
    /// OnCompleted.
    /// </summary>
    public void IncrementProgress(float progressPercentage)
    {
      if (this.IsConstructionComplete())
        return;
      this.mBuildProgress += progressPercentage;
      this.UpdateVisualsBasedOnProgress();
    }

    public void OnLevelLoaded()
    {
      // For an unfinished save, an object that could be built resumes through OnPlaced so subclass
      // overrides run again. One that could not is treated as built by setting progress to the
      // full minute count, without calling OnCompleted.
      if ((double) this.mBuildProgress < (double) this.MinutesToConstruct)
      {
        if (this.mCanBeConstructed)
          this.OnPlaced();
        else
          this.mBuildProgress = (float) this.MinutesToConstruct;
        this.UpdateVisualsBasedOnProgress();
      }
      else
        this.OnCompleted(true);
    }

    public void SetRefund(AbilityCostTuning refund) => this.mRefund = refund;

    protected virtual void OnCompleted(bool isRestore) => Services.Town.RegisterPlacedObject((IPlacedObjectInstance) this);

    protected void ChangeMaterial(GameObject target, Material material)
    {
      if (this.mOriginalMaterialMap == null)
        this.mOriginalMaterialMap = new Dictionary<Renderer, Material[]>();
      Material[] materialArray = new Material[1]
      {
        material
      };
      foreach (Renderer componentsInChild in target.GetComponentsInChildren<Renderer>())
      {
        // Only the first swap records a renderer's materials, so after several ChangeMaterial
        // calls RevertMaterial still restores the originals rather than an earlier replacement.
        if (!this.mOriginalMaterialMap.ContainsKey(componentsInChild))
          this.mOriginalMaterialMap[componentsInChild] = componentsInChild.materials;
        componentsInChild.materials = materialArray;
      }
    }

    protected void RevertMaterial(GameObject target)
    {
      if (this.mOriginalMaterialMap == null)
        return;
      foreach (Renderer componentsInChild in target.GetComponentsInChildren<Renderer>())
      {
        // Renderers never recorded by ChangeMaterial keep their current materials, and the map is
        // not cleared after reverting.
        if (this.mOriginalMaterialMap.ContainsKey(componentsInChild))
          componentsInChild.materials = this.mOriginalMaterialMap[componentsInChild];
      }
    }

    protected virtual void OnDestroy()
    {
      if (Services.IsShuttingDown)
        return;
      // The refund is paid once and then cleared, and only when no building progress was made.
      if ((double) this.mBuildProgress <= 0.0 && this.mRefund != null)
      {
        this.mRefund.RefundCost(1);
        this.mRefund = (AbilityCostTuning) null;
      }
      ConstructionHelpers.PushCharactersFromFootprint((IConstructableObject) this, false, false);
      Services.Town.RemovePlacedObject((IPlacedObjectInstance) this);
    }
  }
}
