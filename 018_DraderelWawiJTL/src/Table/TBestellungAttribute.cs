/*
 * Maps two tables: per-order attribute values in tBestellungAttribute, and attribute names in
 * tBestellungAttributeKey. CreateBestellattributKey makes sure a key with a given name exists. It
 * looks the name up and inserts a new key row only when none is found. Any failure is logged as a
 * warning and swallowed, so callers get no signal.
 */
#region using

using Draderel.Common.Database;

#endregion

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TBestellungAttribute : WawiTable
	{
		public TBestellungAttribute() : base(typeof (Columns))
		{
		}

		public override string TableName
		{
			get { return "tBestellungAttribute"; }
		}

		public long Bestellung
		{
			get { return GetInt64((int) Columns.Bestellung); }
			set { this[(int) Columns.Bestellung] = value; }
		}

		public string Name
		{
			get { return (string) this[(int) Columns.Name]; }
			set { this[(int) Columns.Name] = value; }
		}

		public string Value
		{
			get { return (string) this[(int) Columns.Value]; }
			set { this[(int) Columns.Value] = value; }
		}

		protected override void RegisterColumns()
		{
			// The ID ordinal is bound to kBestellungAttribute. Bestellung holds the order key in
			// kBestellung, linking each attribute value to one order.
			RegisterColumn((int) Columns.ID, "kBestellungAttribute");
			RegisterColumn((int) Columns.Bestellung, "kBestellung");
			RegisterColumn((int) Columns.Name, "cName");
			RegisterColumn((int) Columns.Value, "cValue");
		}

		public enum Columns
		{
            ID,
            Bestellung,
			Name,
			Value,
			/// <summary>
			/// An alias with the same ordinal as Bestellung (1). Either name addresses the
			/// kBestellung column in Where clauses or indexer access.
			/// </summary>
			KBestellung = Bestellung
		}
	}
    public sealed class TBestellungAttributeKey : WawiTable
    {
        public TBestellungAttributeKey() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tBestellungAttributeKey"; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kBestellungAttributeKey");
            RegisterColumn((int)Columns.Name, "cName");
        }

        #region methods

        /// <summary>
        /// Select and insert are two separate calls. Two callers running at once with the same name
        /// could both see null and both insert.
        /// </summary>
        public static void CreateBestellattributKey(DatabaseConnector wawi, string name)
        {
            try
            {
                // ExecuteFirst yields null when no key has this exact name, which the next line
                // checks before inserting.
                TBestellungAttributeKey attr = wawi.Select<TBestellungAttributeKey>().Where(Columns.Name, name).ExecuteFirst();
                if (attr == null)
                {
                    attr = new TBestellungAttributeKey()
                    {
                        Name = name
                    };
                    wawi.Insert(attr);
                }
            }
            catch (System.Exception e)
            {
                // Exceptions from the lookup or the insert stop here. The method returns normally
                // whether or not the key now exists.
                Draderel.Common.Logging.Log.Warning(e);
            }
        }
        #endregion
        public enum Columns
        {
            ID,
            Name
        }
    }
}
