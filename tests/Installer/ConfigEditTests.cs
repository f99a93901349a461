using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BRINENIA.CustomAction.Constants;
using BRINENIA.CustomAction.CustomActions;
using BRINENIA.CustomAction.Helpers;
using Xunit;

namespace Backend.Tests.Installer
{
    /// <summary>
    /// The config edits the installer's actions make, run without an installer session.
    /// </summary>
    public class ConfigEditTests
    {
        /// <summary>
        /// The server-access edit inserts before the closing configuration tag, so this minimal
        /// host config must have one.
        /// </summary>
        private const string HostConfig = "<configuration><system.applicationHost /></configuration>";

        [Fact]
        public void ServerAccessLocationIsAddedOnceThenItsSslFlagsFollowTheMTlsChoice()
        {
            var content = HostConfig;

            // The second call, with mTLS off, must update the same location rather than add
            // another; Single() below fails if two locations exist.
            CustomActionsHelper.ConfigureIISExpressServerAccess(ref content, "BRINENIA.SERVER", true);
            CustomActionsHelper.ConfigureIISExpressServerAccess(ref content, "BRINENIA.SERVER", false);

            var location = XDocument.Parse(content).Descendants("location").Single();
            Assert.Equal("BRINENIA.SERVER", (string)location.Attribute("path"));
            Assert.Equal("None", (string)location.Descendants("access").Single().Attribute("sslFlags"));
        }

        [Fact]
        public void ServerAccessLeavesAConfigWithoutConfigurationEndAlone()
        {
            // With no closing configuration tag there is nowhere to insert, and the text must come
            // back exactly as it went in.
            var content = "<configuration>";

            CustomActionsHelper.ConfigureIISExpressServerAccess(ref content, "BRINENIA.SERVER", true);

            Assert.Equal("<configuration>", content);
        }

        [Fact]
        public void ConnectionStringIsWrittenIntoTheFirstEntryOfWebConfig()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path, "<configuration><connectionStrings><add name=\"DefaultConnection\" connectionString=\"old\" /><add name=\"Other\" connectionString=\"other\" /></connectionStrings></configuration>");
            try
            {
                // Only the first add entry takes the new value; the second entry must keep its
                // own.
                SetConnectionString(path, "Data Source=host;Initial Catalog=BRINENIA");

                var entries = XDocument.Load(path).Descendants("add").ToList();
                // Separators are written doubled.
                Assert.Equal("Data Source=host;;Initial Catalog=BRINENIA", (string)entries[0].Attribute("connectionString"));
                Assert.Equal("other", (string)entries[1].Attribute("connectionString"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WebConfigWithoutConnectionStringsKeepsItsContent()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path, "<configuration><appSettings /></configuration>");
            try
            {
                SetConnectionString(path, "Data Source=host");

                // DeepEquals compares the XML trees, so a rewrite that only changes formatting
                // still passes.
                Assert.True(XNode.DeepEquals(XDocument.Parse("<configuration><appSettings /></configuration>"), XDocument.Load(path)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LocalDbConnectionStringIsReshapedForTheServerAndForTheAttachedFile()
        {
            var connectionString = @"Data Source=(localdb)\MSSQLLocalDB;Initial Catalog=BRINENIA;AttachDBFilename=C:\old.mdf;Integrated Security=True;";

            // Dropping the database leaves the server part and keeps the trailing separator;
            // Initial Catalog and AttachDBFilename both go.
            Assert.Equal(@"Data Source=(localdb)\MSSQLLocalDB;Integrated Security=True;",
                DatabaseHelper.ConfigureConnectionStringWithoutDatabaseSpecified(connectionString));

            // The old AttachDBFilename is removed and a new one, under the given folder, is
            // appended after the remaining parts.
            var attached = DatabaseHelper.FixConnectionStringWithAttachedDatabase(connectionString, @"C:\Program Files\");
            Assert.Equal(@"Data Source=(localdb)\MSSQLLocalDB;Initial Catalog=BRINENIA;Integrated Security=True;"
                + DatabaseConstants.AttachDBFilenameParameter + "=" + string.Format(DatabaseConstants.LocalDbGeneralDatabaseFileLocation, @"C:\Program Files\") + ";", attached);
        }

        /// <summary>
        /// The method is private static and is reached by reflection, so renaming it or changing
        /// its parameters breaks these tests at run time, not at compile time.
        /// </summary>
        private static void SetConnectionString(string path, string connectionString)
        {
            typeof(DatabaseCustomActions)
                .GetMethod("SetManualAuthenticationConnectionString", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { path, connectionString });
        }
    }
}
