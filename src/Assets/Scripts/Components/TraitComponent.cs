/*
 * Holds a character's persisted trait list and keeps it in step with the character's world
 * instance. Initialize fills the list from InitialTraits or from a random number of valid traits.
 * AddTrait and RemoveTrait use the static CanAddTrait to check for duplicates and exclusivity,
 * fire a delayed traits-changed event, and apply or remove trait definitions on the instance when
 * one exists. When an instance starts, traits with old-style values, or an empty list, are
 * replaced from the character description. Then every trait is applied and the set of interactions
 * these traits grant to other citizens is rebuilt.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components {
  [DisallowMultipleComponent]
  public class TraitComponent : MonoBehaviour, IPersistable, CharacterInstanceComponent.ICharacterInstanceListener {
    public int MinNumRandomTraits = 1;
    public int MaxNumRandomTraits = 3;

    [PersistedField]
    [SerializeField, ReadOnly]
    private List<Trait.TraitType> mTraits = new List<Trait.TraitType>();

    // List of interactions added to OTHER citizens when we have this trait
    private HashSet<InteractionAssetDefinition> mAddedInteractionsOnOthers = new HashSet<InteractionAssetDefinition>();
    public IEnumerable<InteractionAssetDefinition> AddedInteractionsOnOthers => mAddedInteractionsOnOthers;

    public Trait.TraitType[] InitialTraits;

    /// <summary>
    /// Zero means no live instance. AddTrait uses this to decide whether to apply a definition
    /// immediately, and OnInstanceStop resets it.
    /// </summary>
    private int mInstancedId; // If this component is instanced (so it has an instance in the world), store the GameObject ID for cleanup work...


    public void Initialize() {
      // A non-empty InitialTraits replaces randomisation entirely. Each entry still passes through
      // CanAddTrait, so duplicates and exclusive pairs in the array are dropped.
      if (InitialTraits != null && InitialTraits.Length > 0) {
        foreach (var t in InitialTraits) {
          AddTrait(t);
        }
      } else {
        RandomizeInitialTraits();
      }
    }

    [ContextMenu("Randomize Traits")]
    public void RandomizeInitialTraits() {
      mTraits.Clear();
      // Random.Range with int bounds excludes the upper bound, hence the +1. With 1 and 3 the
      // count is 1, 2 or 3.
      TraitDefinition.AddRandomValidTraits(this, Random.Range(MinNumRandomTraits, MaxNumRandomTraits + 1));
    }

    public string GetTraitsStr() {
      string outStr = "";
      foreach (var s in mTraits) {
        // Every trait is followed by ';': two traits give "A;B;", and an empty list gives "".
        outStr += s.ToString() + ";";
      }

      return outStr;
    }

    public List<Trait.TraitType> GetAllTraits() {
      // Returns the live list, not a copy, so a caller that edits it bypasses the checks and
      // events.
      return mTraits;
    }

    public int GetTraitCount() {
      return mTraits.Count;
    }

    // DO DIFFERENT ON LOAD - CALLED BEFORE OnInstanceStart
    void OnRestore() {
      // A first value below 100 marks old-format data. This only logs; OnInstanceStart does the
      // replacement.
      if (mTraits.Count > 0 && (int)mTraits[0] < 100) {
        Debug.Log("Old trait loading! deferring until we instantiate to fix up");
      }
    }

    public bool HasTrait(Trait.TraitType trait) {
      return mTraits.Contains(trait);
    }

    public bool HasAnyTrait(Trait.TraitType[] traits) {
      if (traits != null) {
        foreach (var t in traits) {
          if (HasTrait(t))
            return true;
        }
      }
      return false;
    }

    public static bool CanAddTrait(IEnumerable<Trait.TraitType> existingTraits, Trait.TraitType newTrait, bool log = false) {
      // Rejects newTrait if it is already present or listed in the Exclusives of any existing
      // trait. Only the existing traits' Exclusives are checked, not newTrait's own.
      foreach (var existingTrait in existingTraits) {
        if (existingTrait == newTrait) {
          if (log) {
            Debug.Log("Cannot add trait " + existingTrait + " because it already exists");
          }
          return false;
        }
        var curTraitDef = TraitDefinition.GetTraitDefinition(existingTrait);
        if (curTraitDef != null && curTraitDef.Exclusives != null) {
          foreach (var exclusiveTrait in curTraitDef.Exclusives) {
            if (exclusiveTrait == newTrait) {
              if (log) {
                Debug.Log("Cannot add trait " + existingTrait + " because it is exclusive with " + exclusiveTrait);
              }
              return false;
            }
          }
        }
      }
      return true;
    }

    public bool CanAddTrait(Trait.TraitType newTrait) {
      // This overload never logs.
      return CanAddTrait(mTraits, newTrait);
    }

    public bool AddTrait(Trait.TraitType trait) {
      if (CanAddTrait(trait)) {
        TraitDefinition traitDef = TraitDefinition.GetTraitDefinition(trait);
        // A trait without a definition is refused even when CanAddTrait allows it.
        if (traitDef != null) {
          mTraits.Add(trait);
          Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTraitsChanged, gameObject.GetInstanceID());

          // If we're instantiated, apply the trait def to the character now that we know it was added...
          if (mInstancedId != 0) {
            // Relies on a CharacterDescriptionComponent whose Instantiated is set whenever
            // mInstancedId is nonzero.
            CharacterInstanceComponent charInstance = GetComponent<CharacterDescriptionComponent>().Instantiated;
            traitDef.ApplyToCharacterInstance(charInstance.gameObject);
            RebuildInteractionsOnOthers();
          }
          return true;
        }
      }
      return false;
    }

    public bool RemoveTrait(Trait.TraitType trait) {
      if (mTraits.Contains(trait)) {
        // Remove drops only the first occurrence; CanAddTrait keeps duplicates out of the list.
        mTraits.Remove(trait);
        CharacterInstanceComponent charInstance = GetComponent<CharacterDescriptionComponent>().Instantiated;
        var traitDef = TraitDefinition.GetTraitDefinition(trait);
        // Without an instance or a definition, the trait is still removed and true is returned. In
        // that case no event fires and the interaction set is not rebuilt.
        if (traitDef != null && charInstance != null) {
          traitDef.RemoveFromCharacter(charInstance.gameObject);
          RebuildInteractionsOnOthers();
          Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTraitsChanged, gameObject.GetInstanceID());
        }
        return true;
      }
      return false;
    }

    public void RemoveAllTraits() {
      // Iterates over a copy because RemoveTrait changes mTraits.
      foreach (Trait.TraitType traitType in new List<Trait.TraitType>(mTraits)) {
        RemoveTrait(traitType);
      }
    }

    public void OnInstanceStart(GameObject instance) {
      mInstancedId = instance.GetInstanceID();
      // Replacement also runs for an empty list, so a traitless character takes the description's
      // traits once instanced. mInstancedId is already set, so each AddTrait here also applies its
      // definition before the loop below applies every trait to the instance.
      if ((mTraits.Count > 0 && (int)mTraits[0] < 100) || mTraits.Count <= 0) {
        Debug.Log("Old trait loading! replacing");
        var simpleDesc = GetComponent<CharacterDescriptionComponent>();
        if (simpleDesc != null) {
          simpleDesc.UpdateFromLoadedData(true);
          RemoveAllTraits();
          foreach (var t in simpleDesc.SimpleDescription.Traits) {
            AddTrait(t);
          }
        }
      }

      foreach (Trait.TraitType traitType in mTraits) {
        var traitDef = TraitDefinition.GetTraitDefinition(traitType);
        if (traitDef != null) {
          traitDef.ApplyToCharacterInstance(instance);
        }
      }

      RebuildInteractionsOnOthers();
    }

    private void RebuildInteractionsOnOthers() {
      // Rebuilt from scratch so that removed traits lose their interactions. The HashSet merges
      // interactions that several traits share.
      mAddedInteractionsOnOthers.Clear();
      foreach (var trait in mTraits) {
        var traitDef = TraitDefinition.GetTraitDefinition(trait);
        if (traitDef != null && traitDef.InteractionsOnOthers != null && traitDef.InteractionsOnOthers.Length > 0) {
          foreach (InteractionAssetDefinition interactionDef in traitDef.InteractionsOnOthers) {
            mAddedInteractionsOnOthers.Add(interactionDef);
          }
        }
      }
    }

    public void OnInstanceStop() {
      mInstancedId = 0;
    }

    public static bool HasTrait(GameObject instance, Trait.TraitType trait) {
      var charInst = instance.GetComponent<CharacterInstanceComponent>();
      // Expects the object to carry a CharacterInstanceComponent; only a null Traits value is
      // handled.
      TraitComponent traitComp = charInst.Traits;
      if (traitComp != null && traitComp.HasTrait(trait)) {
        return true;
      }
      return false;
    }

    public static bool HasAnyTrait(GameObject instance, Trait.TraitType[] traits) {
      // A null or empty trait array counts as no match.
      if (traits == null || traits.Length == 0) {
        return false;
      }

      var charInst = instance.GetComponent<CharacterInstanceComponent>();
      TraitComponent traitComp = charInst.Traits;
      if (traitComp != null && traitComp.HasAnyTrait(traits)) {
        return true;
      }
      return false;
    }
  }
}
