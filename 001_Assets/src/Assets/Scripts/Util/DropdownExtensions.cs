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
	}
}
