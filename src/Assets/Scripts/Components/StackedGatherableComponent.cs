/*
 * Tracks how many stacks a gatherable pile holds and shows one visual per stack. The count is
 * clamped only from below by MinStacks. MaxStacks is the number of visuals, or 1 when there are
 * none, and IsAtMaxStacks compares against it. WillBeOverburdened checks the count plus the added
 * stacks against the carrier's strength.
 */
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class StackedGatherableComponent : MonoBehaviour, IPersistable
	{

		[SerializeField]
		[PersistedField]
		[ReadOnly]
		private int m_CurrentStacks = 1;
		
		public int MinStacks = 1;

		public GameObject[] StackVisuals;

		[ContextMenu("Set To Max")]
		public void SetToMaxStacks()
		{
			ChangeStacks(MaxStacks - m_CurrentStacks);
		}

		[ContextMenu("Set To Min")]
		public void SetToMinStacks()
		{
			ChangeStacks(MinStacks - m_CurrentStacks);
		}

		private void Start()
		{
			// A zero change still applies the MinStacks floor and syncs the visuals to a restored
			// count.
			ChangeStacks(0);
		}

		public void ChangeStacks(int stackChange)
		{
			// Visual i is active when i is below the count: with 3 stacks, visuals 0 to 2 show and
			// the rest hide.
			m_CurrentStacks = Mathf.Max(m_CurrentStacks + stackChange, MinStacks);

			for (int i = 0; i < StackVisuals.Length; ++i)
			{
				if (StackVisuals[i] != null)
				{
					bool activate = i < m_CurrentStacks;
					StackVisuals[i].SetActive(activate);
				}
			}

		}

		public int MaxStacks
		{
			get
			{
				if (StackVisuals == null || StackVisuals.Length == 0)
				{
					return 1;
				}
				return StackVisuals.Length;
			}
		}

		public int CurrentStacks
		{
			get
			{
				return m_CurrentStacks;
			}
		}

		public bool IsAtMaxStacks
		{
			get
			{
				return m_CurrentStacks >= MaxStacks;
			}
		}

		public bool WillBeOverburdened(GameObject carrier, int addedStacks)
		{
			// The strength stat is truncated to an int, so 2.9 strength carries 2 stacks.
			int stackCapacity = (int) carrier.GetComponent<CharacterInstanceComponent>().Stats.GetStatValue(Stats.StatType.STRENGTH);
			return (m_CurrentStacks + addedStacks) > stackCapacity;
		}
	}
}
