/*
 * Has an actor start a SelfCraftingComponent on its target after paying CraftAbility's cost. The
 * actor routes to one of RoutingSlots, or only turns to face the target when none are set, and
 * then plays AnimState. It then consumes the cost, starts crafting, applies motive changes and
 * grants one unit of experience.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities.AssetDefinitions;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class StockSelfCrafter : InteractionAssetDefinition
  {
    public OneShotAnimState AnimState = OneShotAnimState.Fiddle;
    public CraftRecipeAbility CraftAbility;
    public SlotComponent.SlotName[] RoutingSlots;

    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new StockSelfCrafter.StockSelfCrafterInteraction();
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous = false)
    {
      SelfCraftingComponent component = target.GetComponent<SelfCraftingComponent>();
      // Available only when the target can self-craft, is not already crafting, and the ability's
      // costs are currently met.
      if ((UnityEngine.Object) component == (UnityEngine.Object) null || component.IsCrafting || !this.CraftAbility.Cost.AreCostsMet())
        return false;
      return true;
    }

    private class StockSelfCrafterInteraction : Interaction
    {
      public override IEnumerator Run()
      {
        StockSelfCrafter def = this.Definition as StockSelfCrafter;
        if (def.RoutingSlots != null && def.RoutingSlots.Length != 0)
          yield return (object) this.RouteToSlot(this.Target, def.RoutingSlots);
        else
          yield return (object) this.RouteTurnToFace(this.Target);
        SelfCraftingComponent selfCrafting = Target.GetComponent<SelfCraftingComponent>();
        if (!this.HasAnyExitReason && !selfCrafting.IsCrafting)
        {
          yield return (object) this.PlayAnimation(def.AnimState);
          // IsCrafting is checked again after routing and after the animation because the target's
          // state can change meanwhile. The cost is consumed only once both checks pass, and
          // nothing starts if ConsumeCost fails.
          if (!this.HasAnyExitReason && !selfCrafting.IsCrafting)
          {
            if (def.CraftAbility.Cost.ConsumeCost())
            {
              selfCrafting.StartCrafting();
              this.ApplyMotiveChanges();
              this.GrantActorExperience(1f);
              yield break;
            }
          }
        }
      }
    }
  }
}
