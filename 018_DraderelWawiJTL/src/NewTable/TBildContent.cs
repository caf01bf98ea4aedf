/*
 * Row wrapper for tBild that exposes the image and its preview as byte arrays at indexes 1 and 2,
 * with kBild at index 0.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
	/// <summary>
	/// Bild und Vorschaubild einer Grafik
	/// </summary>
	public sealed class TBildContent : WawiTable
	{
		public override string TableName
		{
			get
			{
				return "tBild";
			}
		}

		/// <summary>
		/// The getter casts the stored object directly, so a null value yields a null array.
		/// </summary>
		public byte[] Bild
		{
			get
			{
				return (byte[]) this[1];
			}
			set
			{
				this[1] = value;
			}
		}

		public byte[] VorschauBild
		{
			get
			{
				return (byte[]) this[2];
			}
			set
			{
				this[2] = value;
			}
		}

		public enum Columns
		{
			Id,
			Bild,
			VorschauBild
		}

		public TBildContent () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.Id, "kBild");
			RegisterColumn ((int)Columns.Bild, "bBild");
			RegisterColumn ((int)Columns.VorschauBild, "bVorschauBild");
		}
	}
}
