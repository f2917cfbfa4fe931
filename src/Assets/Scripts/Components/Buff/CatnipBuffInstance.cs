/*
 * Lets characters with the CatnipLover trait stack the buff without limit, while others use the
 * definition's cap. Re-adding at the cap swaps the buff for its ExclusiveWith buff.
 */
using Assets.Scripts.Components.CharacterDescription; using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components.Tuning;

namespace Assets.Scripts.Components.Buff
{

[PersistedClass]
public class CatnipBuffInstance : BuffInstance
{
    private int mMaxStacks = 1;

    public override int MaxStacks { get { return mMaxStacks; } }

    public override void OnAdd()
    {
        // The cap is fixed at add time, before base.OnAdd applies stats.
        if (TraitComponent.HasTrait(Actor, TraitType.CatnipLover) == true)
        {
            mMaxStacks = int.MaxValue;
        }
        else
        {
            mMaxStacks = Definition.MaxStacks;
        }
        base.OnAdd();
    }

    public override void OnReAdd()
    {
        // At the cap, this buff is removed and ExclusiveWith is added instead of extending the
        // buff.
        if (mStacks >= mMaxStacks)
        {
            BuffComponent buffComp = Actor.GetComponent<BuffComponent>();
            BuffAssetDefinition def = Definition;
            buffComp.RemoveBuff(def.AssetPath);
            buffComp.AddBuff(def.ExclusiveWith);
        }
        else
        {
            base.OnReAdd();
        }
    }
}

}
