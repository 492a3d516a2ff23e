using System.Collections.Generic;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	public static class DropdownExtensions
	{
		/// <summary>Adds an option showing the text.</summary>
		public static void AddOption(this List<Dropdown.OptionData> options, string text)
		{
			options.Add(new Dropdown.OptionData(text));
		}

		/// <summary>Selects the option showing the text; the value stays if none does.</summary>
		public static void SetValue(this Dropdown dropdown, string text)
		{
			int index = dropdown.options.FindIndex(option => option.text == text);
			if (index >= 0)
			{
				dropdown.value = index;
			}
		}
	}
}
