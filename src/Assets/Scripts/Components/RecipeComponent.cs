/*
 * Holds inspector-set recipe data: the ability it teaches, an array of ProfessionIntPair
 * requirements, and the learning time in minutes, defaulting to ten.
 */
using System;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Components
{
    public class RecipeComponent : MonoBehaviour
    {
        public AbilityAssetDefinition TaughtAbility;
        public ProfessionIntPair[] ProfessionRequirements;
        public int MinutesToLearn = 10;
    }
}
