/*
 * Plain data holder for a package's dimensions, weight, picture id and description, without
 * behaviour.
 */
namespace Draderel.Common.Interface
{
    public class Paket
    {
        public int Length { get; set; }
        public int With { get; set; }
        public int Height { get; set; }
        public int Weight { get; set; }
        public int PictureId { get; set; }
        public string Description { get; set; }
    }
}
