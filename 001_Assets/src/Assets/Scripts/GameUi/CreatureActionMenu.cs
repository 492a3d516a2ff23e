using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The buttons beside a creature, one for each ability its controller can activate now. Init shows them (the creature is
	/// ActiveCreature only if it has one); a click, or a drag from the creature that ends on a button, activates that
	/// ability; Disable takes them away.
	/// </summary>
	[PrefabSingleton("CreatureActionMenu", true, PrefabSingletonLocation.SceneSingleton)]
	public class CreatureActionMenu : SceneSingleton<CreatureActionMenu>
	{
		/// <summary>What each button is made from; a plain button when none.</summary>
		public ProxyButton AbilityButtonPrefab;
		/// <summary>Where the buttons stand from the creature.</summary>
		public Vector3 Offset = new Vector3(0f, 0.5f, 0f);
		/// <summary>Between two buttons.</summary>
		public Vector3 Spacing = new Vector3(0f, -0.3f, 0f);

		private readonly List<ProxyButton> buttons = new List<ProxyButton>();
		private int hoveredButton = -1;

		public Creature ActiveCreature { get; private set; }

		public void Init(Creature creature)
		{
			Disable();
			if (creature == null || !creature.CanActivateAnyAbilities(false, true))
			{
				return;
			}
			Player player = creature.Controller;
			SCardAbility[] abilities = creature.Abilities.GetAbilities(creature.CardData);
			for (int i = 0; i < abilities.Length; i++)
			{
				if (creature.CanActivateAbility(player, abilities[i], i, false))
				{
					addButton(creature, player, abilities[i], i);
				}
			}
			if (buttons.Count > 0)
			{
				ActiveCreature = creature;
				transform.position = creature.transform.position + Offset;
				gameObject.SetActive(true);
			}
		}

		/// <summary>The creature's drag ended: the ability whose button it ended on is activated; the menu goes.</summary>
		public void OnEndDrag()
		{
			int index = hoveredButton;
			if (ActiveCreature != null && buttons.IsValidIdx(index))
			{
				buttons[index].Instance.Click();
			}
			Disable();
		}

		public void Disable()
		{
			foreach (ProxyButton button in buttons)
			{
				if (button != null)
				{
					Destroy(button.gameObject);
				}
			}
			buttons.Clear();
			hoveredButton = -1;
			ActiveCreature = null;
		}

		private void addButton(Creature creature, Player player, SCardAbility ability, int abilityIndex)
		{
			ProxyButton button = AbilityButtonPrefab != null ? Instantiate(AbilityButtonPrefab, transform, false) : new GameObject("AbilityButton").AddComponent<ProxyButton>();
			button.transform.SetParent(transform, false);
			button.transform.localPosition = Spacing * buttons.Count;
			button.Text = ability.Data.name;
			int buttonIndex = buttons.Count;
			button.Instance.SetPointerEnterAction(data => hoveredButton = buttonIndex);
			button.Instance.SetPointerExitAction(data =>
			{
				if (hoveredButton == buttonIndex)
				{
					hoveredButton = -1;
				}
			});
			button.SetButtonClickHandler(() =>
			{
				ModalStates.Instance.Clear(ModalState.CreatureActionMenu);
				creature.ActivateAbilityFromUi(player, ability, abilityIndex);
			});
			buttons.Add(button);
		}
	}
}
