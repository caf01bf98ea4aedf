// Stand-in for DevExpress (not served by any registry): the DevExpress.Utils enums and appearance the installer's layout items use.
using System.Drawing;

namespace DevExpress.Utils
{
    public enum Locations
    {
        Default,
        Right
    }

    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        private readonly AppearanceOptions options = new AppearanceOptions();

        public Font Font { get; set; }

        public AppearanceOptions Options
        {
            get { return options; }
        }
    }
}
