using System;
using UglyToad.PdfPig;

namespace Draderel.Logistican
{
    /// <summary>
    /// Reads the page size of a label PDF.
    /// </summary>
    public static class PdfSize
    {
        /// <summary>
        /// The first page's longer side (in points, either orientation) decides: the nearest of
        /// A6 (420), A5 (595) and A4 (842).
        /// </summary>
        public static PageSize Get(string path)
        {
            using (var document = PdfDocument.Open(path))
            {
                var page = document.GetPage(1);
                var longSide = Math.Max(page.Width, page.Height);
                if (longSide < (420 + 595) / 2.0)
                    return PageSize.A6;
                if (longSide < (595 + 842) / 2.0)
                    return PageSize.A5;
                return PageSize.A4;
            }
        }
    }
}
