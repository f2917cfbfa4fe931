/*
 * Tracks named cooldowns on a GameObject, each backed by an alarm from the alarm service that
 * removes the entry and raises a cooldowns-changed event when it fires. Only the key and the
 * absolute trigger time are saved; on restore each cooldown schedules a fresh alarm for that exact
 * time, so remaining time survives a reload. The static helpers read expiry and remaining ticks
 * from any GameObject and return 0 when it has no tracker.
 */
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class CooldownTrackerComponent : MonoBehaviour, IPersistable
    {
        [PersistedField]
        private Dictionary<string, CooldownData> mCooldowns = null;

        [PersistedClass]
        class CooldownData
        {
            public string Key;
            public long AlarmTriggerTime = -1;
            /// <summary>
            /// Alarm handles are not saved because a fresh alarm and handle are created on restore.
            /// </summary>
            [NotPersisted] public int AlarmHandle = 0;
            [NotPersisted] CooldownTrackerComponent mOwner;

            public CooldownData(CooldownTrackerComponent owner, string key, float hours)
            {
                mOwner = owner;
                Key = key;
                AlarmHandle = Services.AlarmService.AddAlarm(owner.gameObject, "Cooldown alarm "+ Key, hours, AlarmCallback);
                AlarmTriggerTime = Services.AlarmService.GetAlarmTriggerTime(AlarmHandle);
          }

            public void OnRestore(CooldownTrackerComponent owner)
            {
                mOwner = owner;
                AlarmHandle = Services.AlarmService.AddAlarmForExactTriggerTime(owner.gameObject, "Cooldown alarm " + Key, AlarmTriggerTime, AlarmCallback);
            }

            public void AlarmCallback()
            {
                // Clearing the handle first means the OnRemoved call made through
                // OnCooldownExpired does not cancel an alarm that has already fired.
                AlarmHandle = 0;
                AlarmTriggerTime = -1;
                if (mOwner != null)
                {
                    mOwner.OnCooldownExpired(Key);
                }
            }

            public void OnRemoved()
            {
                if (AlarmHandle != 0)
                {
                    Services.AlarmService.CancelAlarm(AlarmHandle);
                }
            }
        }
 
        private void OnCooldownExpired(string key)
        {
            CooldownData data;
            if (mCooldowns != null && mCooldowns.TryGetValue(key, out data))
            {
                data.OnRemoved();
                mCooldowns.Remove(key);
                Services.EventsManager.TriggerEvent(GlobalEventType.kCooldownsChanged, null, gameObject.GetInstanceID());
            }
        }

        /// <summary>
        /// Re-links every saved cooldown to this tracker and re-arms its alarm for the saved
        /// trigger time.
        /// </summary>
        private void OnRestore()
        {
            if (mCooldowns != null)
            {
                foreach (CooldownData data in mCooldowns.Values)
                {
                    data.OnRestore(this);

                }
            }
        }

        /// <summary>
        /// Adding a key that already exists cancels its old alarm and restarts the cooldown with
        /// the new duration.
        /// </summary>
        public void AddCooldown(string key, float hours)
        {
            if (mCooldowns == null)
            {
                mCooldowns = new Dictionary<string, CooldownData>();

            } else
            {
                CooldownData foundData;
                if(mCooldowns.TryGetValue(key, out foundData))
                {
                    foundData.OnRemoved();
                    mCooldowns.Remove(key);
                }
            }
            CooldownData data = new CooldownData(this, key, hours);
            mCooldowns[key] = data;
            Services.EventsManager.TriggerEvent(GlobalEventType.kCooldownsChanged, null, gameObject.GetInstanceID());
        }

        /// <summary>
        /// Returns 0 when the key has no active cooldown.
        /// </summary>
        public long GetCooldownExpireTime(string key)
        {
            CooldownData data;
            if (mCooldowns != null && mCooldowns.TryGetValue(key, out data))
            {
                return data.AlarmTriggerTime;
            }
            return 0;
        }

        /// <summary>
        /// Remaining ticks are the expiry time minus the alarm service's last update tick, e.g.
        /// expiry 5000 at tick 3000 gives 2000; a key with no active cooldown gives 0 minus the
        /// current tick.
        /// </summary>
        public static long GetCooldownRemainingTicks(GameObject actor, string key)
        {
            CooldownTrackerComponent cooldown = actor.GetComponent<CooldownTrackerComponent>();
            if (cooldown == null)
            {
                return 0;
            }
            return cooldown.GetCooldownExpireTime(key) - Services.AlarmService.LastUpdateTimeTicks;
        }

        public static long GetCooldownExpireTime(GameObject actor, string key)
        {
            CooldownTrackerComponent cooldown = actor.GetComponent<CooldownTrackerComponent>();
            if (cooldown == null)
            {
                return 0;
            }
            return cooldown.GetCooldownExpireTime(key);
        }
    }
}
