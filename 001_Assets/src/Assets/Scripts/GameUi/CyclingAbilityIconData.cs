using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The cycling icon of an ability (or keyword) that has an icon: one per ability, so that a creature's icons can be
	/// compared between updates; shown after the energy icon, in the order of the abilities' GUIDs.
	/// </summary>
	public class CyclingAbilityIconData : ICyclingIconData
	{
		private const ulong FirstSortOrder = 4;

		private static readonly Dictionary<GUID, CyclingAbilityIconData> byAbility = new Dictionary<GUID, CyclingAbilityIconData>();

		private readonly CardAbilityData data;

		private CyclingAbilityIconData(CardAbilityData data)
		{
			this.data = data;
		}

		/// <summary>The icon of the ability; null if the ability has none.</summary>
		public static ICyclingIconData Get(CardAbilityData data)
		{
			if (data == null || string.IsNullOrEmpty(data.iconName))
			{
				return null;
			}
			CyclingAbilityIconData icon;
			if (!byAbility.TryGetValue(data.guid, out icon))
			{
				icon = new CyclingAbilityIconData(data);
				byAbility.Add(data.guid, icon);
			}
			return icon;
		}

		public string AnimationNameBase { get { return data.iconName; } }

		public ulong SortOrder { get { return FirstSortOrder + data.guid.value; } }
	}
}
