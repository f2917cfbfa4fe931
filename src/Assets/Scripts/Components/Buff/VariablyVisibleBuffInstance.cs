/*
 * Provides the base for buffs whose effects switch on and off with a condition. The subclass's
 * ShouldBeVisible is checked on add, on restore and on every periodic update. Stat modifiers and
 * particles are applied or removed only when the state changes. OnAdd and OnRestore here do not
 * call the base versions.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Service.Persistence;

	public abstract class VariablyVisibleBuffInstance : BuffInstance, IPeriodicallyUpdatedBuff
	{
		/// <summary>
		/// Starts hidden and is not persisted, so after a restore a buff that should be visible has
		/// its effects applied by the first check.
		/// </summary>
		[NotPersisted]
		protected bool mIsHidden = true;

		protected abstract bool ShouldBeVisible(PeriodicUpdateData updateData);

		public override bool IsHidden
		{
			get
			{
				return mIsHidden;
			}
		}

		public override void OnAdd()
		{
			// Builds update data from the actor's character component, with 0 for the float
			// argument, since no periodic update supplies one here.
			SetHidden(!ShouldBeVisible(new PeriodicUpdateData(Actor.GetComponent<CharacterInstanceComponent>(), 0f)));
		}

		public override void OnRestore()
		{
			SetHidden(!ShouldBeVisible(new PeriodicUpdateData(Actor.GetComponent<CharacterInstanceComponent>(), 0f)));
		}

		public void PeriodicUpdate(PeriodicUpdateData updateData)
		{
			SetHidden(!ShouldBeVisible(updateData));
		}

		private void SetHidden(bool isHidden)
		{
			// Only a change in state does any work, so repeated checks with the same result never
			// apply or remove the modifiers twice.
			if(isHidden && !mIsHidden)
			{
				RemoveStatModifiers();
				DetachParticles();
			}
			else if(!isHidden && mIsHidden)
			{
				ApplyStatModifiers();
				AttachParticles();
			}
			mIsHidden = isHidden;
		}
	}
}
