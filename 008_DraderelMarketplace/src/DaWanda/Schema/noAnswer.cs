/*
 * Declares an empty public class in the schema namespace.
 */
namespace Draderel.Marketplace.DaWanda.Schema {
    /// <summary>
    /// Has no members, so instances carry no data.
    /// </summary>
    public class noAnswer {
    }
}
