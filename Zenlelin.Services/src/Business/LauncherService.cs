/*
 * Manages launcher records, their features per playlist item, and launcher images for the current
 * user's company. Read methods pass through to the unit of work's launcher repositories and return
 * lists. Write methods log the acting user's name before and after the change. Uploaded images are
 * streamed into a folder beside the web client, checked by extension, renamed to a generated name,
 * and that name is returned to the caller.
 */
using log4net;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using File = System.IO.File;

namespace Zenlelin.Services.Business
{
    public class LauncherService : ILauncherService
    {
        private readonly ICurrentUserDataService _currentUserDataService;
        /// <summary>
        /// Computed when each instance is created, from HttpContext.Current, so the service must be
        /// constructed while an HTTP request context is present.
        /// </summary>
        private readonly string _launcherImagesPath = LauncherImagePath();
        private readonly ILog _log;
        private readonly IUnitOfWork _unitOfWork;

        public LauncherService(IUnitOfWork unitOfWork, ILog logger, ICurrentUserDataService currentUserDataService)
        {
            _unitOfWork = unitOfWork;
            _log = logger;
            _currentUserDataService = currentUserDataService;
        }

        public async Task<List<Launcher>> GetAllLaunchersByCompanyAsync(int companyId)
        {
            // The boolean argument is true here and false in the generic, local and machine
            // queries; its effect is decided by the repository.
            return (await _unitOfWork.LaunchersRepository.GetAllAsync(companyId, true)).ToList();
        }

        public async Task<List<Launcher>> GetAllGenericLaunchersByCompanyAsync(int companyId)
        {
            return (await _unitOfWork.LaunchersRepository.GetGenericByCompanyAsync(companyId, false)).ToList();
        }

        public async Task<List<Launcher>> GetAllLocalLaunchersByCompanyAsync(int companyId)
        {
            return (await _unitOfWork.LaunchersRepository.GetLocalByCompanyAsync(companyId, false)).ToList();
        }

        public async Task<List<Launcher>> GetLocalByMachineAsync(string physicalAddress)
        {
            return (await _unitOfWork.LaunchersRepository.GetByMachineAsync(physicalAddress, false)).ToList();
        }

        public async Task DeleteLauncher(int id)
        {
            _log.Info($"DeleteLauncher - Deleting launcher {id} " +
                      $"by user " + _currentUserDataService.UserName.Value);

            await _unitOfWork.LaunchersRepository.DeleteAsync(new int[] { id });

            _log.Info($"DeleteLauncher - Deleted launcher {id} " +
                      $"by user " + _currentUserDataService.UserName.Value);
        }

        public async Task<Launcher> SetLauncherAsync(Launcher target)
        {
            _log.Info($"SetLauncherAsync - Setting launcher " + target?.LauncherTitle +
                            $" by user " + _currentUserDataService.UserName.Value);

            // An Id of 0 marks a launcher not yet stored. It is inserted with the current user's
            // company id and user id stamped on it. Any other Id updates the existing row with the
            // values exactly as supplied.
            if (target.Id == 0)
            {
                target.CompanyId = _currentUserDataService.CompanyId.Value;
                target.UserId = _currentUserDataService.UserId.Value;

                var launcher = await _unitOfWork.LaunchersRepository.AddAsync(target);

                _log.Info($"SetLauncherAsync - Added launcher " + target?.LauncherTitle +
                            $" by user " + _currentUserDataService.UserName.Value);

                // The entity returned by AddAsync, not the input object, is what the caller
                // receives.
                return launcher;
            }
            else
            {
                var launcher = await _unitOfWork.LaunchersRepository.UpdateAsync(target);

                _log.Info($"SetLauncherAsync - Updated launcher " + target?.LauncherTitle +
                            $" by user " + _currentUserDataService.UserName.Value);

                return launcher;
            }

        }

        public async Task<List<LauncherFeature>> GetLauncherFeaturesByLauncherIdAsync(int launcherId, int playlistItemId)
        {
            // The launcher is loaded so its executable name can be checked for the fallback below.
            var launcher = await _unitOfWork.LaunchersRepository.GetOneAsync(launcherId);

            var test = (await _unitOfWork.LauncherFeaturesRepository.GetAllByLauncherId(launcherId, playlistItemId)).ToList();

            // If no features are stored for this launcher and playlist item, and the lower-cased
            // executable name contains the checked file name, one default feature with value "0"
            // is returned. That feature is built in memory and never saved. Because the name is
            // lowered first, a match does not depend on case.
            if (test.Count == 0 && launcher.ExecutableName.ToLower().Contains("vlc.exe"))
                test = new List<LauncherFeature>
                {
                    new LauncherFeature()
                    {
                        LauncherId = launcherId,
                        FeatureKey = "Strech_To_Fit",
                        PlaylistItemId = playlistItemId,
                        FeatureValue = "0"
                    }
                };

            return test;
        }

