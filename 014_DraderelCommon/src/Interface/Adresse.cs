/*
 * Holds a postal address as plain settable fields. It is marked Serializable, and ToString renders
 * the address as one line of text.
 */
using System;
using System.Text;

using Draderel.Common;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class Adresse
	{
		public string Straße { get; set; }
		public string Hausnummer { get; set; }
		public string Anmerkung { get; set; }
		public string Ort { get; set; }
		public string PLZ { get; set; }
		public string Bundesland { get; set; }
		public Land Land { get; set; }

		/// <summary>
		/// Builds the text as "Straße Hausnummer in PLZ Ort (Land)". Null or empty fields add
		/// nothing, but their separating spaces stay, so a blank address yields "  in   ()". Land
		/// is appended through its own ToString.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append(Straße);
			stringBuilder.Append(' ');
			stringBuilder.Append(Hausnummer);
			stringBuilder.Append(' ');
			stringBuilder.Append("in");
			stringBuilder.Append(' ');
			stringBuilder.Append(PLZ);
			stringBuilder.Append(' ');
			stringBuilder.Append(Ort);
			stringBuilder.Append(' ');
			stringBuilder.Append('(');
			stringBuilder.Append(Land);
			stringBuilder.Append(')');

			return stringBuilder.ToString();
		}
	}
}
