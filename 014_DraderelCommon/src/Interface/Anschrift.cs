/*
 * Holds a contact: company, name, gender, phone numbers, email, tax id and a nested Adresse. It is
 * Serializable, and ToString renders a short single-line summary of the person.
 */
using System;
using System.Text;

using Draderel.Common;
using Draderel.Common.Enums;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class Anschrift
	{
		public string Firma { get; set; }
		public string FirmenZusatz { get; set; }
		public string Titel { get; set; }
		public string Anrede { get; set; }
		public string Vorname { get; set; }
		public string Nachname { get; set; }
		public Geschlecht Geschlecht { get; set; }
		public string Zhd { get; set; }
		public string Telefon { get; set; }
		public string Mobil { get; set; }
		public string Fax { get; set; }
		public string Email { get; set; }
		public Adresse Adresse { get; set; }
		public string UStId { get; set; }

		/// <summary>
		/// The company, title, mobile, fax and UStId fields are left out. No space is written
		/// between Nachname and the opening parenthesis, so the output looks like "Herr Max
		/// Muster(…) phone mail address". The enum and the Adresse are appended through their
		/// ToString, and a null Adresse adds nothing.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append(Anrede);
			stringBuilder.Append(' ');
			stringBuilder.Append(Vorname);
			stringBuilder.Append(' ');
			stringBuilder.Append(Nachname);
			stringBuilder.Append('(');
			stringBuilder.Append(Geschlecht);
			stringBuilder.Append(')');
			stringBuilder.Append(' ');
			stringBuilder.Append(Telefon);
			stringBuilder.Append(' ');
			stringBuilder.Append(Email);
			stringBuilder.Append(' ');
			stringBuilder.Append(Adresse);

			return stringBuilder.ToString();
		}
	}
}