        public async Task SetLauncherFeaturesAsync(LauncherFeature target)
        {
            _log.Info($"SetLauncherFeaturesAsync - Setting launcher " + target?.Launcher?.LauncherTitle + " features" +
                            $" by user " + _currentUserDataService.UserName.Value);

            // Only the launcher id, key, value and playlist item id are passed on, so other
            // properties of target, including the Launcher used in the log lines, play no part in
            // what is stored.
            await _unitOfWork.LauncherFeaturesRepository.SetLauncherFeature(target.LauncherId, target.FeatureKey, target.FeatureValue, target.PlaylistItemId);


            _log.Info($"SetLauncherFeaturesAsync - Setted launcher " + target?.Launcher?.LauncherTitle + " features" +
                            $" by user " + _currentUserDataService.UserName.Value);
        }

        public async Task<string> UploadLauncherImageAsync(HttpRequestMessage request)
        {
            _log.Info($"UploadLauncherImageAsync - Uploading launcher image" +
                $" by user " + _currentUserDataService.UserName.Value);

            //Create folder if they don't exist
            if (!Directory.Exists(_launcherImagesPath))
            {
                Directory.CreateDirectory(_launcherImagesPath);
            }


            // The provider writes each uploaded file part into the images folder under a temporary
            // local name. The loop below then validates and renames that file.
            var provider = new MultipartFormDataStreamProvider(_launcherImagesPath);
            await request.Content.ReadAsMultipartAsync(provider);

            foreach (var file in provider.FileData)
            {
                // The Content-Disposition file name can arrive quoted, so quotes are stripped
                // before the extension is read. For example, "\"Logo.PNG\"" becomes Logo.PNG with
                // extension .PNG, which passes the case-insensitive check.
                var fileName = file.Headers.ContentDisposition.FileName.Replace("\"", "");
                var extension = Path.GetExtension(fileName);
                if (!new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".ico", ".webp", ".svg" }.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    // A rejected file is deleted from disk before throwing, so its temporary copy
                    // is not left in the images folder.
                    File.Delete(file.LocalFileName);
                    throw new ArgumentException("The image type is not supported");
                }
                // The stored name keeps only the client's extension, prefixed with image___ and a
                // new GUID. This means the client's base name never reaches the file path, and two
                // uploads do not share a name.
                fileName = $"image___{Guid.NewGuid()}{extension}";

                var guid = fileName;
                // The target path joins the folder and the generated name with a backslash.
                var newFile = _launcherImagesPath + "\\" + Path.GetFileName(fileName);

                File.Move(file.LocalFileName, newFile);

                _log.Info($"UploadLauncherImageAsync - Uploaded launcher image {guid}" +
                    $" by user " + _currentUserDataService.UserName.Value);

                // Returning inside the loop means only the first file part is handled, and its
                // generated name is the result.
                return guid;
            }

            // Reached only when the multipart body contained no file parts.
            throw new ArgumentException("The image was lost");
        }

        public async Task<string> SetDefaultLauncherImageAsync(int launcherId)
        {
            _log.Info($"SetDefaultLauncherImageAsync - Setting default launcher {launcherId} image " +
                      $"by user " + _currentUserDataService.UserName.Value);

            // After the repository resets the image, the launcher is read back so the caller gets
            // the resulting image value, or null when no launcher comes back.
            await _unitOfWork.LaunchersRepository.SetDefaultLauncherImageAsync(launcherId);

            var result = await _unitOfWork.LaunchersRepository.GetOneAsync(launcherId);

            return result?.LauncherImage;
        }

        public async Task UpdateLaunchersPositions(List<LauncherPositionViewModel> launchersPositions)
        {
            // Logs one line per position change; a single repository call then applies all of
            // them.
            foreach (var launcher in launchersPositions)
            {
                _log.Info($"UpdateLaunchersPositions - Updating launcher {launcher.Id} position to {launcher.Position} " +
                          $"by user " + _currentUserDataService.UserName.Value);
            }

            await _unitOfWork.LaunchersRepository.UpdatePositionsAsync(launchersPositions);
        }

        private static string LauncherImagePath()
        {
            // Starts from the physical path of the application root and walks two directory levels
            // up. For example, if MapPath returns D:\sites\app\api, the two calls give D:\sites.
            var applicationPath = HttpContext.Current.Server.MapPath("~");
            applicationPath = Path.GetDirectoryName(Path.GetDirectoryName(applicationPath));

            // The folder name at that level picks which relative path leads to the images folder.
            // Only an exact, case-sensitive match selects the second layout.
            if (Path.GetFileName(applicationPath) != "Monitors AnyWhere")
            {
                return Path.Combine(applicationPath, @"Web.Client\assets\icons\launcher-images");
            }
            else
            {
                return Path.Combine(applicationPath, @"monitorsanywhere\src\assets\icons\launcher-images");
            }
        }
    }
}
