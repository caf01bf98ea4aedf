using System.Collections.Generic;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// One variable of <see cref="Access" />: its value and how the settings UI shows it.
	/// </summary>
	public class Var
	{
		public string Value { get; set; }

		public GUIType Type { get; set; }

		/// <summary>
		/// The choices, when Type is a dropdown.
		/// </summary>
		public IEnumerable<string> DropdownValues { get; set; }
	}
}
