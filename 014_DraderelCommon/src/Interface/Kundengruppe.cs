using System;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Customer group of the Wawi.
	/// </summary>
	[Serializable]
	public class Kundengruppe : WawiObject
	{
		public string Name { get; set; }
	}
}
