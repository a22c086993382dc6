/*
 * Tests that configuration is read from a LocalVault.ini beside the test binaries and re-read
 * after the file changes, and that exception details put the inner exception after its label. The
 * config test writes the file twice from one template and fetches AppsServerConfigWrapper.Instance
 * after each write.
 */
using System;
using System.IO;
using Melnotro.Classes;
using Xunit;

namespace Melnotro.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Template for string.Format: {0} is the DataSourceType and {1} the VaultServiceURL, so
        /// each write varies only those two values.
        /// </summary>
        private const string Ini = "[DataSource]\nDataSourceType={0}\nDBLocation=dbhost\nDatabaseFile=/srv/vault/Data/main.fdb\nUser=sysdba\nPassword=secret\n[General]\nWebsiteDomain=http://example.test/\n"
            + "[Services]\nVaultServiceURL={1}\n[AccessControl]\nAccessControlType=None\n[Navigation]\nVault=/Vault/\n[Products]\n";

        [Fact]
        public void SettingsComeFromLocalVaultIniAndFollowItsChanges()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalVault.ini");
            File.WriteAllText(path, string.Format(Ini, "firebird", "http://vault-one/"));

            AppsServerConfig config = AppsServerConfigWrapper.Instance;
            Assert.Equal("http://vault-one/", config.VaultServiceUrl);
            Assert.Equal("/Vault/", config.Navigation["Vault"]);
            // The data path is the folder of DatabaseFile, "/srv/vault/Data/main.fdb" giving
            // "/srv/vault/Data", with any given parts appended.
            Assert.Equal(Path.Combine("/srv/vault/Data", "logs", "Search"), config.GetDataPath("logs", "Search"));
            Assert.Equal("/srv/vault/Data", config.GetDataPath());
            Assert.Contains("data source=dbhost;initial catalog=/srv/vault/Data/main.fdb;user id=sysdba;password=secret", config.ConnectionString());

            File.WriteAllText(path, string.Format(Ini, "MSSQL", "http://vault-two/"));
            // Moves the write time forward so it differs from the first write even if both writes
            // fall within one timestamp tick.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(2));

            config = AppsServerConfigWrapper.Instance;
            Assert.Equal("http://vault-two/", config.VaultServiceUrl);
            // A data source type other than firebird is expected to be refused, with the type
            // quoted in the message.
            Exception refused = Assert.Throws<Exception>(() => config.ConnectionString());
            Assert.Contains("'MSSQL'", refused.Message);
        }

        [Fact]
        public void ExceptionDetailsIncludeTheInnerException()
        {
            Exception inner = new InvalidOperationException("inner cause");
            string details = NLogHelper.GetExceptionDetails(new ApplicationException("outer failure", inner));

            Assert.Contains("Message: outer failure", details);
            Assert.Contains("Inner Exception: ", details);
            // The inner message must come after the label, not just appear somewhere.
            Assert.True(details.IndexOf("inner cause") > details.IndexOf("Inner Exception: "));
        }
    }
}
