using System;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Marketplace.DraderelShop;
using MySql.Data.MySqlClient;
using Xunit;

namespace Draderel.Tests.Marketplace
{
    /// <summary>
    /// Runs against the MariaDB that .ci/run starts. Server, user and password come from
    /// DRADEREL_TEST_MYSQL_HOST / _USER / _PASSWORD (default 127.0.0.1, draderel_test,
    /// draderel_test: a user allowed to create databases); the test creates its own database.
    /// </summary>
    public class DraderelConnectorMySqlTests
    {
        private static readonly string Host = Environment.GetEnvironmentVariable("DRADEREL_TEST_MYSQL_HOST") ?? "127.0.0.1";
        private static readonly string User = Environment.GetEnvironmentVariable("DRADEREL_TEST_MYSQL_USER") ?? "draderel_test";
        private static readonly string Password = Environment.GetEnvironmentVariable("DRADEREL_TEST_MYSQL_PASSWORD") ?? "draderel_test";
        private const string Database = "draderel_connector_test";

        private static void Execute(string connectionString, params string[] statements)
        {
            using (var con = new MySqlConnection(connectionString))
            {
                con.Open();
                foreach (var statement in statements)
                {
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandText = statement;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        [Fact]
        public void ReadsRechnungsdatenAndZahlartFromMySql()
        {
            Execute($"SERVER={Host};UID={User};PASSWORD={Password};",
                $"DROP DATABASE IF EXISTS {Database}",
                $"CREATE DATABASE {Database}");
            Execute($"SERVER={Host};DATABASE={Database};UID={User};PASSWORD={Password};",
                "CREATE TABLE tZahlart (kKdNr VARCHAR(20), cZahlart VARCHAR(50))",
                "CREATE TABLE rechnungsdaten (kKdNr VARCHAR(20), cFirma VARCHAR(100))",
                "CREATE TABLE tLicence (kKdNr VARCHAR(20), cLicenceKey VARCHAR(100))",
                "INSERT INTO tZahlart VALUES ('17', 'Rechnung')");

            var connector = new DraderelConnector(new UShop { Id = 1, Marketplace = Marketplaces.Draderel });

            // The credentials check reads every row of rechnungsdaten.
            Assert.True(connector.ValidateCredentials(Host, Database, User, Password));
            // tZahlart is read in full; with no customer rows no order is built.
            Assert.Empty(connector.Bestellungen);

            Execute($"SERVER={Host};DATABASE={Database};UID={User};PASSWORD={Password};", "DROP TABLE rechnungsdaten");
            Assert.False(connector.ValidateCredentials(Host, Database, User, Password));
        }
    }
}
