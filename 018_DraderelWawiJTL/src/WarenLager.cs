using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL
{
    /// <summary>
    /// A warehouse of the Wawi as TWarenLager.Convert gives it.
    /// </summary>
    public class WarenLager : WawiObject
    {
        public string Name { get; set; }

        public Land Land { get; set; }
    }

    /// <summary>
    /// A shipping method of the Wawi as TVersandart.Convert gives it.
    /// </summary>
    public class Versandart : WawiObject
    {
        public string Name { get; set; }

        public bool EigeneVersandart { get; set; }

        public int MainVersandart { get; set; }

        public bool Aktiv { get; set; }

        public int Priorität { get; set; }
    }

    /// <summary>
    /// A shipping class of the Wawi as TVersandklasse.Convert gives it.
    /// </summary>
    public class Versandklasse : WawiObject
    {
        public string Name { get; set; }
    }
}
