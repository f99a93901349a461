/*
 * Sets out application-level calls. It sends users a message with a notification type, relaunches
 * on machines given by physical address, lists applications as Widget entities, and validates,
 * creates, updates and deletes deployed application schemas.
 */
using Zenlelin.Common.Domain.Enums;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.WidgetsViewModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IApplicationService
    {
        Task NotifyUserWithMessageAsync(string message,
            ApplicationNotificationTypes type);

        void RelaunchAldeLix(List<string> physicalAddresses);

        Task<IEnumerable<Widget>> GetAllApplicationsAsync();
        /// <summary>
        /// Validation is void and synchronous, so its outcome is not handed back to the caller.
        /// </summary>
        void ValidateSchemaToFrontEnd(SchemaFEValidationViewModel schemaValidation);
        Task CreateAppAsync(SchemaDeploymentViewModel schemaDeployment);
        Task UpdateAppAsync(UpdateSchemaDeploymentViewModel schemaDeployment);
        /// <summary>
        /// Deletion is by integer id, while creation and update take deployment view models.
        /// </summary>
        Task DeleteAppAsync(int applicationId);
    }
}
