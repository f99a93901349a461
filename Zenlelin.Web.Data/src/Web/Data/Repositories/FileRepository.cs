/*
 * Maps file-record operations onto stored procedures: each public method packs its arguments into
 * a Dapper DynamicParameters bag and hands it, with a procedure name, to DbManager for a query,
 * single-row read or execute call. Most reads and the insert go through SelectFilesAsync, and most
 * reads call "usp_Select_Files" with different subsets of Id, UserId, Count and
 * SharedDirectoryPath. Delete methods either return the titles of removed rows or run a generic
 * delete over a joined id list.
 */
using Dapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelin.Web.Data.Repositories.Base;
using Zenlelin.Web.Data.Helpers;

namespace Zenlelin.Web.Data.Repositories
{
	public class FileRepository : GenericRepository<File>, IFileRepository
	{
		public FileRepository(string connectionString)
            : base(connectionString)
        {
        }


		public async Task<File> GetOneAsync(string guid)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id", guid);
            // UserId and Count are sent as null so that only the Id is set for this call;
            // FirstOrDefault yields null when no row comes back.
            paramss.Add("@UserId", null);
            paramss.Add("@Count", null);

            return (await SelectFilesAsync("usp_Select_Files", paramss)).FirstOrDefault();
		}

        
		public async Task<File> GetFilePathAndNameByIdAsync(string guid)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id", guid);

            // A single-row read through DataSingleAsync, unlike the list-based FirstOrDefault
            // pattern used in GetOneAsync.
            var file = await DbManager.DataSingleAsync<File>
				("usp_Select_FileNameAndPath_By_FileId", paramss);

			return file;
		}

		/// <summary>
		/// Same procedure as GetOneAsync, but with Id null and both UserId and Count set, so the
		/// caller's count is passed along with the user.
		/// </summary>
		public async Task<IEnumerable<File>> GetRecentFilesByUserAsync(int count, string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", null);
            paramss.Add("@UserId", userId);
            paramss.Add("@Count", count);

            return await SelectFilesAsync("usp_Select_Files", paramss);
        }

		public async Task <IEnumerable<File>> GetFilesByUserAsync(string userId)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id", null);
			paramss.Add("@UserId", userId);
            paramss.Add("@Count", null);

            return await SelectFilesAsync("usp_Select_Files", paramss);
		}

		/// <summary>
		/// Only SharedDirectoryPath is added here; Id, UserId and Count are not sent at all, unlike
		/// the other usp_Select_Files callers.
		/// </summary>
		public async Task<IEnumerable<File>> GetFilesBySharedDirectoryAsync(string path)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@SharedDirectoryPath", path);

            return await SelectFilesAsync("usp_Select_Files", paramss);
		}


        /// <summary>
        /// Synchronous twin of GetFilesBySharedDirectoryAsync, calling DbManager.DataQuery directly
        /// instead of the async helper.
        /// </summary>
        public IEnumerable<File> GetFilesBySharedDirectory(string path)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@SharedDirectoryPath", path);

            return DbManager.DataQuery<File>("usp_Select_Files", paramss);
        }


        public async Task<File> AddAsync(File entity)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id", entity.Id);
			paramss.Add("@FileName", entity.FileName);
			paramss.Add("@IsActive", entity.IsActive);
			paramss.Add("@Title", entity.Title);
			paramss.Add("@Size", entity.Size);
			paramss.Add("@UserId", entity.UserId);
			paramss.Add("@Duration", entity.Duration);
			paramss.Add("@DateUpdated", entity.DateUpdated);
			paramss.Add("@SharedDirectoryPath", entity.SharedDirectoryPath);


            // The insert goes through the query helper, so any rows usp_Set_File returns are
            // mapped to File and the first one (or null) is handed back.
            var addedEntity = await SelectFilesAsync("usp_Set_File", paramss);

			return addedEntity.FirstOrDefault();
		}


		public async Task SetDateUpdatedAsync(string sharedFolderPath, string fileName, System.DateTime dateUpdated)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@SharedFolderPath", sharedFolderPath);
			paramss.Add("@FileName", fileName);
			paramss.Add("@DateUpdated", dateUpdated);

            await DbManager.DataExecAsync("usp_Update_File_DateUpdated", paramss);
		}

      
        public async Task<IEnumerable<string>> DeleteFilesAndSelectTitlesByUserAsync(string uid)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@UserId", uid);

			// One procedure call both removes the user's files and returns their titles as plain
			// strings.
			return await DbManager.DataQueryAsync<string>
                ("usp_Select_Title_And_Delete_Files_Related_To_User", paramss);
		}

		public async Task<IEnumerable<string>> DeleteFilesAndSelectTitlesByPlaylistAsync(int playlistId)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@PlaylistId", playlistId);

			return await DbManager.DataQueryAsync<string>
                ("usp_Select_Title_And_Delete_Files_Related_To_Playlist", paramss);
		}

		public async Task DeleteFilesBySharedFolderAsync(string path)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@SharedDirectoryPath", path);

            // Same procedure as DeleteFileByNameAsync; sending only the path targets the whole
            // folder, while adding FileName narrows it to one file.
            await DbManager.DataExecAsync("usp_Delete_FilesByParameter", paramss);
		}

		public async Task DeleteFileByNameAsync(string path, string fileName)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@SharedDirectoryPath", path);
			paramss.Add("@FileName", fileName);

            await DbManager.DataExecAsync("usp_Delete_FilesByParameter", paramss);
		}

        public async Task DeleteAsync(string[] guids)
        {
            var paramss = new DynamicParameters();
            // Schema and table name tell the generic delete procedure which table the ids belong
            // to.
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_Files");

            // JoinIds folds the guid array into one string so it fits the single @Ids parameter.
            var guidsStr = guids.JoinIds();
            paramss.Add("@Ids", guidsStr);

            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }


        /// <summary>
        /// Shared by the single-id, recent, per-user and shared-directory reads and by AddAsync,
        /// all of which expect File rows back.
        /// </summary>
        private async Task<IEnumerable<File>> SelectFilesAsync(string spName, DynamicParameters paramss)
		{
			return await DbManager.DataQueryAsync<File>
				(spName, paramss);
		}
	}
}
