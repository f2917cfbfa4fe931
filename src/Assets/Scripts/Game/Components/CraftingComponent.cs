/*
 * Records which recipe a crafting station is working on and how much progress has been
 * accumulated, both saved with the game. At Start it also adds each allowed recipe to the town as
 * an ability.
 */
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class CraftingComponent : MonoBehaviour, IPersistable
    {
        public CraftRecipeAbility[] AllowedRecipes;

        [PersistedField] 
        private float mCurrentProgress = 0;

        [PersistedField] private CraftRecipeAbility mCurrentlyCraftingRecipe;

        public float CurrentProgress => mCurrentProgress;

        public CraftRecipeAbility CurrentlyCrafting => mCurrentlyCraftingRecipe;

        void Start()
        {
            if (AllowedRecipes != null)
            {
                foreach (var ability in AllowedRecipes)
                {
                    Services.Town.AddAbility(ability);
                }
            }
        }

        /// <summary>
        /// Starting a recipe always resets progress to zero, replacing any recipe already in
        /// progress.
        /// </summary>
        public void StartCrafting(CraftRecipeAbility currentlyCrafting)
        {
            mCurrentlyCraftingRecipe = currentlyCrafting;
            mCurrentProgress = 0;
        }

        /// <summary>
        /// Adds the given amount to the running total without checking it against the recipe.
        /// </summary>
        public void IncrementProgress(float progressMins)
        {
            mCurrentProgress += progressMins;
        }

        public void ClearCrafting()
        {
            mCurrentlyCraftingRecipe = null;
            mCurrentProgress = 0;
        }
    }
}
