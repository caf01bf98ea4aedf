/*
 * Four order states; values 0 to 3 follow declaration order.
 */
namespace Draderel.Common.Enums
{
    public enum Bestellstate
    {
        Open,
        Editable,
        BESTELLUNG,
        BEZAHLT,
    }
}
