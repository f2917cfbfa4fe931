/*
 * Defines a weapon's tuning (range type, animation events, range and base crit chance) and the
 * static combat math that resolves one attack into a dodge check, a crit check and integer damage.
 * GetAttackOutcome reads the attacker's stats through its CharacterInstanceComponent. It reads the
 * target's stats either from that component or from a bare StatisticComponent, and uses
 * GetBaseAttackValue for the raw attack. OnAttackStart and OnAttackSuccess only spawn visual
 * effects, and both aim through GetTargetPositionWithHeight. The static sAllowDodges and
 * sAllowCrits flags apply to every weapon at once.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using System;
using UnityEngine;
using UnityEngine.AI;
namespace Assets.Scripts.Components.Equipment
{
	/// <summary>
	/// Describes an object that can be used as a weapon
	/// </summary>
	public class WeaponComponent : MonoBehaviour
	{
		/// <summary>
		/// Starts as a landed, non-critical attack with zero damage, and GetAttackOutcome
		/// overwrites these fields.
		/// </summary>
		public class AttackOutcome
		{
			public bool IsCritical;
			public int DamageDone;
			public bool AttackLanded = true;
		}

		/// <summary>
		/// MELEE_SPECIAL is given the explicit value 10. It allows bumping like MELEE, but
		/// GetAttackOutcome does not let it be dodged.
		/// </summary>
		public enum WeaponRangeType
		{
			UNKNOWN,
			MELEE,
			RANGED,
			MAGIC,
			//SPECIAL RANGES
			MELEE_SPECIAL = 10,
		}

		[Serializable]
		public class WeaponTuning
		{
			public WeaponRangeType RangeType = WeaponRangeType.MELEE;
			public AnimationEventId AttackStartAnimationEventId = kDefaultAttackStartEventId;
			public AnimationEventId AttackHitAnimationEventId = kDefaultAttackHitEventId;

			[RestrictedEnum(typeof(OneShotAnimState), 1000, 1999)]
			public OneShotAnimState AttackAnimationName = kDefaultMeleeAttackAnimation;

			public float MinRange;
			public float MaxRange = kDefaultMeleeRangeMax;
			public float BaseCritChance;

			/// <summary>
			/// True for both melee kinds, while HasRangedAttackDistance covers RANGED and MAGIC, so
			/// UNKNOWN satisfies neither.
			/// </summary>
			public bool AllowBump()
			{
				return RangeType == WeaponRangeType.MELEE ||
					   RangeType == WeaponRangeType.MELEE_SPECIAL;
			}

			public bool HasRangedAttackDistance()
			{
				return RangeType == WeaponRangeType.MAGIC ||
					   RangeType == WeaponRangeType.RANGED;
			}
		}

		#region Data

		private const AnimationEventId kDefaultAttackHitEventId = AnimationEventId.WEAPON_MELEE_ATTACK_HIT;
		private const AnimationEventId kDefaultAttackStartEventId = AnimationEventId.WEAPON_MELEE_ATTACK_START;
		private const OneShotAnimState kDefaultMeleeAttackAnimation = OneShotAnimState.Attack_OneShot;

		public const float kDefaultMeleeRangeMin = 0.0f;
		public const float kDefaultMeleeRangeMax = 0.5f;

		/// <summary>
		/// A shared instance that keeps the field defaults: MELEE, range 0 to 0.5, the default
		/// melee events and animation, and no base crit chance.
		/// </summary>
		public static WeaponTuning sDefaultWeaponTuning = new WeaponTuning();
		public static bool sAllowDodges = true;
		public static bool sAllowCrits = true;
		public WeaponTuning Tuning;
		public GameObject AttackStartEffect;
		public GameObject AttackHitEffect;
		public SlotComponent.SlotName StartEffectSlot;
		public bool ParentStartEffectToWeapon;
		#endregion

		public float HitEffectTargetRadiusAddition = 0.5f;
		public float HitEffectActorHeightAddition = 0.5f;
		public float HitEffectTargetHeightOffset = 0.5f;
		public bool ShouldStartEffectLookAtTarget = true;

		public static float GetBaseAttackValue(StatisticComponent actorStatComp, bool isMagical)
		{
			if(isMagical)
			{
				// Magical attacks scale intellect by the intellect stat's FloatTuning1, while
				// physical attacks use strength unscaled.
				return actorStatComp.GetStatValue(StatType.INTELLECT) * GlobalGameData.Tuning.GetStatUIInfo(StatType.INTELLECT).FloatTuning1;
			}
			else
			{
				return actorStatComp.GetStatValue(StatType.STRENGTH);
			}
		}

		public static AttackOutcome GetAttackOutcome(WeaponComponent.WeaponTuning weaponTuning, GameObject actor, GameObject target)
		{
			AttackOutcome outcome = new AttackOutcome();

			// Only MELEE and RANGED can be dodged, so MAGIC and MELEE_SPECIAL always land.
			bool canDodge = weaponTuning.RangeType == WeaponRangeType.MELEE || weaponTuning.RangeType == WeaponRangeType.RANGED;
			if (!sAllowDodges)
			{
				canDodge = false;
			}

			//default is hit, unless it succeeds at a dodge check
			outcome.AttackLanded = true;
			outcome.IsCritical = false;

			StatisticComponent actorStats = actor.GetComponent<CharacterInstanceComponent>().Stats;
			CharacterInstanceComponent targetCharComp = target.GetComponent<CharacterInstanceComponent>();
			// A target without a CharacterInstanceComponent falls back to a StatisticComponent on
			// itself, and such targets skip the Brutish check below.
			StatisticComponent targetStats = targetCharComp != null ? targetCharComp.Stats : target.GetComponent<StatisticComponent>();

			// The luck stat's IntTuning1 turns luck into percentage points for both the target's
			// dodge and the attacker's crit; e.g. luck 5 with a multiplier of 2 gives a 10%
			// chance.
			float luckMultiplier = GlobalGameData.Tuning.GetStatUIInfo(StatType.LUCK).IntTuning1;
			if(canDodge)
			{
				//Dodge Test here 
				float successChance = targetStats.GetStatValue(StatType.LUCK) * luckMultiplier;
				//Attack failed, set damage to 0
				if(UnityEngine.Random.Range(0.0f, 100.0f) < successChance)
				{
					outcome.AttackLanded = false;
				}
			}

			//Did not get dodged, do damage calc and crit test.
			if(outcome.AttackLanded)
			{
				//Magical weapons ignore armor
				bool isMagical = weaponTuning.RangeType == WeaponRangeType.MAGIC;
				// Magic skips armor entirely.
				float armor = isMagical ? 0.0f : targetStats.GetStatValue(StatType.ARMOR);
				float attackValue = GetBaseAttackValue(actorStats, isMagical);
				float flatValue = actorStats.GetStatValue(isMagical ? StatType.MAGICAL_DAMAGE_BONUS : StatType.PHYSICAL_DAMAGE_BONUS);
				attackValue += flatValue;

				if(targetCharComp != null && TraitComponent.HasTrait(target, Trait.TraitType.Brutish))
				{
					attackValue *= GlobalTraitTuning.sInstance.Brutish_DamageMultiplier;
				}


				if (sAllowCrits)
				{
					//Check for crit
					float critChance = isMagical ? -1 : actorStats.GetStatValue(StatType.LUCK) * luckMultiplier + weaponTuning.BaseCritChance;
					//Crit
					if (UnityEngine.Random.Range(0.0f, 100.0f) <= critChance)
					{
						outcome.IsCritical = true;
						// The crit doubles the attack before armor is subtracted; e.g. strength 10
						// plus a flat bonus of 2 gives 12, a crit makes it 24, and armor 5 leaves
						// 19 damage.
						attackValue *= 2.0f;
					}
				}

				// Without a crit the same numbers give 12 - 5 = 7, and armor above the attack
				// value clamps the result to 0 below.
				float attackDamage = attackValue - armor;

				if(attackDamage < 0.0f)
				{
					attackDamage = 0.0f; //Attacks cant heal lol
				}

				BuffComponent targetBuffs = target.GetComponent<BuffComponent>();
				// Damage immunity zeroes the damage, but AttackLanded stays true.
				if(targetBuffs != null && targetBuffs.HasImmunity(Buff.BuffGrantedImmunities.DAMAGE))
				{
					attackDamage = 0.0f;
				}

				// The cast truncates toward zero, so 7.9 becomes 7.
				outcome.DamageDone = (int)attackDamage;
			}


			return outcome;
		}

		public void OnAttackStart(GameObject actor, GameObject target)
		{
			if (AttackStartEffect != null)
			{
				GameObject effect = Instantiate(AttackStartEffect);
				// With a slot set, the effect is placed at that slot on this weapon's
				// SlotComponent. Otherwise it takes the actor's position and rotation.
				if(StartEffectSlot != SlotComponent.SlotName.UNKNOWN)
				{
					SlotComponent slot = gameObject.GetComponent<SlotComponent>();
					effect.transform.position = slot.GetSlotWorldPosition(StartEffectSlot);
					effect.transform.rotation = slot.GetSlotWorldRotation(StartEffectSlot);
				}
				else
				{
					effect.transform.position = actor.transform.position;
					effect.transform.rotation = actor.transform.rotation;
				}

				//Optionally parent the effect object so it moves with the weapon
				//Only makes sense if slot is used
				if (ParentStartEffectToWeapon)
				{
					effect.transform.SetParent(transform);
				}

				if(ShouldStartEffectLookAtTarget)
				{
					Vector3 targetPos = GetTargetPositionWithHeight(target);
					effect.transform.LookAt(targetPos);
				}
			}
		}

		private Vector3 GetTargetPositionWithHeight(GameObject target)
		{
			//Get target height
			Vector3 targetPos = target.transform.position;
			// The aim point is raised by HitEffectTargetHeightOffset, plus half the agent height
			// when the target has a NavMeshAgent; e.g. 0.5 + 2/2 puts it 1.5 above the target's
			// position.
			targetPos.y += HitEffectTargetHeightOffset; //Raise target pos up
			NavMeshAgent targetAgent = target.GetComponent<UnityEngine.AI.NavMeshAgent>();
			if (targetAgent != null)
			{
				//raise from center of character
				targetPos.y += (targetAgent.height / 2.0f);
			}
			return targetPos;
		}

		public void OnAttackSuccess(GameObject actor, GameObject target)
		{
			if (AttackHitEffect != null)
			{
				Vector3 targetPos = GetTargetPositionWithHeight(target);

				//Get actor position with height 
				Vector3 actorPosition = actor.transform.position;
				NavMeshAgent actorAgent = actor.GetComponent<UnityEngine.AI.NavMeshAgent>();
				if (actorAgent != null)
				{
					//raise from center of character
					actorPosition.y += actorAgent.height + HitEffectActorHeightAddition;
				}

				//Get target effect hit radius
				float targetRadius = 0.5f;
				NavMeshAgent targetAgent = target.GetComponent<UnityEngine.AI.NavMeshAgent>();
				if (targetAgent != null)
				{
					// A target without an agent keeps the 0.5 default radius, and the radius
					// addition is not applied to it.
					targetRadius = targetAgent.radius + HitEffectTargetRadiusAddition;
				}

				// The direction points from the target toward the actor, so the hit effect sits on
				// the near side of the target at that radius. The effect is parented to the
				// target.
				Vector3 dirToTarget = (actorPosition - targetPos).normalized;
				//Match radius of target
				Vector3 pos = targetPos + (dirToTarget * targetRadius); 

				GameObject effect = Instantiate(AttackHitEffect, pos, Quaternion.identity, target.transform);
			}
		}
	}
}
