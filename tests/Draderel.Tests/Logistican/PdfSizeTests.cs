using System.Collections.Generic;
using System.IO;
using System.Text;
using Draderel.Logistican;
using Xunit;

namespace Draderel.Tests.Logistican
{
    public class PdfSizeTests
    {
        /// <summary>
        /// A one-page PDF with the given MediaBox (in points) and a correct cross-reference table.
        /// </summary>
        private static string WritePdf(string mediaBox)
        {
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                $"<< /Type /Page /Parent 2 0 R /MediaBox [{mediaBox}] >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            var path = Path.GetTempFileName();
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }

        [Theory]
        [InlineData("0 0 297.64 419.53", PageSize.A6)]
        [InlineData("0 0 419.53 297.64", PageSize.A6)]
        [InlineData("0 0 419.53 595.28", PageSize.A5)]
        [InlineData("0 0 595.28 841.89", PageSize.A4)]
        public void GetReadsThePageSizeOfTheLabel(string mediaBox, PageSize expected)
        {
            var path = WritePdf(mediaBox);
            try
            {
                Assert.Equal(expected, PdfSize.Get(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
