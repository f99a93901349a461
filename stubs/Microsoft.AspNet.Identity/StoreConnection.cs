// Part of the ASP.NET Identity stand-in (not served): where the user and role stores find their
// MariaDB connection, since EF6 has no served provider for it.
using System;
using System.Configuration;
using System.Data.Entity;
using MySqlConnector;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    internal interface IStoreConnectionSource
    {
        string NameOrConnectionString { get; }
    }

    internal sealed class StoreConnection
    {
        internal const string DefaultName = "DefaultConnection";

        private readonly string _nameOrConnectionString;

        internal StoreConnection(DbContext context)
        {
            _nameOrConnectionString = (context as IStoreConnectionSource)?.NameOrConnectionString;
        }

        /// <summary>
        /// A value holding '=' is a connection string; otherwise it names one in the configuration
        /// ("name=X" or "X"), and an empty value names DefaultConnection.
        /// </summary>
        internal MySqlConnection Open()
        {
            var connection = new MySqlConnection(Resolve(_nameOrConnectionString));
            connection.Open();
            return connection;
        }

        private static string Resolve(string nameOrConnectionString)
        {
            string value = (nameOrConnectionString ?? "").Trim();
            string name = value;
            if (value.StartsWith("name=", StringComparison.OrdinalIgnoreCase))
            {
                name = value.Substring(5).Trim();
            }
            else if (value.Contains("="))
            {
                return value;
            }

            if (name.Length == 0)
            {
                name = DefaultName;
            }
            var setting = ConfigurationManager.ConnectionStrings[name];
            if (setting == null || string.IsNullOrEmpty(setting.ConnectionString))
            {
                throw new InvalidOperationException("No connection string named '" + name + "' is configured.");
            }
            return setting.ConnectionString;
        }
    }
}
