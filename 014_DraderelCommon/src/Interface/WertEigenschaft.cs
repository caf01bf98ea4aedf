/*
 * Pairs a property, held in this object's own inherited WawiId and Name, with an Eigenschaftswert
 * that carries the value's id and text. Lists of these pairs are written to and read from a
 * compact text form: entries are joined by ';' and each is shaped "id:name=valueId:value".
 * ToString sorts the caller's list before writing. The two-argument FromString matches entries to
 * list items by position, so when merging it expects the list in that same sorted order. Ordering
 * compares the property part first and the value only on a tie.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
    [Serializable]
    public class WertEigenschaft : EigenschaftBase, IComparable<WertEigenschaft>
    {
        public Eigenschaftswert Wert { get; set; }

        /// <summary>
        /// The property this value belongs to; its id and name are this object's own.
        /// </summary>
        public EigenschaftBase Eigenschaft { get { return this; } }

        public WertEigenschaft()
            : base()
        {
            // Creates an empty value here, so FromString can assign the value's id and text on a
            // new object directly.
            this.Wert = new Eigenschaftswert();
        }

        public WertEigenschaft(EigenschaftBase eigenschaft)
            : this(eigenschaft, new Eigenschaftswert())
        {
        }

        /// <summary>
        /// Copies id and name from the given property rather than keeping it, so later changes to
        /// that property do not reach this object.
        /// </summary>
        public WertEigenschaft(EigenschaftBase eigenschaft, Eigenschaftswert wert)
            : base()
        {
            this.WawiId = eigenschaft.WawiId;
            this.Name = eigenschaft.Name;
            this.Wert = wert;
        }

        public WertEigenschaft(long eigenschaftId, long wertId)
            : base()
        {
            this.WawiId = eigenschaftId;
            this.Wert = new Eigenschaftswert(wertId);
        }

        public WertEigenschaft(string eigenschaftName, string wertName)
            : base()
        {
            this.Name = eigenschaftName;
            this.Wert = new Eigenschaftswert(wertName);
        }

        public override string ToString()
        {
            // Shows a missing name as the id in brackets, e.g. "[5]=" followed by the value's own
            // text.
            return (this.Name ?? "[" + this.WawiId + "]") + "=" + this.Wert;
        }

        public override int CompareTo(Object obj)
        {
            int retVal = CompareTo(obj as WertEigenschaft);
            if (retVal == 0)
            {
                retVal = base.CompareTo(obj);
            }
            return retVal;
        }

        public int CompareTo(WertEigenschaft other)
        {
            // The property part decides first. Only on a tie are the values compared, and a null
            // value on either side leaves the result at 0.
            int retVal= base.CompareTo(other);
            if (retVal == 0)
            {
                if (this.Wert != null && other.Wert != null)
                {
                    return this.Wert.CompareTo(other.Wert);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Example: property 5 "Farbe" with value 7 "Rot" gives "5:Farbe=7:Rot". Info.Id gives
        /// "5:=7:", Info.Name gives ":Farbe=:Rot", and any other Info value keeps both ids and
        /// names. The format has no escaping, so names and values must not contain ';', '=' or ':'
        /// for FromString to read them back.
        /// </summary>
        public static String ToString(List<WertEigenschaft> eigenschaften, Info info)
        {
            var sb = new StringBuilder();

            // Sorts the caller's list in place, so the list itself is reordered, not only the
            // output.
            eigenschaften.Sort();

            foreach (WertEigenschaft eigenschaft in eigenschaften)
            {
                String eigenschaftId = eigenschaft.WawiId.ToString();
                String eigenschaftswertId = eigenschaft.Wert.WawiId.ToString();
                String eigenschaftName = eigenschaft.Name;
                String eigenschaftswert = eigenschaft.Wert.Wert;
                switch (info)
                {
                    case Info.Id:
                        eigenschaftName = String.Empty;
                        eigenschaftswert = String.Empty;
                        break;
                    case Info.Name:
                        eigenschaftId = String.Empty;
                        eigenschaftswertId = String.Empty;
                        break;
                }

                // Puts the separator only between entries, so an empty list gives an empty string.
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }

                sb.AppendFormat("{0}:{1}={2}:{3}", eigenschaftId, eigenschaftName, eigenschaftswertId, eigenschaftswert);
            }

            return sb.ToString();
        }

        public static List<WertEigenschaft> FromString(string text)
        {
            var retVal = new List<WertEigenschaft>();
            if (null != text)
            {
                // Drops empty entries, so "a;;b" or a trailing ';' adds nothing.
                String[] eigenschaftenArr = text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String eigenschaftString in eigenschaftenArr)
                {
                    String[] eigenschaftArr = eigenschaftString.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    // Each entry needs exactly one '=' with text on both sides; any other entry is
                    // skipped without notice. "5:=7:" still qualifies, since both halves keep
                    // their colon.
                    if (eigenschaftArr.Length == 2)
                    {
                        WertEigenschaft eigenschaft = new WertEigenschaft();

                        String[] eigenschaftTeil = eigenschaftArr[0].Split(':');
                        // A half without exactly one ':' leaves that side at its defaults. With
                        // one, the name is taken even when empty, so parsing an Info.Id string
                        // yields empty names.
                        if (eigenschaftTeil.Length == 2)
                        {
                            TextUtils.TryParse<long>(eigenschaftTeil[0], long.Parse, (id) => eigenschaft.WawiId = id);
                        eigenschaft.Name = eigenschaftTeil[1];
                        }

                        String[] eigenschaftswertTeil = eigenschaftArr[1].Split(':');
                        if (eigenschaftswertTeil.Length == 2)
                        {
                            TextUtils.TryParse<long>(eigenschaftswertTeil[0], long.Parse, (id) => eigenschaft.Wert.WawiId = id);
                        eigenschaft.Wert.Wert = eigenschaftswertTeil[1];
                        }

                        retVal.Add(eigenschaft);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Merges into an existing list: entry i updates eigenschaften[i], and entries beyond the
        /// list's end are appended as new objects. A malformed entry still uses up its index,
        /// leaving the item at that position unchanged.
        /// </summary>
        public static void FromString(string text, List<WertEigenschaft> eigenschaften)
        {
            if (null != text)
            {
                String[] eigenschaftenArr = text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < eigenschaftenArr.Length; i++)
                {
                    String[] eigenschaftArr = eigenschaftenArr[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (i < eigenschaften.Count)
                    {
                        if (eigenschaftArr.Length == 2)
                        {
                            WertEigenschaft eigenschaft = eigenschaften[i];

                            String[] eigenschaftTeil = eigenschaftArr[0].Split(':');
                            if (eigenschaftTeil.Length == 2)
                            {
                                TextUtils.TryParse<long>(eigenschaftTeil[0], long.Parse, (id) => eigenschaft.WawiId = id);
                            // Unlike the list-returning overload, an empty name keeps the existing
                            // one, so reading an Info.Id string fills in ids without wiping names.
                            // The same holds for the value text below.
                            if (eigenschaftTeil[1].HasContent())
                            {
                                eigenschaft.Name = eigenschaftTeil[1];
                            }
                            }

                            String[] eigenschaftswertTeil = eigenschaftArr[1].Split(':');
                            if (eigenschaftswertTeil.Length == 2)
                            {
                                TextUtils.TryParse<long>(eigenschaftswertTeil[0], long.Parse, (id) => eigenschaft.Wert.WawiId = id);
                            if (eigenschaftswertTeil[1].HasContent())
                            {
                                eigenschaft.Wert.Wert = eigenschaftswertTeil[1];
                            }
                        }
                    }
                    }
                    else
                    {
                        // Past the end of the list, the entry is parsed like in the one-argument
                        // overload, empty texts included.
                        if (eigenschaftArr.Length == 2)
                        {
                            WertEigenschaft eigenschaft = new WertEigenschaft();

                            String[] eigenschaftTeil = eigenschaftArr[0].Split(':');
                            if (eigenschaftTeil.Length == 2)
                            {
                                TextUtils.TryParse<long>(eigenschaftTeil[0], long.Parse, (id) => eigenschaft.WawiId = id);
                            eigenschaft.Name = eigenschaftTeil[1];
                            }

                            String[] eigenschaftswertTeil = eigenschaftArr[1].Split(':');
                            if (eigenschaftswertTeil.Length == 2)
                            {
                                TextUtils.TryParse<long>(eigenschaftswertTeil[0], long.Parse, (id) => eigenschaft.Wert.WawiId = id);
                            eigenschaft.Wert.Wert = eigenschaftswertTeil[1];
                            }

                            eigenschaften.Add(eigenschaft);
                        }
                    }
                }
            }
        }
    }
}
