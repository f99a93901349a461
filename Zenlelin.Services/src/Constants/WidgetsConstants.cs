using Zenlelin.Common.Helpers;
using System.IO;

namespace Zenlelin.Services.Constants
{
    /// <summary>
    /// Widgets constants
    /// </summary>
    public static class WidgetsConstants
    {
        /// <summary>
        /// Path to base widgets directory
        /// </summary>
        public static readonly string MonitorsAnywhereApplicationPath = ProjectDirectoryHelper.GetApplicationPath();

        /// <summary>
        /// Name of project that is used as integration API example
        /// </summary>
        public static readonly string BaseApiProjectName = "ApiTemplate";

        /// <summary>
        /// Format to specify mdf file of widget
        /// </summary>
        public static readonly string WidgetMdfFilePathFormat = $@"{MonitorsAnywhereApplicationPath}\Web.Server\localDbDatabaseFiles\{{0}}.mdf";

        /// <summary>
        /// Format to specify Ldf file of widget
        /// </summary>
        public static readonly string WidgetLdfFilePathFormat = $@"{MonitorsAnywhereApplicationPath}\Web.Server\localDbDatabaseFiles\{{0}}_log.ldf";

        /// <summary>
        /// Path to base API project zip file
        /// </summary>
        public static readonly string TemplateProjectZipFilePath = $@"{MonitorsAnywhereApplicationPath}\Shared\{BaseApiProjectName}.zip";

        /// <summary>
        /// Widgets root directory path
        /// </summary>
        public static readonly string WidgetsDirectoryPath = $@"{MonitorsAnywhereApplicationPath}\Web.Server\Widgets";

        /// <summary>
        /// Widget front end directory path format
        /// </summary>
        public static readonly string WidgetFrontEndDirectoryPath = $@"{WidgetsDirectoryPath}\{{0}}\{{0}}Web";

        /// <summary>
        /// Widget updating front end directory path format
        /// </summary>
        public static readonly string WidgetUpdatingFrontEndDirectoryPath = $@"{WidgetsDirectoryPath}\{{0}}\{{1}}Web";

        /// <summary>
        /// Widget API/BE project directory path format
        /// </summary>
        public static readonly string WidgetProjectDirectoryPathFormat = $@"{WidgetsDirectoryPath}\{{0}}\{BaseApiProjectName}\{BaseApiProjectName}";

        /// <summary>
        /// Widget `web.config` file path format for BE/API project
        /// </summary>
        public static readonly string WidgetsBEWebConfigFilePathFormat = $@"{WidgetsDirectoryPath}\{{0}}\{BaseApiProjectName}\{BaseApiProjectName}\Web.config";

        /// <summary>
        /// Widget csproj file path format
        /// </summary>
        public static readonly string WidgetsCsprojFilePathFormat = $@"{WidgetsDirectoryPath}\{{0}}\{BaseApiProjectName}\{BaseApiProjectName}\{BaseApiProjectName}.csproj";

        /// <summary>
        /// Widget build dac file path format
        /// </summary>
        public static readonly string WidgetUpdatedDacFilePathFormat = $@"{WidgetsDirectoryPath}\{{0}}\dac.dacpac";

        /// <summary>
        /// Widget older app_data directory path
        /// </summary>
        public static readonly string WidgetAppDataDirectoryPathFormat = $@"{WidgetsDirectoryPath}\{{0}}\{BaseApiProjectName}\{BaseApiProjectName}\App_Data";
    }
}
