using System.Drawing;

namespace Draderel.Logistican
{
    /// <summary>
    /// A parcel size from the shop settings; sizes in cm, own weight in grams.
    /// </summary>
    public class Parcel
    {
        public bool Active { get; set; }
        public bool Chosen { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Weight { get; set; }
        public string Description { get; set; }
        public Image Picture { get; set; }
    }
}
