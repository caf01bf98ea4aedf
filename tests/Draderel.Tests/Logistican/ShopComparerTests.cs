using System;
using System.IO;
using Draderel.Common;
using Draderel.Common.Database;
using Xunit;

namespace Draderel.Tests.Logistican
{
    public class ShopComparerTests
    {
        [Fact]
        public void StopsAtTheDatabaseBeforeAskingAnything()
        {
            // no add-on database here: Main fails while connecting, before "Show? y/n" reads a line
            RegistryAccess.Get(true); // the instance key that holds the login, created as the product creates it
            var input = new StringReader("y\ny\n");
            var stdin = Console.In;
            Console.SetIn(input);
            try
            {
                Assert.Throws<ConnectException>(() => ShopComparer.Program.Main(new[] { "7" }));
                Assert.Equal("y", input.ReadLine());
            }
            finally
            {
                Console.SetIn(stdin);
            }
        }
    }
}
