using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenlelin.Common.Helpers;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.ViewModels.WidgetsViewModel;
using Zenlelin.Services.Business;
using Zenlelin.Services.Helpers;

namespace Backend.Tests.Services
{
    public class SqlAndValidationRulesTests
    {
        [Fact]
        public void WhitelistedCreateStatementsAreSafe()
        {
            Assert.True(SqlWhitelistValidator.IsSafeTablesSql("CREATE TABLE Users (Id UNIQUEIDENTIFIER PRIMARY KEY DEFAULT NEWID(), Name NVARCHAR(255) NOT NULL)\nCREATE UNIQUE INDEX IX_Name ON Users (Name)"));
            SqlWhitelistValidator.ValidateDbCreateData("Widget_1", "CREATE TABLE Scenes (Id INT)");
        }

        [Fact]
        public void ForbiddenOrForeignSqlIsRefused()
        {
            Assert.Equal("Forbidden command", Assert.Throws<Exception>(() => SqlWhitelistValidator.IsSafeTablesSql("CREATE TABLE A (Id INT) DROP TABLE B")).Message);
            Assert.Equal("Forbidden command", Assert.Throws<Exception>(() => SqlWhitelistValidator.IsSafeTablesSql("CREATE TABLE A (Id INT)\nGO")).Message);
            Assert.Equal("Invalid SQL command", Assert.Throws<Exception>(() => SqlWhitelistValidator.IsSafeTablesSql("SELECT * FROM A")).Message);
            Assert.False(SqlWhitelistValidator.IsSafeTablesSql("CREATE TABLE A (Id INT CHECK (Id>0))"));
            Assert.False(SqlWhitelistValidator.IsSafeTablesSql("CREATE TABLE A (Id INT); SELECT 1"));
            Assert.False(SqlWhitelistValidator.IsSafeTablesSql(" "));
        }

        [Fact]
        public void DatabaseCreateDataNeedsAnIdentifierAndSafeTables()
        {
            Assert.Equal("Database name is not valid", Assert.Throws<Exception>(() => SqlWhitelistValidator.ValidateDbCreateData("my-db", "CREATE TABLE A (Id INT)")).Message);
            Assert.Throws<Exception>(() => SqlWhitelistValidator.ValidateDbCreateData("db", "CREATE TABLE A (Id INT CHECK (Id>0))"));
        }

        [Fact]
        public void GeneratedApisIdTypeComesFromItsIdColumnAndIsStringWithoutOne()
        {
            Assert.Equal("int", SqlHelper.GetIdType(SqlHelper.ExtractColumnsFromSql("CREATE TABLE [Scenes] (Id INT NOT NULL, Title NVARCHAR(50))")));
            Assert.Equal("string", SqlHelper.GetIdType(SqlHelper.ExtractColumnsFromSql("CREATE TABLE [Notes] (Title NVARCHAR(50))")));
        }

        [Fact]
        public void MissingItemBecomesRecordNotFound()
        {
            ValidationHelper.ValidateDoesItemExist(new object(), "missing");
            Assert.Equal("missing", Assert.Throws<RecordNotFoundException>(() => ValidationHelper.ValidateDoesItemExist<object>(null, "missing")).Message);
        }

        [Fact]
        public void ApplicationSchemaNeedsCreateTablesAndAFrontEndArchive()
        {
            // Validation needs neither the hub nor the signed-in user.
            var service = (ApplicationService)Activator.CreateInstance(typeof(ApplicationService), new object[] { null, null });
            var archive = Path.GetTempFileName();
            try
            {
                service.ValidateSchemaToFrontEnd(new SchemaFEValidationViewModel { Tables = new[] { "CREATE TABLE Users ( id NVARCHAR(255) PRIMARY KEY, Email NVARCHAR(255) )" }.ToList(), PathToFrontEndZipDirectory = archive });
                Assert.Throws<ArgumentException>(() => service.ValidateSchemaToFrontEnd(new SchemaFEValidationViewModel { PathToFrontEndZipDirectory = archive }));
                Assert.Throws<ArgumentException>(() => service.ValidateSchemaToFrontEnd(new SchemaFEValidationViewModel { Tables = new[] { "DROP TABLE Users" }.ToList(), PathToFrontEndZipDirectory = archive }));
                Assert.Throws<ArgumentException>(() => service.ValidateSchemaToFrontEnd(new SchemaFEValidationViewModel { Tables = new[] { "CREATE TABLE Users ( id INT )" }.ToList(), PathToFrontEndZipDirectory = archive + ".missing" }));
            }
            finally
            {
                File.Delete(archive);
            }
        }
    }
}
