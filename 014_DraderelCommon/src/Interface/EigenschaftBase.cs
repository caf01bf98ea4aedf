/*
 * Base for article properties. It adds a Name and a Sprache to WawiObject and orders instances
 * first by the base comparison, then by Name.
 */
using System;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
    [Serializable]
    public class EigenschaftBase : WawiObject, IComparable<EigenschaftBase>
    {
		public EigenschaftBase()
		{ }

		/// <summary>
		/// Copies only the WawiId from the source. The name is reset to "unknown" and the given
		/// language is used.
		/// </summary>
		public EigenschaftBase(EigenschaftBase eigenschaftBase, Sprache sprache)
		{
			Sprache = sprache;
			WawiId = eigenschaftBase.WawiId;
			Name = "unknown";
		}

        public string Name { get; set; }
		public Sprache Sprache { get; set; }

		/// <summary>
		/// Tries the typed comparison first. If that ties, it falls back to the base comparison of
		/// the raw object.
		/// </summary>
		public override int CompareTo(object obj)
        {
			int result = CompareTo(obj as EigenschaftBase);
			if (result == 0)
			{
				result= base.CompareTo(obj);
            }

            return result;
        }

		#region IComparable<EigenschaftBase> Members

		/// <summary>
		/// Compares by the base class first and uses the culture-sensitive string.Compare on Name
		/// only when the base comparison gives 0.
		/// </summary>
		public int CompareTo(EigenschaftBase other)
        {
			int result = base.CompareTo(other);
            if (result == 0)
			{
				return string.Compare(Name, other.Name);
			}

            return result;
        }

        #endregion
    }
}
