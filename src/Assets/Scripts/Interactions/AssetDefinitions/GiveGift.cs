/*
 * Gives another character a gift, paid for in gold. The definition's Test requires enough gold, at
 * least one placed copy of RequiredPlacedItem when one is set, at least one relationship for the
 * actor, and one of OnlyAllowedTraits when that list is non-empty. Run then turns the actor to
 * face the target and picks a receiver. It draws a weighted-random gift and spawns the gift
 * object, then charges gold and records who gave what to whom. Finally the actor carries the
 * object, and Continuation is pushed with the gift as its target.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.HelperClasses;
using System;
using Assets.Scripts.Components.Trait;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GiveGift : InteractionAssetDefinition
    {
        public CatalogInfo RequiredPlacedItem;
        public int GoldCost;
        public CatalogInfo GiftCatalogInfo;
        public CatalogDataIntPair[] PossibleGifts;
        public InteractionAssetDefinition Continuation;
        public TraitType[] OnlyAllowedTraits;

        protected override Interaction CreateInteractionInstance()
        {
            return new GiveGiftInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            if (Services.InventoryManager.GetCount(InventoryItemType.GOLD) < GoldCost)
                return false;

            if (RequiredPlacedItem != null && Services.Town.GetPlacedObjectCount(RequiredPlacedItem.AssetPath) <= 0)
            {
                return false;
            }

            CharacterInstanceComponent charInstance = actor.GetComponent<CharacterInstanceComponent>();
            if (charInstance == null || charInstance.Relationships == null || charInstance.Relationships.RelationshipCount <= 0)
                return false;

            if (OnlyAllowedTraits != null && OnlyAllowedTraits.Length > 0 && !TraitComponent.HasAnyTrait(actor, OnlyAllowedTraits))
                return false;

            return true;
        }

        public class GiveGiftInteraction : Interaction
        {
            /// <summary>
            /// Empty means no receiver was preset, so Run picks the actor's highest-valued
            /// relationship partner.
            /// </summary>
            public System.Guid GiftReceiver = System.Guid.Empty;

            public override System.Collections.IEnumerator Run()
            {
                yield return RouteTurnToFace(Target);

                // Stops before anything is spawned or paid for if turning to face the target ended
                // the interaction.
                if (HasAnyExitReason)
                    yield break;

                GiveGift def = Definition as GiveGift;

                System.Guid actorGuid = mActorCharacterInstance.Description.GuidId;
                if(GiftReceiver == System.Guid.Empty)
                {
                    Relationship bestRel = null;
                    foreach(Relationship rel in mActorCharacterInstance.Relationships.GetRelationships())
                    {
                        // The strict comparison keeps the earlier relationship on ties, so of two
                        // at value 5 the first one listed wins.
                        if(bestRel == null || rel.RelValue > bestRel.RelValue)
                        {
                            bestRel = rel;
                        }
                    }

                    if(bestRel != null)
                    {
                        // A relationship stores both parties; whichever side is not the actor
                        // becomes the receiver.
                        GiftReceiver = bestRel.CharacterB;
                        if (GiftReceiver == actorGuid)
                            GiftReceiver = bestRel.CharacterA;
                    }
                }

                WeightedRandomSelector selector = new WeightedRandomSelector();
                foreach (CatalogDataIntPair data in def.PossibleGifts)
                {
                    bool addToSelector = true;
                    if (data.CatalogInfo is EquipmentCatalogInfo eqCatalogInfo)
                    {
                        CharacterDescriptionComponent desc = Services.CharacterManager.GetCharacterDescription(GiftReceiver);
                        // If no description is found for the receiver, equipment gifts are kept
                        // rather than filtered out.
                        if(desc != null) {
                            addToSelector = desc.GetComponent<EquipmentHolderComponent>().CanEquip(eqCatalogInfo);
                        }
                    }

                    if(addToSelector)
                        selector.AddWeightedOption(data, data.Value);
                }

                CatalogDataIntPair catData = selector.ChooseWeightedRandom() as CatalogDataIntPair;
                // A null pick, or one that is not a CatalogDataIntPair, fails the run before any
                // object is created or gold spent.
                if(catData == null)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                // This spawns the gift container from GiftCatalogInfo; the chosen catalog item is
                // only stored in it by SetGiftData below.
                GameObject giftObject = def.GiftCatalogInfo.CreateNewObject(true);
                if(giftObject == null)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }
                // Gold is taken only after the object exists, and the object is destroyed if
                // payment fails so no unpaid gift remains.
                if(!Services.InventoryManager.RemoveItemType(InventoryItemType.GOLD, def.GoldCost))
                {
                    UnityEngine.Object.Destroy(giftObject);
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }
                giftObject.GetComponent<GiftComponent>().SetGiftData(actorGuid, GiftReceiver, catData.CatalogInfo);

                CarryPosture.PickUpCarryTarget(Actor, giftObject);

                // The continuation targets the carried gift object and inherits this interaction's
                // priority.
                TryPushAsContinuation(def.Continuation, giftObject, Data.Priority);
            }
        }
    }
}
