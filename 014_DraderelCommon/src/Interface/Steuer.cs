using System;
using System.Linq;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// VAT rate in percent. GetSteuer hands out the shared instances below for the known rates, so
	/// they may be compared by reference (e.g. MwSt == Steuer.Undefined).
	/// </summary>
	[Serializable]
	public class Steuer
	{
		/// <summary>No rate known; a negative rate maps to it.</summary>
		public static readonly Steuer Undefined = new Steuer(-1);
		public static readonly Steuer NoMwSt = new Steuer(0);
		public static readonly Steuer MwSt19 = new Steuer(19);
		public static readonly Steuer MwSt7 = new Steuer(7);
		public static readonly Steuer MwSt20 = new Steuer(20);
		public static readonly Steuer MwSt12 = new Steuer(12);
		public static readonly Steuer MwSt10 = new Steuer(10);
		public static readonly Steuer MwSt10P7 = new Steuer(10.7m);

		public Steuer(decimal satz)
		{
			Satz = satz;
		}

		public decimal Satz { get; private set; }

		/// <summary>
		/// The shared instance for a known rate, Undefined for a negative one, else a new rate.
		/// </summary>
		public static Steuer GetSteuer(decimal satz)
		{
			if (satz < 0)
			{
				return Undefined;
			}
			return new[] { NoMwSt, MwSt19, MwSt7, MwSt20, MwSt12, MwSt10, MwSt10P7 }.FirstOrDefault(steuer => steuer.Satz == satz) ?? new Steuer(satz);
		}

		public override string ToString()
		{
			return Satz + "%";
		}
	}
}
