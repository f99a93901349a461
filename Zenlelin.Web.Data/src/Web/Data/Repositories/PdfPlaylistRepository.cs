/*
 * Maps PDF playlist operations onto stored procedures through one DapperWorker built from the
 * connection string given at construction. Each method packs its arguments into DynamicParameters,
 * whose names must match the procedure's parameter names. It then calls DataSingleAsync for one
 * row or value, DataQueryAsync for a list, or DataExecAsync when nothing is read back. Besides
 * playlists, it reads file titles, machine names and recent PDF files, and reads and writes the
 * PDF assigner settings.
 */
using Dapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.DapperCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Web.Data.Repositories
{
    public class PdfPlaylistRepository : IPdfPlaylistRepository
    {
        #region Property

        /// <summary>
        /// Created once per repository and shared by every method, so all database access from this
        /// class goes through it.
        /// </summary>
        private readonly DapperWorker _dapperWorker;

        #endregion

        #region Constructor

        /// <summary>
        /// The connection string is passed straight to the worker; the repository keeps no copy of
        /// it itself.
        /// </summary>
        public PdfPlaylistRepository(string connectionString)
        {
            _dapperWorker = new DapperWorker(connectionString);
        }

        #endregion

        #region Public Method

        /// <summary>
        ///  Add PDF Playlist
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<PdfPlaylist> AddPdfPlaylistAsync(PdfPlaylist entity)
        {
            // The playlist handed back is mapped from the row that usp_Create_PdfPlaylist returns,
            // not the entity passed in, so its values reflect what the procedure yields.
            var parameters = new DynamicParameters();
            parameters.Add("@Title", entity.Title);
            parameters.Add("@FileId", entity.FileId);
            parameters.Add("@Path", entity.Path);
            parameters.Add("@UserId", entity.UserId);
            parameters.Add("@MachinePhysicalAddress", entity.MachinePhysicalAddress);
            parameters.Add("@Material", entity.Material);
            parameters.Add("@Cell", entity.Cell);

            return await _dapperWorker.DataSingleAsync<PdfPlaylist>("usp_Create_PdfPlaylist", parameters);
        }

        /// <summary>
        ///  Delete PDF Playlist
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeletePdfPlaylistByIdAsync(int id)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id);

            // The method returns no result, so the caller is not told whether a playlist with this
            // id existed.
            await _dapperWorker.DataExecAsync("usp_Delete_PdfPlaylist", parameters);
        }

        /// <summary>
        ///  Gets the PDF playlists of a user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<PdfPlaylist>> GetPdfPlaylistsByUserIdAsync(string userId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@UserId", userId);

            // Every row the procedure returns for this user is mapped to a PdfPlaylist and
            // returned as a sequence.
            return await _dapperWorker.DataQueryAsync<PdfPlaylist>("usp_Select_PdfPlaylists_By_UserId", parameters);
        }

        /// <summary>
        /// Gets the PDF playlist by Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<PdfPlaylist> GetPdfPlaylistsByIdAsync(int id)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id);

            return await _dapperWorker.DataSingleAsync<PdfPlaylist>("usp_Select_PdfPlaylist", parameters);
        }

        /// <summary>
        /// Get File.Title
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<string> GetFileTitleByFileIdAsync(string id)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id);

            // The procedure's result is read as a single string; the file id travels as the @Id
            // parameter and stays a string, not an int.
            return await _dapperWorker.DataSingleAsync<string>("usp_Select_File_Title_By_Id", parameters);
        }

        /// <summary>
        /// Gets the machine name by physical address
        /// </summary>
        /// <param name="physicalAddress"></param>
        /// <returns></returns>
        public async Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@PhysicalAddress", physicalAddress);

            // The procedure's single result is returned as a plain string for the given physical
            // address.
            return await _dapperWorker.DataSingleAsync<string>("usp_Select_Machine_Name_By_Physical_Address", parameters);
        }

        /// <summary>
        /// Update PDF playlist
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pdfPlaylist"></param>
        /// <returns></returns>
        public async Task<PdfPlaylist> UpdatePdfPlaylistAsync(int id, PdfPlaylist pdfPlaylist)
        {
            // Only Id, Title and Path are sent, so FileId, UserId, MachinePhysicalAddress,
            // Material and Cell on pdfPlaylist cannot be changed through this method.
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id);
            parameters.Add("@Title", pdfPlaylist.Title);
            parameters.Add("@Path", pdfPlaylist.Path);

            return await _dapperWorker.DataSingleAsync<PdfPlaylist>("usp_Update_PdfPlaylist", parameters);
        }

        /// <summary>
        /// Gets recent pdf files from a user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<File>> GetRecentPdfFilesAsync(string userId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@UserId", userId);

            // File here resolves to the entity type from Zenlelin.Domain.Core.Entities, because
            // System.IO is not imported.
            return await _dapperWorker.DataQueryAsync<File>("usp_Select_Recent_Pdf_Files", parameters);
        }

        /// <summary>
        /// Update PDF Settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async Task UpdatePdfSettings(PdfAssignerSettings settings)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@ServerUrl", settings.ServerUrl);
            parameters.Add("@Username", settings.Username);
            parameters.Add("@Password", settings.Password);
            // The DownloadFilePath property is sent under the procedure parameter name
            // @DownloadPath.
            parameters.Add("@DownloadPath", settings.DownloadFilePath);

            await _dapperWorker.DataExecAsync("usp_Update_PdfAssigner_Settings", parameters);
        }

        /// <summary>
        /// Gets PDF Settings
        /// </summary>
        public async Task<PdfAssignerSettings> GetPdfSettings()
        {
            // The synchronous DataSingle is called with no parameters and there is no await, so
            // the query runs on the calling thread and the method hands back an already completed
            // task.
            return _dapperWorker.DataSingle<PdfAssignerSettings>("usp_Get_PdfAssigner_Settings", null);
        }
        #endregion
    } 
}
