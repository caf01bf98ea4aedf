using Draderel.Utils;
using Xunit;

namespace Draderel.Tests.Marketplace
{
    public class CrowdfoxCsvTests
    {
        [Fact]
        public void OrderCsv_ColumnsAreReadByHeaderName()
        {
            // The semicolon format of Crowdfox's order files, read with the columns the connector
            // asks for (src/Crowdfox/CrowdfoxConnector.cs Bestellungen).
            var content = "orderIdentNumber;sku;productName;manufacturerName;qty;price;shippingAddress.lastname;shippingAddress.postal\r\n"
                        + "CF-100;\"SKU-1\";\"Lampe\";\"Acme\";2;\"19,99\";\"Muster\";\"10115\"\r\n"
                        + "CF-101;\"SKU-2\";\"Kabel\";\"Acme\";1;\"5,00\";\"Beispiel\";\"20095\"\r\n";

            var csv = Csv.Parse(content);

            Assert.Equal(2, csv.Values.Length);
            Assert.Equal("CF-100", csv[0, "orderIdentNumber"]);
            Assert.Equal("SKU-2", csv[1, "sku"].Replace("\"", string.Empty));
            Assert.Equal("19.99", csv[0, "price"].Replace("\"", string.Empty).Replace(",", "."));
            Assert.Equal("Beispiel", csv[1, "shippingAddress.lastname"].Replace("\"", string.Empty));
        }
    }
}
