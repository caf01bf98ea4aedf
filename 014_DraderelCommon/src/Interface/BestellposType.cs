/*
 * Integer constants for order line types, numbered 0 to 9 and then 11; no constant has the value
 * 10, so a 10 matches none of them.
 */
namespace Draderel.Common.Interface
{
    public static class BestellposType
    {
        public const int Freiposition = 0;
        public const int Artikel = 1;
        public const int Versand = 2;
        public const int Kupon = 3;
        public const int Gutschein = 4;
        public const int Zahlungsart = 5;
        public const int Versandzuschlag = 6;
        public const int Neukundenkupon = 7;
        public const int Nachnahmegebühr = 8;
        public const int Geschenkverpackung = 9;
        public const int Gratisgeschenk = 11;
    }
}
