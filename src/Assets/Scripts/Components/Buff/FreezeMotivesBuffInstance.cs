/*
 * Implements a buff that freezes every motive listed in its definition's MotiveChangeOnAdd while
 * it is active and unfreezes those same motives on removal. The freeze is applied again on
 * restore. Actors without a motive component, and definitions with no list, are left untouched.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Motives;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class FreezeMotivesBuffInstance : BuffInstance
	{
		private void FreezeModifiedMotives()
		{
			MotiveComponent mot = Actor.GetComponent<MotiveComponent>();
			if(mot != null)
			{
				BuffAssetDefinition asset = Definition;
				if(asset.MotiveChangeOnAdd != null)
				{
					foreach(var motPair in asset.MotiveChangeOnAdd)
					{
						mot.FreezeMotive(motPair.Motive, true);
					}
				}
			}
		}

		public override void OnAdd()
		{
			base.OnAdd();
			FreezeModifiedMotives();
		}

		public override void OnRestore()
		{
			FreezeModifiedMotives();
			base.OnRestore();
		}

		public override void OnRemove()
		{
			MotiveComponent mot = Actor.GetComponent<MotiveComponent>();
			if(mot != null)
			{
				BuffAssetDefinition asset = Definition;
				if(asset.MotiveChangeOnAdd != null)
				{
					foreach(var motPair in asset.MotiveChangeOnAdd)
					{
						mot.UnFreezeMotive(motPair.Motive);
					}
				}
			}
			base.OnRemove();
		}
	}
}
