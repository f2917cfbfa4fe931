/*
 * Builds a fixed pool of ability buttons once and fills them with the abilities of either one user
 * or a selected group, hiding the whole grid when there is nothing to show. For a group, it shows
 * only abilities flagged AvailableInGroup that every member offers, sorted, with the first member
 * as their user. Buttons past the last shown ability are cleared. After each setup, and whenever
 * an inventory or cooldown event arrives, every button rechecks its availability. Clicks return
 * through OnAbilityClicked, which uses the ability only if CanBeUsed passes.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets.Abilities
{
	[DisallowMultipleComponent]
	public class AbilitiesGrid : MonoBehaviour, IGlobalEventHandler
	{
		/// <summary>
		/// Sets both the number of buttons Awake creates and the cap on abilities shown;
		/// SetupButtons indexes mButtons up to this value, so it assumes the pool holds that many
		/// entries.
		/// </summary>
		public int MaxVisibleButtons = 9;

		public AbilityButton ButtonPrefab;
		public Transform ButtonContainer;

		/// <summary>
		/// Filled once in Awake and reused for every later Show call; the shown code only sets up
		/// or clears buttons and never removes them.
		/// </summary>
		protected List<AbilityButton> mButtons = new List<AbilityButton>();
		
		void Awake()
		{
			for (int i = 0; i < MaxVisibleButtons; i++)
			{
				AbilityButton newButton = Instantiate(ButtonPrefab, ButtonContainer);
				mButtons.Add(newButton);
				newButton.SetOwner(this);
				// Each new button starts cleared, so the grid looks empty until a Show call runs
				// SetupButtons.
				newButton.Clear();
			}
		}

		virtual protected void Start()
		{
			// Both events lead to the same OnEvent handler, which ignores the event type and only
			// refreshes availability.
			Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, gameObject);
			Services.EventsManager.AddListener(GlobalEventType.kCooldownsChanged, gameObject);
		}

		[ContextMenu("Debug Add Buttons")]
		void DebugAddButtons()
		{
			// Running Awake again adds another MaxVisibleButtons buttons to both the container and
			// mButtons.
			Awake();
		}

		public void ShowGroupAbilities(List<GameObject> group)
		{
			Dictionary<AbilityAssetDefinition, int> groupDict = new Dictionary<AbilityAssetDefinition, int>();

			// Counts how many entries name each group-usable ability across members, looking up
			// the abilities first on AbilitiesComponent and then on
			// CharacterInstanceComponent.Abilities.
			foreach (GameObject i in group)
			{
				var abilities = i.GetComponent<AbilitiesComponent>();
				if (abilities == null)
				{
					CharacterInstanceComponent characterComp = i.GetComponent<CharacterInstanceComponent>();
					if (characterComp != null)
					{
						abilities = characterComp.Abilities;
					}
				}

				if (abilities != null)
				{
					foreach (AbilityAssetDefinition ability in abilities.GetAvailableAbilities())
					{
						if (ability.AvailableInGroup)
						{
							if (!groupDict.ContainsKey(ability))
							{
								groupDict[ability] = 1;
							}
							else
							{
								groupDict[ability] = groupDict[ability] + 1;
							}
						}
					}
				}	
			}

			List<AbilityAssetDefinition> availableAbilities = new List<AbilityAssetDefinition>();
			int groupCount = group.Count;
			foreach (KeyValuePair<AbilityAssetDefinition, int> item in groupDict)
			{
				// An ability is kept only if its count reaches the group size; with 3 members, an
				// ability counted 3 times is shown and one counted 2 times is dropped. An empty
				// group yields no abilities, so the grid hides.
				if (item.Value >= groupCount)
					availableAbilities.Add(item.Key);
			}
			
			if (availableAbilities.Count >0)
			{
				// Uses the default comparer of AbilityAssetDefinition, so the displayed order
				// depends on that type's comparison.
				availableAbilities.Sort();
				
				gameObject.SetActive(true);
				// Every button acts for group[0] only, so both availability checks and clicks use
				// the first member on behalf of the group.
				SetupButtons(availableAbilities, group[0]);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A null user, or one without abilities on either component, hides the grid and leaves the
		/// buttons unchanged.
		/// </summary>
		public virtual void ShowAbilities(GameObject abilityUser)
		{
			if (abilityUser == null)
			{
				gameObject.SetActive(false);
				return;
			}

			var abilities = abilityUser.GetComponent<AbilitiesComponent>();

			if (abilities == null)
			{
				CharacterInstanceComponent characterComp = abilityUser.GetComponent<CharacterInstanceComponent>();
				if (characterComp != null)
				{
					abilities = characterComp.Abilities;
				}
			}

			if (abilities == null)
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);
			SetupButtons(abilities.GetAvailableAbilities(), abilityUser);
		}

		private void SetupButtons(IEnumerable<AbilityAssetDefinition> abilities, GameObject abilityUser)
		{
			int count = 0;
			// With 12 abilities and a cap of 9, only the first 9 get buttons; with 4, buttons 4 to
			// 8 are cleared by the loop below.
			foreach (var ability in abilities)
			{
				if (count >= MaxVisibleButtons)
					break;
				
				mButtons[count].Setup(ability, abilityUser);
				count++;
			}

			//Clear out unused buttons.
			for (int i = count; i < MaxVisibleButtons; ++i)
			{
				mButtons[i].Clear();
			}
			UpdateAbilities();
		}

		protected void UpdateAbilities()
		{
			foreach (AbilityButton ability in mButtons)
			{
				ability.UpdateAvailability();
			}
		}

		//
		// IGlobalEventHandler members
		//
		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			UpdateAbilities();
		}

		public virtual void OnAbilityClicked(AbilityButton clickedButton, AbilityAssetDefinition ability, GameObject user)
		{
			if (ability.CanBeUsed(user))
				ability.TryUse(user);
		}
	}
}
