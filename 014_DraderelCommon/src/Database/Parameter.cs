using System.Data;

namespace Draderel.Common.Database
{
    /// <summary>
    /// Represents a named, typed sql parameter
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Name of the parameter
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Sql type of the parameter
        /// </summary>
        public SqlDbType Type { get; set; }

        /// <summary>
        /// Value of the parameter
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Name of the (user defined) type of the parameter
        /// </summary>
        public string TypeName { get; set; }
    }
}
