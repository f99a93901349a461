using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNet.SignalR;
using Zenlelin.Common.Domain.Enums;
using Zenlelin.Common.Helpers;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.WidgetsViewModel;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Helpers;
using Zenlelin.Services.Interfaces;
using Zenlelin.Web.Data.DapperCore;
using File = System.IO.File;
using PathHelper = Zenlelin.Common.Helpers.PathHelper;

namespace Zenlelin.Services.Business
{
    /// <summary>
    /// Messages to the signed-in web user, agent relaunches, and the applications (widgets) built
    /// from a schema: a database of their own, a generated Web API back end from the ApiTemplate
    /// project and a Base44 front end, each served by an IIS site. The steps are Zenlelin.Common's
    /// Base44Helper, ZipHelper and IisHelper, the same ones the installer runs for its widget.
    /// </summary>
    public class ApplicationService : IApplicationService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IHubContext _gatewayHubContext;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly Lazy<DapperWorker> _dbManager = new Lazy<DapperWorker>(() =>
            new DapperWorker(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString));

        public ApplicationService(IHubContext gatewayHubContext, ICurrentUserDataService currentUserDataService)
        {
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
        }

        public async Task NotifyUserWithMessageAsync(string message, ApplicationNotificationTypes type)
        {
            await _gatewayHubContext.Clients.Group(_currentUserDataService.UserId.Value).NotifyUserWithMessage(message, type);
        }

        public void RelaunchAldeLix(List<string> physicalAddresses)
        {
            _log.Info($"RelaunchAldeLix - relaunching agents {string.Join(", ", physicalAddresses)} by user {_currentUserDataService.UserName.Value}");
            _gatewayHubContext.Clients.Groups(physicalAddresses).RelaunchAldeLix();
        }

        public async Task<IEnumerable<Widget>> GetAllApplicationsAsync()
        {
            return await _dbManager.Value.DataQueryAsync<Widget>("usp_Select_Widgets");
        }

        /// <summary>
        /// Throws ArgumentException when a table is not a CREATE TABLE statement with columns or
        /// the front-end archive is missing.
        /// </summary>
        public void ValidateSchemaToFrontEnd(SchemaFEValidationViewModel schemaValidation)
        {
            if (schemaValidation?.Tables == null || !schemaValidation.Tables.Any())
            {
                throw new ArgumentException(ExceptionMessages.ApplicationTablesMissing);
            }

            foreach (var table in schemaValidation.Tables)
            {
                var bracketedTable = SqlHelper.SetTableNamesIntoSquareBrackets(table ?? string.Empty);
                if (!bracketedTable.TrimStart().StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase)
                    || !SqlHelper.ExtractColumnsFromSql(bracketedTable).Any())
                {
                    throw new ArgumentException(string.Format(ExceptionMessages.ApplicationTableInvalid, table));
                }
            }

