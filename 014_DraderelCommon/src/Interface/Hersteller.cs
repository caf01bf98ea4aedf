using System;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Manufacturer of an article.
	/// </summary>
	[Serializable]
	public class Hersteller : WawiObject
	{
		public Hersteller()
		{
		}

		public Hersteller(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
		public string Homepage { get; set; }
		public string Beschreibung { get; set; }

		public override string ToString()
		{
			return Name ?? base.ToString();
		}
	}
}
