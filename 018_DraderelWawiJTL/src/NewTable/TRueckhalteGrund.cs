/*
 * Maps tRueckhalteGrund, named hold reasons with two integer-coded flags. GetOrCreate finds a
 * reason by name or inserts a new one.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TRueckhalteGrund : WawiTable
	{
		public override bool AutoIncrement
		{
			get
			{
				return true;
			}
		}

		public override string TableName
		{
			get
			{
				return "tRueckhalteGrund";
			}
		}

		public string Name
		{
			get
			{
				return (string) this[1];
			}
			set
			{
				// Names are cut to 30 characters with Points.None, the same cut GetOrCreate
				// applies before its lookup.
				this[1] = TextUtils.Cut (value, 30, Points.None, true);
			}
		}

		public bool Zusammenfassbar
		{
			get
			{
				// The flag is stored as an integer and converted through DecodeIntBool and
				// EncodeIntBool.
				return this.DecodeIntBool(2);
			}
			set
			{
				this.EncodeIntBool(2, value);
			}
		}

		public bool EinkaufslisteGesperrt
		{
			get
			{
				return this.DecodeIntBool(3);
			}
			set
			{
				this.EncodeIntBool(3, value);
			}
		}

		public enum Columns
		{
			ID,
			Name,
			Zusammenfassbar,
			EinkaufslisteGesperrt
		}

		public TRueckhalteGrund () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.ID, "kRueckhalteGrund");
			RegisterColumn ((int)Columns.Name, "cName");
			RegisterColumn ((int)Columns.Zusammenfassbar, "nZusammenfassbar");
			RegisterColumn ((int)Columns.EinkaufslisteGesperrt, "nEinkaufslisteGesperrt");
		}

		public static TRueckhalteGrund GetOrCreate (DatabaseConnector wawi, string name)
		{
			if (!TextUtils.HasContent (name, false)) {
				name = "Gesperrt durch den Marktplatz";
			}
			// Cutting before the query lets a long name match the row stored in its cut form,
			// rather than inserting another row for it on every call.
			name = TextUtils.Cut (name, 30, Points.None, true);
			TRueckhalteGrund re = null;
			// If the select throws, null is returned. If only the insert throws, the new unsaved
			// object is returned.
			try {
				re = wawi.Select<TRueckhalteGrund> ()
				         .Where (Columns.Name, name)
				         .ExecuteFirst ();

				if (re != null) return re;
				re = new TRueckhalteGrund {
					Name = name,
					EinkaufslisteGesperrt = false,
					Zusammenfassbar = false
				};
				wawi.Insert (re);
			} catch (Exception ex) {
				Log.Warning (ex);
			}
			return re;
		}
	}
}
