/*
 * Holds a Modulo and Id pair that is compared by value, so two instances built from the same two
 * numbers are equal, hash alike and print as "Modulo / Id".
 */
namespace Draderel.Common
{
    #region Using


    using Draderel.Utils;

    #endregion

    public class ModuloSplit
    {
        #region Constructors and Destructors

        public ModuloSplit(int modulo, int id)
        {
            this.Modulo = modulo;
            this.Id = id;
        }

        #endregion

        #region Public properties

        public int Modulo { get; private set; }

        public int Id { get; private set; }

        #endregion

        public override bool Equals(object obj)
        {
            var mod = obj as ModuloSplit;
            return mod != null && this.Modulo == mod.Modulo && this.Id == mod.Id;
        }

        public override int GetHashCode()
        {
            // Hashes a text built from both values by Implode with a colon, so the hash depends
            // only on Modulo and Id, as Equals requires.
            return new object[] { this.Modulo, this.Id }.Implode(":").GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} / {1}", this.Modulo, this.Id);
        }
    }
}
