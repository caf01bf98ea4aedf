/*
 * Holds one anchor's URL and visible name, printed as "Name (Url)".
 */
namespace Draderel.Utils
{
    public class HtmlLink
    {
        public string Url { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return $"{Name} ({Url})";
        }
    }
}
