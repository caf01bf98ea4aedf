/*
 * Typed row wrapper for tAttributShop, a link between an attribute key and a shop key, with both
 * values read through GetInt32.
 */
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TAttributShop : WawiTable
	{
		public override string TableName
		{
			get
			{
				return "tAttributShop";
			}
		}

		public override bool HasId
		{
			get
			{
				return false;
			}
		}

		public int Attribut
		{
			get
			{
				return this.GetInt32(0);
			}
			set
			{
				this[0] = value;
			}
		}

		public int Shop
		{
			get
			{
				return this.GetInt32(1);
			}
			set
			{
				this[1] = value;
			}
		}

		/// <summary>
		/// HasId is false and there is no Id member, so Attribut takes index 0 and Shop index 1,
		/// matching the property getters.
		/// </summary>
		public enum Columns
		{
			Attribut,
			Shop
		}

		public TAttributShop () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.Attribut, "kAttribut");
			RegisterColumn ((int)Columns.Shop, "kShop");
		}
	}
}
