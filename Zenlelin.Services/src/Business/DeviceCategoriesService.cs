/*
 * Creates, updates, deletes and shares device categories, then pushes fresh category lists to the
 * affected web users through a SignalR hub. Each write goes through the unit of work's device
 * category repository, and a notification follows it. Notifying works in two steps: first the
 * users linked to a category are resolved, then each of them is sent their whole current category
 * list. The current user service supplies the user name for log lines and, on create, the company
 * and user id.
 */
using log4net;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelin.Services.Business
{
    public class DeviceCategoriesService : IDeviceCategoriesService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly RoleManager<IdentityRole> _roleManager;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly ILog _log;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Used only to call a client method on hub groups, and each group is named by a user id.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;

        public DeviceCategoriesService(UserManager<ApplicationUser> userManager,
                                       RoleManager<IdentityRole> roleManager,
                                       ICurrentUserDataService currentUserDataService,
                                       IUnitOfWork unitOfWork,
                                        ILog logger,
                                        IHubContext gatewayHubContext)
        {
            _userManager = userManager;
            _roleManager = roleManager;
            _currentUserDataService = currentUserDataService;
            _unitOfWork = unitOfWork;
            _log = logger;
            _gatewayHubContext = gatewayHubContext;
        }

        public async Task CreateCategoryAsync(CreateCategoryViewModel category)
        {
            _log.Info($"CreateCategoryAsync - creating category with name {category.Name} by user {_currentUserDataService.UserName.Value}");

            var deviceCategory = new DeviceCategory
            {
                Name = category.Name,
                Description = category.Description,
                Color = category.Color
            };

            // The new row's Id from AddAsync is needed to build the sharing relations below.
            var deviceCategoryId = (await _unitOfWork.DeviceCategoryRepository.AddAsync(deviceCategory)).Id;

            // Fetches the administrator-role users of the current user's company. The role enum is
            // passed as its integer value.
            var admins = await _unitOfWork.UserRepository.GetUsersByRoleAsync(Convert.ToInt32(UserRole.Administrator), _currentUserDataService.CompanyId.Value, true);
            // The creator is added only when not already listed, so no one gets two relations to
            // the new category. For example, 2 admins plus a creator who is not an admin gives 3
            // relations.
            if (!admins.Contains(_currentUserDataService.UserId.Value))
            {
                admins.Add(_currentUserDataService.UserId.Value);
            }

            foreach (var admin in admins)
            {
                var relation = new UserDeviceCategoryRelation
                {
                    CategoryId = deviceCategoryId,
                    UserId = admin,
                };
                // Every share starts its own notification round. With 3 relations, related users
                // are looked up and messaged 3 times, and each round sees only the relations added
                // so far.
                await ShareDeviceCategoryWithUserAsync(relation, notifyUsers: true);
            }

            _log.Info($"CreateCategoryAsync - created category with name {category.Name} by user {_currentUserDataService.UserName.Value}");
        }

        public async Task<List<DeviceCategory>> GetAllCategoriesByUserAsync(string userId)
        {
            return (await _unitOfWork.DeviceCategoryRepository.GetByUserAsync(userId)).ToList();
        }

        public async Task<List<DeviceCategory>> GetAllCategoriesByCurrentUserAsync()
        {
            var userId = _currentUserDataService.UserId.Value;
            return await GetAllCategoriesByUserAsync(userId);
        }

        public async Task DeleteCategoryAsync(int id)
        {
            _log.Info($"DeleteCategoryAsync with id: {id} by user {_currentUserDataService.UserName.Value}");

            // The related users are read before the delete so they can still be notified once the
            // category is gone.
            var relatedUsers = await _unitOfWork.DeviceCategoryRepository.SelectUsersRelatedToDeviceCategorySharingConsideredAsync(id);
            await _unitOfWork.DeviceCategoryRepository.DeleteAsync(new int[] { id });

            _log.Info($"Deleted category with id: {id} by user {_currentUserDataService.UserName.Value}");

            // Passing a string array selects the params overload, which skips the lookup by
            // category id.
            await _notifyRelatedWebUsersDeviceCategoryChangedAsync(relatedUsers.ToArray());
        }

        public async Task UpdateCategoryAsync(UpdateCategoryViewModel category)
        {
            _log.Info($"UpdateCategoryAsync with name: {category.Name} by user {_currentUserDataService.UserName.Value}");

            // Only name, description and colour are copied onto the stored entity, so its other
            // fields keep their stored values.
            var target = await _unitOfWork.DeviceCategoryRepository.GetOneAsync(category.Id);
            target.Name = category.Name;
            target.Description = category.Description;
            target.Color = category.Color;

            var result = await _unitOfWork.DeviceCategoryRepository.UpdateAsync(target);

            _log.Info($"Updated category with name: {category.Name} by user {_currentUserDataService.UserName.Value}");

            await _notifyRelatedWebUsersDeviceCategoryChangedAsync(result.Id);
        }

        /// <summary>
        /// Stores one user-to-category relation. When notifyUsers is false, no hub message is sent.
        /// </summary>
        public async Task ShareDeviceCategoryWithUserAsync(UserDeviceCategoryRelation target, bool notifyUsers = true)
        {
            await _unitOfWork.DeviceCategoryRepository.AddUserDeviceCategoryRelationsAsync(target);

            if (notifyUsers)
            {
                await _notifyRelatedWebUsersDeviceCategoryChangedAsync(target.CategoryId);
            }
        }

        /// <summary>
        /// Looks up the users related to the category in the repository and passes them to the
        /// string-array overload.
        /// </summary>
        private async Task _notifyRelatedWebUsersDeviceCategoryChangedAsync(int? categoryId)
        {
            var relatedUsers = await _unitOfWork.DeviceCategoryRepository.SelectUsersRelatedToDeviceCategorySharingConsideredAsync(categoryId);
            await _notifyRelatedWebUsersDeviceCategoryChangedAsync(relatedUsers.ToArray());
        }

        /// <summary>
        /// For each user id, reloads that user's whole category list and sends it to the group
        /// named by that id, so clients always get a full list rather than a single change. An
        /// empty array sends nothing.
        /// </summary>
        private async Task _notifyRelatedWebUsersDeviceCategoryChangedAsync(params string[] relatedUsers)
        {
            foreach (var user in relatedUsers)
            {
                var currentUserDevices = await _unitOfWork.DeviceCategoryRepository.GetByUserAsync(user);

                // Clients.Group returns a dynamic proxy, so DeviceCategoriesUpdated is bound at
                // run time and calls the client handler of that name on each connection in the
                // group.
                await _gatewayHubContext.Clients.Group(user).DeviceCategoriesUpdated(currentUserDevices.ToList());
            }
        }
    }
}
