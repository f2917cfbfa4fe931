/*
 * Lets an object craft on its own: StartCrafting schedules an alarm for a random number of hours
 * within a range, and when it fires the object spawns the recipe's produced items at its spawn
 * slots and changes its gatherable stack count. The trigger time is saved, and on restore the
 * alarm is re-armed for that exact time with crafting visuals turned back on. Destroying the
 * object cancels a pending alarm.
 */
using System;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class SelfCraftingComponent : MonoBehaviour, IPersistable
    {
        public CraftRecipeAbility Recipe;

        public float MaxHourDifferenceFromMin;

        public LootDropsTable CraftedItems;

        public SlotComponent.SlotName[] SpawnSlots;

        public int StacksChange;

        public Animator CraftingAnimator;

        public GameObject CraftingVFX;

        [PersistedField] 
        protected long mAlarmTriggerTime = -1;

        /// <summary>
        /// Non-zero exactly while an alarm is pending, which is what IsCrafting reports.
        /// </summary>
        protected int mAlarmHandle = 0;

        public bool IsCrafting
        {
            get { return mAlarmHandle != 0; }
        }

        void OnRestore()
        {
            if (mAlarmTriggerTime != -1)
            {
                mAlarmHandle = Services.AlarmService.AddAlarmForExactTriggerTime(
                    gameObject,
                    "Self Crafting " + name,
                    mAlarmTriggerTime,
                    OnAlarm
                );
                SetCraftingVisuals(true);
            }
        }

        void SetCraftingVisuals(bool visible)
        {
            if (CraftingVFX != null)
            {
                CraftingVFX.SetActive(visible);
            }
            if (CraftingAnimator != null)
            {
                CraftingAnimator.enabled = visible;
            }
        }

        public void StartCrafting()
        {
            // The duration is a random float from HoursToCraft up to HoursToCraft plus
            // MaxHourDifferenceFromMin, e.g. 4 and 2 give between 4 and 6 hours.
            float hours = UnityEngine.Random.Range(Recipe.HoursToCraft, Recipe.HoursToCraft+MaxHourDifferenceFromMin);
            mAlarmHandle = Services.AlarmService.AddAlarm(
                gameObject,
                "Self Crafting " + name,
                hours,
                OnAlarm
            );
            mAlarmTriggerTime = Services.AlarmService.GetAlarmTriggerTime(mAlarmHandle);
            SetCraftingVisuals(true);

        }

        void OnAlarm()
        {
            // Clears the pending state before spawning, so IsCrafting is already false while the
            // items are created.
            mAlarmHandle = 0;
            mAlarmTriggerTime = -1;
            SetCraftingVisuals(false);

            //spawn items
            if (Recipe.ProducedItem != null)
            {
                int numSpawned = 0;
                SlotComponent mySlots = GetComponent<SlotComponent>();
                // Spawns at most one item per spawn slot, e.g. a ProducedCount of 3 with two
                // SpawnSlots produces two items.
                for (int idx = 0; idx < Recipe.ProducedCount; idx++)
                {
                    if (numSpawned >= SpawnSlots.Length)
                    {
                        break;
                    }
                    GameObject item = Recipe.ProducedItem.CreateNewObject(true);
                    item.transform.position = mySlots.GetSlotWorldPosition(SpawnSlots[numSpawned]);
                    item.transform.rotation = mySlots.GetSlotWorldRotation(SpawnSlots[numSpawned]);
                    numSpawned++;
                }
            }

            // The stack change is applied only if a StackedGatherableComponent is present, and it
            // can be negative.
            if (StacksChange != 0)
            {
                StackedGatherableComponent mySupply = GetComponent<StackedGatherableComponent>();
                if (mySupply != null)
                {
                    mySupply.ChangeStacks(StacksChange);
                }
            }

        }

        void OnDestroy()
        {
            // During shutdown the pending alarm is left alone.
            if (!Services.IsShuttingDown)
            {
                if (mAlarmHandle != 0)
                {
                    Services.AlarmService.CancelAlarm(mAlarmHandle);
                    mAlarmTriggerTime = -1;
                    mAlarmHandle = 0;
                }
            }
        }

    }
}