            if (string.IsNullOrEmpty(schemaValidation.PathToFrontEndZipDirectory) || !File.Exists(schemaValidation.PathToFrontEndZipDirectory))
            {
                throw new ArgumentException(ExceptionMessages.ApplicationFrontEndArchiveNotFound);
            }
        }

        public async Task CreateAppAsync(SchemaDeploymentViewModel schemaDeployment)
        {
            _log.Info($"CreateAppAsync - creating application {schemaDeployment?.DbName} by user {_currentUserDataService.UserName.Value}");
            ValidateSchemaToFrontEnd(new SchemaFEValidationViewModel { Tables = schemaDeployment.Tables, PathToFrontEndZipDirectory = schemaDeployment.PathToFrontEndZipDirectory });

            var tablesSql = string.Join("\n", schemaDeployment.Tables);
            SqlWhitelistValidator.ValidateDbCreateData(schemaDeployment.DbName, tablesSql);

            if (Directory.Exists(Path.Combine(WidgetsConstants.WidgetsDirectoryPath, schemaDeployment.DbName)))
            {
                throw new ArgumentException(string.Format(ExceptionMessages.ApplicationAlreadyExists, schemaDeployment.DbName));
            }

            int widgetId = 0;
            try
            {
                widgetId = await _dbManager.Value.DataSingleAsync<int>("usp_Set_Widget", new { Id = 0, Title = schemaDeployment.DbName });
                await CreateDatabaseAsync(schemaDeployment.DbName, tablesSql);

                HandleBackEnd(schemaDeployment);
                HandleFrontEnd(schemaDeployment);

                IisHelper.AddSite(schemaDeployment.DbName + ".Server", string.Format(WidgetsConstants.WidgetProjectDirectoryPathFormat, schemaDeployment.DbName), schemaDeployment.IpAddress, schemaDeployment.ServerPort);
                IisHelper.AddSite(schemaDeployment.DbName + ".Client", string.Format(WidgetsConstants.WidgetFrontEndDirectoryPath, schemaDeployment.DbName) + "\\dist", schemaDeployment.IpAddress, schemaDeployment.WebPort);
                IisHelper.AddVirtualDirectoryForSite(schemaDeployment.DbName, string.Format(WidgetsConstants.WidgetAppDataDirectoryPathFormat, schemaDeployment.DbName));
            }
            catch (Exception exception)
            {
                _log.Error($"CreateAppAsync - creating application {schemaDeployment.DbName} failed", exception);

                // Only a widget row written by this call is rolled back.
                if (widgetId != 0)
                {
                    await RemoveAppAsync(widgetId, schemaDeployment.DbName);
                }

                throw;
            }

            _log.Info($"CreateAppAsync - created application {schemaDeployment.DbName} by user {_currentUserDataService.UserName.Value}");
        }

        /// <summary>
        /// Rebuilds the back end and the front end of an application in place; the old folder is
        /// kept aside and put back when the rebuild fails. The database is created when missing and
        /// otherwise left as it is.
        /// </summary>
        public async Task UpdateAppAsync(UpdateSchemaDeploymentViewModel schemaDeployment)
        {
            var appName = await GetAppNameAsync(schemaDeployment.Id);
            _log.Info($"UpdateAppAsync - updating application {appName} by user {_currentUserDataService.UserName.Value}");
            ValidateSchemaToFrontEnd(new SchemaFEValidationViewModel { Tables = schemaDeployment.Tables, PathToFrontEndZipDirectory = schemaDeployment.PathToFrontEndZipDirectory });

            var deployment = new SchemaDeploymentViewModel
            {
                DbName = appName,
                Tables = schemaDeployment.Tables,
                IpAddress = schemaDeployment.IpAddress,
                ServerPort = schemaDeployment.ServerPort,
                ServerSslPort = schemaDeployment.ServerSslPort,
                PathToFrontEndZipDirectory = schemaDeployment.PathToFrontEndZipDirectory
            };

            var tablesSql = string.Join("\n", schemaDeployment.Tables);
            SqlWhitelistValidator.ValidateDbCreateData(appName, tablesSql);
            await CreateDatabaseAsync(appName, tablesSql);

            var appPath = Path.Combine(WidgetsConstants.WidgetsDirectoryPath, appName);
            var backupPath = appPath + "_old";

            IisHelper.StopSite(appName + ".Client");
            IisHelper.StopSite(appName + ".Server");
            PathHelper.ReplaceDirectory(appPath, backupPath);

            try
            {
                HandleBackEnd(deployment);
                Base44Helper.BackupAppDataDirectory(WidgetsConstants.WidgetsDirectoryPath, appName);
                HandleFrontEnd(deployment);
            }
            catch (Exception exception)
            {
                _log.Error($"UpdateAppAsync - updating application {appName} failed, restoring it", exception);

                if (Directory.Exists(appPath))
                {
                    Directory.Delete(appPath, true);
                }

                PathHelper.ReplaceDirectory(backupPath, appPath);
                throw;
            }
            finally
            {
                IisHelper.StartSite(appName + ".Server");
                IisHelper.StartSite(appName + ".Client");
            }

            Directory.Delete(backupPath, true);
            IisHelper.UpdateSitePort(appName + ".Server", schemaDeployment.IpAddress, schemaDeployment.ServerPort);

            _log.Info($"UpdateAppAsync - updated application {appName} by user {_currentUserDataService.UserName.Value}");
        }

        public async Task DeleteAppAsync(int applicationId)
        {
            var appName = await GetAppNameAsync(applicationId);
            _log.Info($"DeleteAppAsync - deleting application {appName} by user {_currentUserDataService.UserName.Value}");

            await RemoveAppAsync(applicationId, appName);

            _log.Info($"DeleteAppAsync - deleted application {appName} by user {_currentUserDataService.UserName.Value}");
        }

        private async Task<string> GetAppNameAsync(int applicationId)
        {
            var application = (await GetAllApplicationsAsync()).FirstOrDefault(app => app.Id == applicationId);

            if (application == null)
            {
                throw new ArgumentException(string.Format(ExceptionMessages.ApplicationNotFound, applicationId));
            }

            return application.Title;
        }

        /// <summary>
        /// The tables have passed SqlWhitelistValidator before they reach the database.
        /// </summary>
        private Task CreateDatabaseAsync(string dbName, string tablesSql)
        {
            return _dbManager.Value.DataExecAsync("usp_Create_Database", new
            {
                DbName = dbName,
                TablesSql = SqlHelper.SetTableNamesIntoSquareBrackets(tablesSql),
                ProjectDirectory = string.Empty,
                IsLocalDb = false
            });
        }

        private async Task RemoveAppAsync(int applicationId, string appName)
        {
            IisHelper.DeleteSite(appName + ".Client");
            IisHelper.DeleteSite(appName + ".Server");

            await _dbManager.Value.DataExecAsync("usp_Drop_Database", new { DbName = appName });

            var appPath = Path.Combine(WidgetsConstants.WidgetsDirectoryPath, appName);
            if (Directory.Exists(appPath))
            {
                Directory.Delete(appPath, true);
            }

            await _dbManager.Value.DataExecAsync("usp_Delete_Generic", new { Ids = applicationId.ToString(), schema = "dbo", table = "_Widgets" });
        }

        private void HandleBackEnd(SchemaDeploymentViewModel schemaDeployment)
        {
            ZipHelper.ExtractArchive(Path.Combine(WidgetsConstants.WidgetsDirectoryPath, schemaDeployment.DbName), WidgetsConstants.TemplateProjectZipFilePath);
            Base44Helper.GenerateBackEndFiles(WidgetsConstants.WidgetsDirectoryPath, schemaDeployment);

            // The generated back end reaches the application's own database on the server's
            // database server.
            var connectionStringBuilder = new DbConnectionStringBuilder
            {
                ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString
            };
            connectionStringBuilder["Database"] = schemaDeployment.DbName;
            var webConfigPath = string.Format(WidgetsConstants.WidgetsBEWebConfigFilePathFormat, schemaDeployment.DbName);
            File.WriteAllText(webConfigPath, File.ReadAllText(webConfigPath)
                .Replace(Common.Domain.Constants.WidgetsConstants.ConnectionStringStub, connectionStringBuilder.ConnectionString.Replace("\"", string.Empty)));

            Base44Helper.RebuildApplication(string.Format(WidgetsConstants.WidgetsCsprojFilePathFormat, schemaDeployment.DbName));
            Base44Helper.SetPortGlobally(schemaDeployment.ServerPort);
        }

        private void HandleFrontEnd(SchemaDeploymentViewModel schemaDeployment)
        {
            var frontEndPath = string.Format(WidgetsConstants.WidgetFrontEndDirectoryPath, schemaDeployment.DbName);
            var installFolder = Path.GetDirectoryName(WidgetsConstants.MonitorsAnywhereApplicationPath) + "\\";

            Base44Helper.DeployFrontEnd(schemaDeployment, frontEndPath, schemaDeployment.DbName, installFolder, message => _log.Info(message));
        }
    }
}
