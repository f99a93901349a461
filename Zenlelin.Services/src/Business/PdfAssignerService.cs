/*
 * Backs the PDF assignment feature: it stores uploaded PDFs under the Files folder, manages
 * PdfPlaylist records and settings, and turns one PdfPlaylist into a separate single-item playlist
 * for every active monitor in the chosen monitor tags. Monitors and tags are always matched on the
 * pair of MonitorHandler and MachinePhysicalAddress. RecreatePlaylistsForTagsAsync is the main
 * flow: it loads and checks the PDF playlist, links it to the tags, and gathers the matching
 * monitors. It then drops monitors whose title yields no page parameter or whose address differs
 * from a local-file playlist, deletes their old playlists, and creates and assigns the new ones.
 * SAPApiDownloadFile asks the configured server for a download link and pushes it over SignalR to
 * the group named by a physical address. Field initialization and upload read HttpContext.Current,
 * so both must run inside a live web request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using AutoMapper;
using log4net;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels;
using Zenlelin.Domain.Core.ViewModels.MonitorViewModels;
using Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Helpers;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using File = Zenlelin.Domain.Core.Entities.File;

namespace Zenlelin.Services.Business
{
    public class PdfAssignerService : IPdfAssignerService
    {
        private readonly IMonitorService _monitorService;
        private readonly IMonitorTagService _monitorTagService;
        private readonly IPlaylistService _playlistService;
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILog _logger;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IMapper _mapper;
        private readonly IValidationService _validationService;
        /// <summary>
        /// SignalR hub context used only by SAPApiDownloadFile, which sends a client call to the
        /// group named after a machine physical address.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        /// <summary>
        /// Resolved once when the service is constructed, from HttpContext.Current, so constructing
        /// the service outside a request fails; UploadPdfFileAsync creates this folder if needed
        /// and saves every upload into it.
        /// </summary>
        private readonly string _root = HttpContext.Current.Server.MapPath("~/Files");

        public PdfAssignerService(IMonitorService monitorService, IMonitorTagService monitorTagService,
            IUnitOfWork unitOfWork, ILog logger, ICurrentUserDataService currentUserDataService, IPlaylistService playlistService,
            IMapper mapper, IValidationService validationService, IHubContext gatewayContext)
        {
            _monitorService = monitorService;
            _monitorTagService = monitorTagService;
            _unitOfWork = unitOfWork;
            _logger = logger;
            _currentUserDataService = currentUserDataService;
            _playlistService = playlistService;
            _mapper = mapper;
            _validationService = validationService;
            _gatewayHubContext = gatewayContext;
        }

        /// <summary>
        /// Both lists are scoped to the current user by the called services, and the feature check
        /// runs before either is loaded, so a disallowed caller triggers no data access.
        /// </summary>
        public async Task<IEnumerable<MonitorsGroupedByTagsViewModel>> GetMonitorsGroupedByTagsAsync()
        {
            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            IEnumerable<MonitorTagViewModel> monitorTags = await _monitorTagService.GetAllMonitorTagsByUserAsync();

            List<Monitor> monitors = await _monitorService.GetActiveMonitorsByUserAsync();

            return GroupMonitorsByTags(monitorTags, monitors);
        }

        /// <summary>
        /// Builds one group per tag, in tag order, including tags that match no monitor (their
        /// Monitors list is empty). A monitor listed in two tags shows up in both groups, and a
        /// monitor in no tag shows up in none. For example, a tag holding key (handler 1, address
        /// A) picks up only the monitor with exactly handler 1 on address A, not handler 1 on
        /// address B.
        /// </summary>
        private IEnumerable<MonitorsGroupedByTagsViewModel> GroupMonitorsByTags(IEnumerable<MonitorTagViewModel> monitorTags,
            IEnumerable<Monitor> monitors)
        {
            List<MonitorsGroupedByTagsViewModel> monitorsSortedByTag = new List<MonitorsGroupedByTagsViewModel>();
            foreach (var monitorTag in monitorTags)
            {
                var monitorsByTag = monitors.Where(monitor =>
                    monitorTag.AssignedMonitorKeys.Any(key =>
                        key.MonitorHandler == monitor.MonitorHandler &&
                        key.MachinePhysicalAddress == monitor.MachinePhysicalAddress)).ToList();
                MonitorsGroupedByTagsViewModel takeMonitorsGrouped = new MonitorsGroupedByTagsViewModel
                {
                    MonitorTagViewModel = monitorTag,
                    Monitors = monitorsByTag
                };

                monitorsSortedByTag.Add(takeMonitorsGrouped);
            }
            return monitorsSortedByTag;
        }

        /// <summary>
        /// Order matters here: feature check, folder creation, then a file-count check before the
        /// first posted file is read, then the extension check, and only after that the disk write
        /// and the record insert.
        /// </summary>
        public async Task<File> UploadPdfFileAsync()
        {
            _logger.Info($"UploadPdfFileAsync - Uploading PDF file by user {_currentUserDataService.UserName.Value}");

            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            if (!Directory.Exists(_root))
            {
                Directory.CreateDirectory(_root);
            }

            // The request must carry exactly ExpectedFilesCount files; this check runs before the
            // file at FirstAttachedFileIndex is read.
            ValidateFilesCount();

            HttpPostedFile attachedFile = HttpContext.Current.Request.Files.Get(ValueConstants.FirstAttachedFileIndex);
            ValidationHelper.ValidateDoesItemExist(attachedFile, ExceptionMessages.FileNotFound);

            // Only the name's extension is checked (lower-cased against PdfFileExtension), so
            // "Report.PDF" passes; the file's bytes are not inspected.
            ValidateFileExtensionIsPdf(attachedFile.FileName);

            // The record starts inactive. Size is the byte length divided by BytesInKilobyte and
            // rounded to RoundingValue places; with 1024 and 2, for example, a 1536-byte upload is
            // stored as 1.5.
            File savedFile = new File
            {
                Id = Guid.NewGuid().ToString(),
                IsActive = false,
                Title = attachedFile.FileName,
                Size = Math.Round((double) attachedFile.ContentLength / ValueConstants.BytesInKilobyte,
                    ValueConstants.RoundingValue),
                UserId = _currentUserDataService.UserId.Value
            };

            // The disk name inserts "___" and the new GUID before the extension, so "plan.pdf"
            // with Id "g1" becomes "plan___g1.pdf". Two uploads with the same title therefore
            // never overwrite each other, while Title keeps the name the user sent.
            savedFile.FileName = Path.GetFileNameWithoutExtension(savedFile.Title) + "___" +
                                               savedFile.Id +
                                               Path.GetExtension(savedFile.Title);
            string savedFilePath = Path.Combine(_root, savedFile.FileName);

            attachedFile.SaveAs(savedFilePath);
            await _unitOfWork.FilesRepository.AddAsync(savedFile);
            
            _logger.Info($"UploadPdfFileAsync - Uploaded PDF file by user {_currentUserDataService.UserName.Value}");
            return savedFile;
        }

        public async Task<IEnumerable<File>> GetRecentPdfFilesAsync()
        {
            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            // Scoped to the current user's id; which files count as recent is decided by the
            // repository query.
            return await _unitOfWork.PdfPlaylistRepository.GetRecentPdfFilesAsync(
                _currentUserDataService.UserId.Value);
        }

        /// <summary>
        /// Returns the titles of monitors that were skipped, split by reason; every other monitor
        /// in the selected tags ends up with a freshly created playlist in place of its old one.
        /// </summary>
        public async Task<MissedMonitorsWhileRecreatingPlaylistsViewModel> RecreatePlaylistsForTagsAsync(UpdateMonitorsPlaylistViewModel updateMonitorsPlaylistViewModel)
        {
            _logger.Info($"RecreatePlaylistsForTagsAsync - Recreating playlist by user {_currentUserDataService.UserName.Value}");

            _validationService.ValidateIsPDFAssignerFeatureAllowed();
            PdfPlaylist pdfPlaylist = await _unitOfWork.PdfPlaylistRepository.GetPdfPlaylistsByIdAsync(updateMonitorsPlaylistViewModel.PdfPlaylistId);
            ValidationHelper.ValidateDoesItemExist(pdfPlaylist, ExceptionMessages.PdfPlaylistWasNotFound);
            // A playlist with both FileId and Path set is rejected before any tag or monitor is
            // touched.
            ValidatePdfPlaylistContainSingleContent(pdfPlaylist);

            // Tag links are written before monitors are gathered. With a null or empty tag list
            // this step is skipped, GetMonitorsForRecreationAsync returns no monitors, and the
            // result holds two empty lists.
            if (updateMonitorsPlaylistViewModel.MonitorTagIds != null && updateMonitorsPlaylistViewModel.MonitorTagIds.Any())
            {
                foreach (var id in updateMonitorsPlaylistViewModel.MonitorTagIds)
                {
                    await _unitOfWork.MonitorTagRepository.AssignPdfPlaylistToMonitorTagAsync(id,
                        updateMonitorsPlaylistViewModel.PdfPlaylistId);
                }
            }

            // Materialized as a List because the two cut-off helpers below remove skipped monitors
            // from this same collection, and only what remains is deleted and recreated.
            List<Monitor> monitorsForRecreation = (await GetMonitorsForRecreationAsync(updateMonitorsPlaylistViewModel.MonitorTagIds)).ToList();

            // Initializers run in textual order, so naming is checked first. A monitor that fails
            // both checks is already removed by then and is reported only under
            // MonitorsWithBadNaming.
            MissedMonitorsWhileRecreatingPlaylistsViewModel missedMonitorsViewModel =
                new MissedMonitorsWhileRecreatingPlaylistsViewModel
                {
                    MonitorsWithBadNaming = CutOffMonitorsWithInvalidNaming(monitorsForRecreation),
                    MonitorsWithNotAppropriatePhysicalAddress = CutOffMonitorsWithInvalidMachineAddress(monitorsForRecreation, pdfPlaylist)
                };

            // Old playlists are deleted only after the cut-offs, so skipped monitors keep their
            // current assignment.
            await DeleteOldPlaylistsAsync(monitorsForRecreation);

            await RecreatePlaylistsAsync(monitorsForRecreation, pdfPlaylist);
            
            _logger.Info($"RecreatePlaylistsForTagsAsync - Recreated playlist by user {_currentUserDataService.UserName.Value}");

            return missedMonitorsViewModel;
        }

        /// <summary>
        /// Removes, in place, every monitor whose title GetCustomParametersFromMonitorTitle
        /// rejects, and returns their titles. Matches are collected first and removed in a second
        /// loop, because removing from a collection while enumerating it throws.
        /// </summary>
        private IEnumerable<string> CutOffMonitorsWithInvalidNaming(ICollection<Monitor> monitors)
        {
            List<Monitor> monitorsForCutOff = new List<Monitor>();
            foreach (var monitor in monitors)
            {
                if (GetCustomParametersFromMonitorTitle(monitor.MonitorTitle) == null)
                {
                    monitorsForCutOff.Add(monitor);
                }
            }

            foreach (var monitor in monitorsForCutOff)
            {
                monitors.Remove(monitor);
            }

            return monitorsForCutOff.Select(monitor => monitor.MonitorTitle);
        }

        /// <summary>
        /// Applies only to local-file playlists, meaning both MachinePhysicalAddress and Path are
        /// set. It removes every monitor on a different machine address, for example any monitor
        /// not on address A when the playlist points at A. For any other playlist nothing is
        /// removed and an empty list is returned.
        /// </summary>
        private IEnumerable<string> CutOffMonitorsWithInvalidMachineAddress(ICollection<Monitor> monitors, PdfPlaylist pdfPlaylist)
        {
            List<string> monitorTitles = new List<string>();
            if (pdfPlaylist.MachinePhysicalAddress != null && pdfPlaylist.Path != null)
            {
                List<Monitor> monitorsForCutOff = new List<Monitor>();
                foreach (var monitor in monitors)
                {
                    if (monitor.MachinePhysicalAddress != pdfPlaylist.MachinePhysicalAddress)
                    {
                        monitorsForCutOff.Add(monitor);
                    }
                }

                foreach (var monitor in monitorsForCutOff)
                {
                    monitors.Remove(monitor);
                }

                monitorTitles = monitorsForCutOff.Select(monitor => monitor.MonitorTitle).ToList();
                return monitorTitles;
            }

            return monitorTitles;
        }

        public async Task<IEnumerable<PdfPlaylistViewModel>> GetAllPdfPlaylistsByCurrentUserAsync()
        {
            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            // Scoped to the current user's id, then mapped to view models as a whole sequence.
            var pdfPlaylists = await _unitOfWork.PdfPlaylistRepository.GetPdfPlaylistsByUserIdAsync(_currentUserDataService.UserId.Value);

            return _mapper.Map<IEnumerable<PdfPlaylistViewModel>>(pdfPlaylists);

        }

        public async Task<PdfPlaylistViewModel> CreatePdfPlaylistAsync(CreatePdfPlaylistViewModel createPdfPlaylistViewModel)
        {
            _logger.Info($"CreatePdfPlaylistAsync - Creating PDF playlist by user {_currentUserDataService.UserName.Value}");

            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            PdfPlaylist newPdfPlaylist = _mapper.Map<PdfPlaylist>(createPdfPlaylistViewModel);
            // The owner is always the current user, overwriting whatever the mapping produced.
            newPdfPlaylist.UserId = _currentUserDataService.UserId.Value;

            // Both checks run before the insert, so an invalid playlist is never stored.
            ValidateLocalFileHasMachinePhysicalAddress(newPdfPlaylist);
            ValidatePdfPlaylistContainSingleContent(newPdfPlaylist);

            PdfPlaylist createdPdfPlaylist = await _unitOfWork.PdfPlaylistRepository.AddPdfPlaylistAsync(newPdfPlaylist);

            PdfPlaylistViewModel pdfPlaylistViewModel =
                _mapper.Map<PdfPlaylistViewModel>(createdPdfPlaylist);

            _logger.Info($"CreatePdfPlaylistAsync - Created PDF playlist by user {_currentUserDataService.UserName.Value}");

            return pdfPlaylistViewModel;
        }

        /// <summary>
        /// A playlist that points at a local Path must name the machine that holds it; otherwise it
        /// could not be limited to that machine's monitors during recreation.
        /// </summary>
        private void ValidateLocalFileHasMachinePhysicalAddress(PdfPlaylist pdfPlaylist)
        {
            if (pdfPlaylist.Path != null && pdfPlaylist.MachinePhysicalAddress == null)
            {
                throw new InvalidOperationException(ExceptionMessages.PdfPlaylistWithLocalFileDoesNotContainPhysicalAddress);
            }
        }

        /// <summary>
        /// At most one content source is allowed. A playlist with neither FileId nor Path passes
        /// this check and later produces an item without links in GetCreatePlaylistViewModelAsync.
        /// </summary>
        private void ValidatePdfPlaylistContainSingleContent(PdfPlaylist pdfPlaylist)
        {
            if (pdfPlaylist.FileId != null && pdfPlaylist.Path != null)
            {
                throw new InvalidOperationException(ExceptionMessages.PdfPlaylistContainTwoTypesOfContent);
            }
        }

        public async Task DeletePdfPlaylistAsync(int id)
        {
            _logger.Info($"DeletePdfPlaylistAsync - Deleting PDF playlist with Id: {id} " + $"by user {_currentUserDataService.UserName.Value}");

            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            await _unitOfWork.PdfPlaylistRepository.DeletePdfPlaylistByIdAsync(id);

            _logger.Info($"DeletePdfPlaylistAsync - Deleted PDF playlist with Id: {id} " + $"by user {_currentUserDataService.UserName.Value}");
        }

        public async Task<string> GetFileTitleByFileIdAsync(string id)
        {
            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            return await _unitOfWork.PdfPlaylistRepository.GetFileTitleByFileIdAsync(id);
        }

        public async Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress)
        {
            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            return await _unitOfWork.PdfPlaylistRepository.GetLocationNameByPhysicalAddressAsync(physicalAddress);
        }

        public async Task<PdfPlaylistViewModel> UpdatePdfPlaylistAsync(int id,
            UpdatePdfPlaylistViewModel updatePdfPlaylistViewModel)
        {
            _logger.Info($"UpdatePdfPlaylistAsync - Updating PDF playlist with Id: {id} " + $"by user {_currentUserDataService.UserName.Value}");

            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            // The view model is mapped to a new entity and handed to the repository together with
            // the id; this method sets no owner and runs no content checks itself.
            PdfPlaylist newPdfPlaylist = _mapper.Map<PdfPlaylist>(updatePdfPlaylistViewModel);

            PdfPlaylist updatedPdfPlaylist = await _unitOfWork.PdfPlaylistRepository.UpdatePdfPlaylistAsync(id, newPdfPlaylist);

            PdfPlaylistViewModel pdfPlaylistViewModel =
                _mapper.Map<PdfPlaylistViewModel>(updatedPdfPlaylist);

            _logger.Info($"UpdatePdfPlaylistAsync - Updated PDF playlist with Id: {id} " + $"by user {_currentUserDataService.UserName.Value}");

            return pdfPlaylistViewModel;
        }

        /// <summary>
        /// Builds the request URL as ServerUrl/material/cell; for example, ServerUrl "base",
        /// material "M1" and cell "C2" give "base/M1/C2". Server address, credentials and download
        /// folder all come from the stored settings.
        /// </summary>
        public async Task<string> SAPApiDownloadFile(string material, string cell, string physicalAddress)
        {
            PdfAssignerSettings settings = await _unitOfWork.PdfPlaylistRepository.GetPdfSettings();

            string url = settings.ServerUrl + "/" + material + "/" + cell;
            var result = "";
            var fileNameTrimmed = "";

            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Basic authentication: the ASCII bytes of "username:password" from settings,
                    // Base64-encoded, sent as the Authorization header on this client.
                    var credentialBytes = Encoding.ASCII.GetBytes($"{settings.Username}:{settings.Password}");
                    var authHeaderVlue = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credentialBytes));
                    httpClient.DefaultRequestHeaders.Authorization = authHeaderVlue;

                    using (var response = await httpClient.GetAsync(url))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            result = await response.Content.ReadAsStringAsync();
                            // A success response must have a body that is an absolute URI; its
                            // query is split on '&' and the first piece containing "compId" is
                            // kept.
                            if (Uri.TryCreate(result, UriKind.Absolute, out Uri uriResult))
                            {
                                var fileName = uriResult.Query.Split('&').Where(x => x.Contains("compId")).FirstOrDefault();
                                // Keeps everything after the first '='. For example, query
                                // "?a=1&compId=doc.pdf" gives the piece "compId=doc.pdf" and then
                                // "doc.pdf"; if compId comes first, "?compId=doc.pdf" yields the
                                // same result.
                                fileNameTrimmed = fileName.Substring(fileName.IndexOf('=') + 1);
                                await _monitorService.GetActiveMonitorsByUserAsync();

                                // Only clients in the group named after physicalAddress receive
                                // DownloadFileFromLink, with the link and a target path of
                                // DownloadFilePath, a backslash, and the bare file name.
                                // Path.GetFileName drops any directory part of the compId value.
                                _gatewayHubContext.Clients.Group(physicalAddress).DownloadFileFromLink(result,
                                   settings.DownloadFilePath + "\\" + Path.GetFileName(fileNameTrimmed));
                            }
                            else
                            {
                                // A success status whose body is not an absolute URI is reported
                                // with the body text as the message.
                                throw new Exception(result);
                            }
                        }
                        else
                        {
                            // Any non-success status becomes an exception whose message carries
                            // the status code.
                            result = $"API returned status code {response.StatusCode}";
                            throw new Exception(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the two thrown above, is logged and rethrown to the
                // caller; on success the method returns the trimmed file name.
                _logger.Error(ex);
                throw ex;
            }
            return fileNameTrimmed;
        }

        public async Task<bool> TestSAPConnection(string username, string password)
        {
            // The address is fixed in code here, not read from settings, so this test checks the
            // given credentials against that server only.
            var baseUrl = "http://erp.example:8000/sap/ztw_rest/OMS";

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var credentialBytes = Encoding.ASCII.GetBytes($"{username}:{password}");
                    var authHeaderVlue = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credentialBytes));
                    httpClient.DefaultRequestHeaders.Authorization = authHeaderVlue;

                    using (var response = await httpClient.GetAsync(baseUrl))
                    {
                        // True only for a success status code. Any exception, such as a network
                        // failure, is logged and turns into false instead of propagating.
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        public async Task UpdateSettings(PdfAssignerSettings settings)
        {
            _logger.Info("UpdateSettings - Updating PDF playlist settings by user " +
                $"{_currentUserDataService.UserName.Value}");

            
            // The settings object is passed to the repository as received.
            await _unitOfWork.PdfPlaylistRepository.UpdatePdfSettings(settings);

            _logger.Info("UpdateSettings - Updated PDF playlist settings by user " +
                $"{_currentUserDataService.UserName.Value}");
        }

        public async Task<PdfAssignerSettings> GetSettings()
        {
            return await _unitOfWork.PdfPlaylistRepository.GetPdfSettings();
        }

        /// <summary>
        /// Monitors are handled one at a time, each playlist being created and then assigned. If
        /// one fails, earlier monitors keep their new playlists, and the old playlists already
        /// deleted by the caller stay deleted.
        /// </summary>
        private async Task RecreatePlaylistsAsync(IEnumerable<Monitor> monitors, PdfPlaylist pdfPlaylist)
        {
            foreach (var monitor in monitors)
            {
                // Never null here, because CutOffMonitorsWithInvalidNaming has already removed
                // every monitor whose title gives no parameters.
                string customParameters = GetCustomParametersFromMonitorTitle(monitor.MonitorTitle);

                CreatePlaylistViewModel createPlaylistViewModel =
                    await GetCreatePlaylistViewModelAsync(monitor, pdfPlaylist, customParameters);

                DisplayPlaylistViewModel createdPlaylist =
                    await _playlistService.AddPlaylistAsync(createPlaylistViewModel);

                PluralAssignment pluralAssignment = GetPluralAssignmentModel(createdPlaylist.Id, monitor);

                await _monitorService.AssignPlaylistToMonitorsAsync(pluralAssignment);
            }
        }

        /// <summary>
        /// Wraps a single monitor key in a one-element array, so AssignPlaylistToMonitorsAsync
        /// assigns the playlist to just this monitor.
        /// </summary>
        private PluralAssignment GetPluralAssignmentModel(int playlistId, Monitor monitor)
        {
            PluralAssignment pluralAssignment = new PluralAssignment();
            pluralAssignment.IdPlaylist = playlistId;
            pluralAssignment.MonitorKeys = new[]
            {
                new MonitorKey
                {
                    MachinePhysicalAddress = monitor.MachinePhysicalAddress,
                    MonitorHandler = monitor.MonitorHandler
                }
            };

            return pluralAssignment;
        }

        /// <summary>
        /// Builds a non-repeating, one-item playlist named after the monitor, with a 5-minute item
        /// at position 0. IsLocal is true when the PDF playlist uses a Path. The launcher lookup
        /// runs once per monitor.
        /// </summary>
        private async Task<CreatePlaylistViewModel> GetCreatePlaylistViewModelAsync(Monitor monitor, PdfPlaylist pdfPlaylist, string customParameters)
        {
            CreatePlaylistViewModel createPlaylistViewModel = new CreatePlaylistViewModel
            {
                PlaylistTitle = monitor.MonitorTitle,
                IsRepeated = false,
                MachinePhysicalAddress = pdfPlaylist.MachinePhysicalAddress,
                PdfPlaylistId = pdfPlaylist.Id,
                PlaylistItems = new List<PlaylistItem>
                {
                    new PlaylistItem
                    {
                        PlaylistItemTitle = pdfPlaylist.Title,
                        Duration = new TimeSpan(0, 5, 0),
                        Position = 0,
                        LauncherId = await GetFoxitLauncherIdAsync(),
                        IsLocal = pdfPlaylist.Path != null
                    }
                }
            };

            PlaylistItem item = createPlaylistViewModel.PlaylistItems.First();
            // Cloud file branch: the file record must exist. The link carries only FileId, the
            // page parameters go into CustomParameters, and the display name comes from the file
            // title lookup, which repeats the feature check.
            if (pdfPlaylist.FileId != null)
            {
                ValidationHelper.ValidateDoesItemExist(await _unitOfWork.FilesRepository.GetOneAsync(pdfPlaylist.FileId),
                    ExceptionMessages.FileNotFound);

                item.PlaylistItemLinks = new List<PlaylistItemLink>();
                PlaylistItemLink playlistItemLink = new PlaylistItemLink
                {
                    
                    FileId = pdfPlaylist.FileId, // file id when cloud distribution require FileId on this view model
                };

                item.PlaylistItemLinks.Add(playlistItemLink);
                item.CustomParameters = customParameters;

                item.PlaylistItemType = (int)PlaylistItemType.File;
                item.PlaylistFileName = await GetFileTitleByFileIdAsync(pdfPlaylist.FileId);
            }
            else if (pdfPlaylist.Path != null)
            {
                // Local file branch: the link is the path in double quotes followed by the
                // parameters, so a path with spaces such as "C:\d\a b.pdf" stays one quoted unit
                // ahead of them. The display name is the path's file name.
                string filePathWithCustomParameters = $"\"{pdfPlaylist.Path}\" {customParameters}";
                item.PlaylistItemLinks = new List<PlaylistItemLink>();
                PlaylistItemLink playlistItemLink = new PlaylistItemLink
                {
                    Link = filePathWithCustomParameters
                };

                item.PlaylistItemLinks.Add(playlistItemLink);

                item.PlaylistItemType = (int)PlaylistItemType.LocalFile;
                item.PlaylistFileName = Path.GetFileName(pdfPlaylist.Path);
            }

            return createPlaylistViewModel;
        }

        /// <summary>
        /// Takes the current user's company launchers and returns the first one with any path that,
        /// lower-cased, contains FoxitLauncherName; it throws FoxitLauncherNotFound if there is
        /// none.
        /// </summary>
        private async Task<int> GetFoxitLauncherIdAsync()
        {
            int companyId = _currentUserDataService.CompanyId.Value;
            var launchers = await _unitOfWork.LaunchersRepository.GetGenericByCompanyAsync(companyId);

            Launcher foxitLauncher = launchers.FirstOrDefault(launcher =>
                launcher.Paths.Any(path => path.Path.ToLower().Contains(StringConstants.FoxitLauncherName)));

            ValidationHelper.ValidateDoesItemExist(foxitLauncher, ExceptionMessages.FoxitLauncherNotFound);

            return foxitLauncher.Id;
        }

        /// <summary>
        /// Returns null unless the title matches PdfPlaylistMonitorTitlePattern and the text after
        /// its last '-' parses as an int. For example, a matching title ending in "-12" gives
        /// CustomParameterPage formatted with "12". The original string is formatted, not the
        /// parsed number.
        /// </summary>
        private string GetCustomParametersFromMonitorTitle(string monitorTitle)
        {
            string customParametersPattern = StringConstants.PdfPlaylistMonitorTitlePattern;

            if (!Regex.IsMatch(monitorTitle, customParametersPattern))
            {
                return null;
            }

            string[] monitorTitleWords = monitorTitle.Split('-');

            string pageNumber = monitorTitleWords.LastOrDefault();
            if (pageNumber == null)
            {
                return null;
            }

            int intPageNumber;
            if (!int.TryParse(pageNumber, out intPageNumber))
            {
                return null;
            }
            
            return string.Format(StringConstants.CustomParameterPage, pageNumber);
        }

        /// <summary>
        /// A null tag list yields no tags and so no monitors. Because monitors are filtered rather
        /// than tags expanded, a monitor that sits in several selected tags is returned only once.
        /// </summary>
        private async Task<IEnumerable<Monitor>> GetMonitorsForRecreationAsync(IEnumerable<int> tagIds)
        {
            IEnumerable<MonitorTagViewModel> monitorTags = await _monitorTagService.GetAllMonitorTagsByUserAsync();

            IEnumerable<MonitorTagViewModel> monitorsTagsWithNecessaryMonitors =
                monitorTags.Where(tag => tagIds != null && tagIds.Any(tagId => tagId == tag.Id));

            List<Monitor> monitors = await _monitorService.GetActiveMonitorsByUserAsync();

            return monitors.Where(monitor => monitorsTagsWithNecessaryMonitors.Any(monitorTag =>
                monitorTag.AssignedMonitorKeys.Any(key =>
                    key.MonitorHandler == monitor.MonitorHandler &&
                    key.MachinePhysicalAddress == monitor.MachinePhysicalAddress))).ToList();
        }

        private async Task DeleteOldPlaylistsAsync(IEnumerable<Monitor> monitors)
        {
            // Only monitors that currently have a playlist contribute ids; all of them are deleted
            // in one repository call, which may receive an empty array.
            int[] playlistIds = monitors.Where(monitor => monitor.IdAssignedPlaylist.HasValue)
                .Select(monitor => monitor.IdAssignedPlaylist.Value).ToArray();

            await _unitOfWork.PlaylistsRepository.DeleteAsync(playlistIds);

            // Clears the in-memory links so these monitor objects no longer point at the deleted
            // playlists before new ones are assigned.
            foreach (Monitor monitor in monitors)
            {
                monitor.AssignedPlaylist = null;
                monitor.IdAssignedPlaylist = null;
            }
        }

        private void ValidateFilesCount()
        {
            if (HttpContext.Current.Request.Files.Count != ValueConstants.ExpectedFilesCount)
            {
                _logger.Error(ExceptionMessages.NotExpectedFilesCount);
                throw new ArgumentException(ExceptionMessages.NotExpectedFilesCount);
            }
        }

        /// <summary>
        /// A name without an extension yields an empty extension, which fails the comparison and
        /// produces the IncorrectFileExtension message.
        /// </summary>
        private void ValidateFileExtensionIsPdf(string fileName)
        {
            string fileExtension = Path.GetExtension(fileName);
            if (fileExtension.ToLower() != StringConstants.PdfFileExtension)
            {
                string errorMessage = string.Format(ExceptionMessages.IncorrectFileExtension, fileExtension,
                    StringConstants.PdfFileExtension);

                _logger.Error(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
        }

        /// <summary>
        /// IdPlaylist is optional: with no value, no playlist is loaded, and null is passed to the
        /// repository for each tag. Tags are processed in order, so a failure on one tag leaves the
        /// earlier tags already assigned.
        /// </summary>
        public async Task AssignPlaylistToMonitorTagAsync(MonitorTagPlaylistAssignmentViewModel assignments)
        {
            _logger.Info($"AssignPlaylistToMonitorTagAsync - Assigning playlist {assignments.IdPlaylist} to monitorTags " +
                $"by user {_currentUserDataService.UserName.Value}");

            _validationService.ValidateIsPDFAssignerFeatureAllowed();

            PdfPlaylist playlist = null;
            if (assignments.IdPlaylist.HasValue)
            {
                playlist = await _unitOfWork.PdfPlaylistRepository.GetPdfPlaylistsByIdAsync(assignments.IdPlaylist.Value);
                if (playlist == null)
                {
                    throw new RecordNotFoundException(ExceptionMessagesWebConstants.PlaylistNotFound);
                }
            }

            foreach (int monitorTagId in assignments.MonitorTagIds)
            {
                _logger.Info($"AssignPlaylistToMonitorTagAsync - Assigning playlist {assignments.IdPlaylist} to monitorTag " +
                    $"with Id: {monitorTagId} by user {_currentUserDataService.UserName.Value}");

                // Permission is checked per tag against the current user's id, right before that
                // tag's assignment.
                if (!await _unitOfWork.MonitorTagRepository.DoesUserHavePermissionToMonitorTagAsync(
                    monitorTagId,
                    _currentUserDataService.UserId.Value))
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToMonitorTag);
                }

                // A loaded playlist that has a MachinePhysicalAddress is refused at the first tag
                // that passes the permission check, so only playlists without an address get
                // through this method.
                if (playlist != null && playlist.MachinePhysicalAddress != null)
                {
                    throw new ArgumentException("Unable to assign a PDF playlist to a wrong location!");
                }

                await _unitOfWork.MonitorTagRepository.AssignPdfPlaylistToMonitorTagAsync(monitorTagId,
                    assignments.IdPlaylist);

                _logger.Info($"AssignPlaylistToMonitorTagAsync - Assigned playlist {assignments.IdPlaylist} to monitorTag " +
                $"with Id: {monitorTagId} by user {_currentUserDataService.UserName.Value}");
            }
        }
    }
}
