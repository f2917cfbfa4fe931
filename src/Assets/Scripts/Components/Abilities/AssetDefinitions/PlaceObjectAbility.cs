/*
 * Places a catalog object into the town through build mode. Using the ability enters build mode
 * and starts a placer of the configured type. This asset also supplies that placer's cost and
 * visualizer through the placement interface. When placement completes, FinalizeUse settles the
 * ability; if it succeeds, every interaction on the new object marked for pushing after placement
 * is queued for the user. A profession level requirement gates learning, and the description shows
 * it next to the object's popularity bonus.
 */
using System.Text;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/Place Object", order = 1)]
    public partial class PlaceObjectAbility : CostAndProfessionGatedAbility, ObjectPlacer.IPlaceAbility
    {
        public int RequiredUserLevel;

        public CatalogInfo PlacedItemCatalog;

        public ObjectPlacer.PlacerType PlacerToCreate;

        public override bool HasBeenLearned(GameObject user)
        {
            // A profession level below RequiredUserLevel blocks learning before the base checks
            // run, and a requirement of zero turns the check off. For example, RequiredUserLevel 3
            // with profession level 2 gives false.
            if (RequiredUserLevel > 0 && user.GetComponent<CharacterInstanceComponent>().Profession.Level < RequiredUserLevel)
            {
                return false;
            }
            return base.HasBeenLearned(user);
        }

        protected override StringBuilder BuildDescription(GameObject user)
        {
            StringBuilder stringBuilder = base.BuildDescription(user);
            IPlacedObjectInstance component = PlacedItemCatalog.CanonicalInstance.GetComponent<IPlacedObjectInstance>();
            if (component != null && component.TownPopularityContribution > 0)
            {
                stringBuilder.AppendLine("\nPopularity +" + component.TownPopularityContribution);
            }
            if (RequiredUserLevel > 0 && user.GetComponent<CharacterInstanceComponent>().Profession.Level < RequiredUserLevel)
            {
                // Uses the same level test as HasBeenLearned, so the red note appears only while
                // the level requirement keeps the ability locked.
                stringBuilder.AppendLine("\n<color=#800000ff><i>requires level " + RequiredUserLevel + "</i></color>");
            }
            return stringBuilder;
        }

        public override void TryUse(GameObject user)
        {
            Services.UI.TransitionToState(StateType.IN_BUILD);
            (Services.UI.GetCurrentState() as InBuildState).StartObjectPlacement(ObjectPlacer.CreatePlacer(PlacerToCreate, PlacedItemCatalog, this, user));
        }

        public void OnPlacementFinalize(GameObject user, GameObject placedObject)
        {
            if (FinalizeUse(user))
            {
                InteractionProviderComponent interactionProvider = InteractionProviderComponent.GetInteractionProvider(placedObject);
                if (interactionProvider != null)
                {
                    InteractionData interactionData = new InteractionData(user, placedObject, Interaction.InteractionPriority.USER_DIRECTED);
                    foreach (InteractionAssetDefinition passingInteraction in interactionProvider.GetPassingInteractions(interactionData, null))
                    {
                        if (passingInteraction is IPushInteractionAfterPlacement)
                        {
                            // Holding either Shift key passes false instead of true as the second
                            // Queue argument.
                            bool key = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                            passingInteraction.Queue(interactionData, !key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overridden with an empty body, so the base class's step before cost consumption does not
        /// run for placement.
        /// </summary>
        protected override void OnUseBeforeConsumeCost(GameObject user)
        {
        }

        public AbilityCostTuning GetCost()
        {
            return Cost;
        }

        public GameObject CreateVisualizer()
        {
            // Creates the object at the origin with no parent, for use as the placement preview.
            return PlacedItemCatalog.CreateNewObject(null, Vector3.zero, Quaternion.identity, true, true);
        }
    }
}
