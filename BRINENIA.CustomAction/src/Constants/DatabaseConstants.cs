/*
 * Holds connection-string pieces, cmd.exe and sqllocaldb command lines, and T-SQL templates that
 * move database files, take databases offline or online, and drop them. Several fields are built
 * from fields above them. This works only because static readonly fields initialize in textual
 * order: if SqlUserPart moved below SqlUserAuthenticationPart, the latter would read null and lose
 * its user part.
 */
namespace BRINENIA.CustomAction.Constants
{
    public static class DatabaseConstants
    {
        public static readonly string DefaultConnectionString = @"Data Source=(localdb)\MSSQLLocalDB;Integrated Security=True";
        /// <summary>
        /// [configPath] is a literal token, not a format slot, so string.Format leaves it
        /// untouched; it has to be replaced by text substitution. -pef encrypts the
        /// connectionStrings section and -pdf decrypts it.
        /// </summary>
        public static readonly string ConnectionStringEncryptionScript = "/C \"\"C:\\Windows\\Microsoft.NET\\Framework64\\v4.0.30319\\aspnet_regiis.exe\" -pef connectionStrings \"[configPath]\" -prov DataProtectionConfigurationProvider\"";
        public static readonly string ConnectionStringDecryptionScript = "/C \"\"C:\\Windows\\Microsoft.NET\\Framework64\\v4.0.30319\\aspnet_regiis.exe\" -pdf connectionStrings \"[configPath]\" \"";
        public static readonly string UpdateConnectionStringVariable = "UpdateConnectionString";
        public static readonly string CreateDatabaseVariable = "CreateDatabase";
        public static readonly string ObsDatabaseName = "Obs";
        public static readonly string BrineNiaDatabaseName = "BRINENIA";
        public static readonly string UserId = "RenmemexUser";
        public static readonly string Password = "<database-password>";
        public static readonly string InitialCatalogParameter = "Initial Catalog";
        public static readonly string IntegratedSecurityParameter = "Integrated Security";
        public static readonly string IntegratedSecurityPart = $"{IntegratedSecurityParameter}=True";
        public static readonly string NonIntegratedSecurityPart = $"{IntegratedSecurityParameter}=False";
        public static readonly string SqlUserPart = $"User Id={UserId};Password={Password}";
        public static readonly string SqlWindowsAuthenticationUserPart = $"User ID=;Password=;Integrated Security=True";
        /// <summary>
        /// Expands to "User Id=RenmemexUser;Password=...;Integrated Security=False", built from the
        /// three fields above it.
        /// </summary>
        public static readonly string SqlUserAuthenticationPart = $"{SqlUserPart};{NonIntegratedSecurityPart}";
        public static readonly string SelectServerNameQuery = "SELECT @@ServerName";
        public static readonly string NamedSqlServiceName = "MSSQL${0}";
        public static readonly string DefaultSqlServiceName = "MSSQLSERVER";
        public static readonly string ConnectionStringSeparator = ";";
        public static readonly string LocalDbInstance = "MSSQLLocalDb";
        public static readonly string StopLocalDBInstanceCommand = "/c sqllocaldb stop MSSQLLocalDB";
        public static readonly string DeleteLocalDBInstanceCommand = "/c sqllocaldb delete MSSQLLocalDB";
        /// <summary>
        /// -s starts the instance right after it is created. These three strings are cmd.exe
        /// arguments, while StartLocalDbInstanceCommand is passed to sqllocaldb.exe itself.
        /// </summary>
        public static readonly string CreateLocalDBInstanceCommand = "/c sqllocaldb create MSSQLLocalDB -s";
        public static readonly string AttachDBFilenameParameter = "AttachDBFilename";
        public static readonly string LocalDbDatabaseDirectory = "{0}Monitors AnyWhere\\WEB.Server\\localDbDatabaseFiles";

        /// <summary>
        /// Interpolation copies the directory template with its {0} slot intact. The result is
        /// "{0}Monitors AnyWhere\WEB.Server\localDbDatabaseFiles\BRINENIA_Primary.mdf", which still
        /// has to be formatted.
        /// </summary>
        public static readonly string LocalDbGeneralDatabaseFileLocation =
                $"{LocalDbDatabaseDirectory}\\BRINENIA_Primary.mdf";

        public static readonly string LocalDbGeneralLogsFileLocation =
                $"{LocalDbDatabaseDirectory}\\BRINENIA_Primary.ldf";

        public static readonly string SetDBOfflineCommand = "ALTER DATABASE {0} SET OFFLINE WITH ROLLBACK IMMEDIATE";
        public static readonly string SetDBOnlineCommand = "ALTER DATABASE {0} SET ONLINE";
        public static readonly string SetSimpleRecoveryModelCommand = "ALTER DATABASE {0} SET RECOVERY SIMPLE";
        /// <summary>
        /// {0} fills both the database name and the logical file name. The logical data file name
        /// must therefore equal the database name, and the log file name must be that name plus
        /// _log: BRINENIA gives NAME = BRINENIA_log.
        /// </summary>
        public static readonly string ModifyMdfFileLocationCommand = "ALTER DATABASE {0} MODIFY FILE ( NAME = {0}, FILENAME = '{1}')";
        public static readonly string ModifyLdfFileLocationCommand = "ALTER DATABASE {0} MODIFY FILE ( NAME = {0}_log, FILENAME = '{1}')";
        /// <summary>
        /// Switching to master and setting single_user WITH ROLLBACK IMMEDIATE ends other
        /// connections; without this, DROP DATABASE fails while the database is in use. The name
        /// goes in without brackets.
        /// </summary>
        public static readonly string DropDatabaseCommand = "USE [master] ALTER DATABASE {0} SET single_user WITH ROLLBACK IMMEDIATE DROP DATABASE {0}";
        public static readonly string LocalDbApplicationName = "sqllocaldb.exe";
        public static readonly string StartLocalDbInstanceCommand = "start MSSQLLocalDB";
    }
}
