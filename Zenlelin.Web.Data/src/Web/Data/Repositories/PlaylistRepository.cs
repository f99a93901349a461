/*
 * Reads and writes playlists, their sharing records and user-playlist relations by calling
 * database procedures through Dapper. Most calls first build a new ProcedureParameters set of
 * named values. Most full playlist reads go through SelectPlaylistsAsync, which splits each joined
 * row into several objects and folds rows with the same Ids into one Playlist graph of items,
 * links, files, settings and launchers. The query variants differ mainly in the filter key they
 * send and in the @UserSharedEnabled and @UserOwnedEnabled pair. Add and update build their
 * parameter list by reflection over the properties of Playlist. Each call gets its connection
 * either through DbManager helpers or from a SqlConnection created on DbManager.ConnectionString
 * and disposed when the call ends.
 */
namespace Zenlelin.Web.Data.Repositories
{
    using global::Zenlelin.Domain.Core.Common.Attributes;
    using global::Zenlelin.Domain.Core.Entities;
    using global::Zenlelin.Domain.Core.ShortModels;
    using global::Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
    using global::Zenlelin.Infrastructure.Interfaces.Repositories;
    using global::Zenlelin.Web.Data.Helpers;
    using global::Zenlelin.Web.Data.Repositories.Base;
    using Dapper;
    using DynamicParameters = global::Zenlelin.Web.Data.DapperCore.ProcedureParameters;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// All database access goes through DbManager, inherited from
    /// GenericRepository&lt;Playlist&gt;, or through its ConnectionString. The class declares no
    /// fields of its own, so its methods share no state here.
    /// </summary>
    public class PlaylistRepository : GenericRepository<Playlist>, IPlaylistRepository
    {
        public PlaylistRepository(string connectionString)
            : base(connectionString)
        {
        }

        public async Task<Playlist> GetOneAsync(int id)
        {
            try
            {
                var parms = new DynamicParameters();
                parms.Add("@Id", id);
                parms.Add("@AllowDisabled", true);
                var Result = await SelectPlaylistsAsync("usp_Select_Playlists", parms);
                return Result.FirstOrDefault();
            }
            catch (Exception)
            {
                // Any exception, from the database or from mapping, ends here, so a caller sees
                // null both for a failure and for no match.
                return null;
            }
        }

        public async Task<PlaylistShortModel> GetOneShortModelAsync(int id)
        {
            try
            {
                var parms = new DynamicParameters();
                parms.Add("@Id", id);
                parms.Add("@AllowDisabled", true);
                parms.Add("@IsShortModel", true);
                // Uses the same procedure and filters as GetOneAsync but adds @IsShortModel true.
                // The row maps straight onto PlaylistShortModel through DataSingleAsync instead of
                // going through the multi-mapper.
                return await DbManager.DataSingleAsync<PlaylistShortModel>("usp_Select_Playlists", parms);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The Ids go in one string joined with DataConstants.DatabaseDelimiter, so any number of
        /// users takes one call. An empty list sends an empty string.
        /// </summary>
        public async Task<IEnumerable<EditUserPlaylistViewModel>> GetPlaylistsOwnedByUsersAsync(List<string> userIds)
        {
            var table = new DataTable();
            table.Columns.Add("UserId", typeof(string));

            foreach (var k in userIds)
            {
                table.Rows.Add(k);
            }

            var parms = new DynamicParameters();
            // MySqlConnector cannot send a table-valued parameter, so the ids go joined with
            // DataConstants.DatabaseDelimiter.
            parms.Add("@UserIds", ParametersPreprocess.JoinIds(userIds));
            // The flag pair asks for owned playlists only. It is the reverse of
            // GetPlaylistsSharedWithUsersAsync, which calls the same bulk procedure.
            parms.Add("@UserSharedEnabled", false);
            parms.Add("@UserOwnedEnabled", true);

            // Each returned row becomes one view model. No folding by Id happens here, unlike
            // SelectPlaylistsAsync.
            return await DbManager.DataQueryAsync<EditUserPlaylistViewModel>("usp_BulkSelect_Playlists", parms);
        }

        public async Task<IEnumerable<Playlist>> GetPlaylistsOwnedByUserAsync(string IdUser, bool allowDisabled = false)
        {
            var parms = new DynamicParameters();
            parms.Add("@UserId", IdUser);
            // allowDisabled defaults to false, so @AllowDisabled is false unless the caller passes
            // true.
            parms.Add("@AllowDisabled", allowDisabled);
            parms.Add("@UserSharedEnabled", false);
            parms.Add("@UserOwnedEnabled", true);

            return await SelectPlaylistsAsync("usp_Select_Playlists", parms);
        }

        public async Task<IEnumerable<Playlist>> GetByCompanyAsync(int CompanyId, bool allowDisabled = false)
        {
            var parms = new DynamicParameters();
            // Only the company filter and @AllowDisabled are sent; no ownership flags are set for
            // this query.
            parms.Add("@CompanyId", CompanyId);
            parms.Add("@AllowDisabled", allowDisabled);
            return await SelectPlaylistsAsync("usp_Select_Playlists", parms);
        }

        public async Task<IEnumerable<EditUserPlaylistViewModel>> GetPlaylistsSharedWithUsersAsync(List<string> userIds)
        {
            var table = new DataTable();
            table.Columns.Add("UserId", typeof(string));

            foreach (var k in userIds)
            {
                table.Rows.Add(k);
            }

            var parms = new DynamicParameters();
            // Sends the same joined-id form as GetPlaylistsOwnedByUsersAsync, with the flags
            // reversed to ask for shared playlists only.
            parms.Add("@UserIds", ParametersPreprocess.JoinIds(userIds));
            parms.Add("@UserSharedEnabled", true);
            parms.Add("@UserOwnedEnabled", false);

            return await DbManager.DataQueryAsync<EditUserPlaylistViewModel>("usp_BulkSelect_Playlists", parms);
        }

        public async Task<IEnumerable<Playlist>> GetPlaylistsSharedWithUserAsync(string IdUser, bool allowDisabled = false, bool isShortModel = false)
        {
            var parms = new DynamicParameters();
            parms.Add("@UserId", IdUser);
            parms.Add("@AllowDisabled", allowDisabled);
            parms.Add("@UserSharedEnabled", true);
            parms.Add("@UserOwnedEnabled", false);
            parms.Add("@IsShortModel", isShortModel);

            // One isShortModel value drives both the procedure's @IsShortModel and the choice of
            // reader. When it is true, only the Playlist columns are mapped and child collections
            // are not filled. When it is false, the full graph mapper runs.
            if (isShortModel)
            {
                return await SelectPlaylistsShortModelAsync("usp_Select_Playlists", parms);
            }
            else
            {
                return await SelectPlaylistsAsync("usp_Select_Playlists", parms);
            }
        }

        public async Task<IEnumerable<string>> GetUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(string creatorId)
        {
            var parms = new DynamicParameters();
            // Sends only @CreatorId. GetUserIdsWhoseAllPlaylistsAreSharedToUserAsync calls the
            // same procedure with @ConsumerId instead, so which parameter is present sets the
            // direction of the lookup.
            parms.Add("@CreatorId", creatorId);
            return await DbManager.DataQueryAsync<string>("usp_Select_UserIdsAllPlaylistsShared", parms);
        }

        public async Task<IEnumerable<string>> GetUserIdsWhoseAllPlaylistsAreSharedToUserAsync(string consumerId)
        {
            var parms = new DynamicParameters();
            parms.Add("@ConsumerId", consumerId);
            return await DbManager.DataQueryAsync<string>("usp_Select_UserIdsAllPlaylistsShared", parms);
        }

        public async Task AddUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(string creatorId, string consumerId)
        {
            var parms = new DynamicParameters();
            parms.Add("@CreatorId", creatorId);
            parms.Add("@ConsumerId", consumerId);
            // The creator and consumer pair goes to the procedure in a single call.
            await DbManager.DataExecAsync("usp_Set_UserIdsAllPlaylistsShared", parms);
        }

        public async Task RemoveUserAllPlaylistsSharingsAsync(string consumerId, IEnumerable<string> creatorsIds)
        {
            // A null or empty creator list makes no database call. Otherwise each creator costs
            // one delete call, and each call is awaited before the next starts.
            if (creatorsIds is not null && creatorsIds.Any())
            {
                foreach (var k in creatorsIds)
                {
                    var parms = new DynamicParameters();
                    parms.Add("@CreatorId", k);
                    parms.Add("@ConsumerId", consumerId);
                    await DbManager.DataExecAsync("usp_Delete_UserIdsAllPlaylistsShared", parms);
                }
            }
        }

        public async Task RemoveUserAllPlaylistsSharingsAsync(string creatorId)
        {
            var parms = new DynamicParameters();
            parms.Add("@CreatorId", creatorId);
            // This overload takes only the creator and makes one procedure call, rather than one
            // call per creator and consumer pair as the overload above does.
            await DbManager.DataExecAsync("usp_Delete_AllPlaylistsSharingsCreator", parms);
        }

        public async Task<IEnumerable<Playlist>> GetPlaylistsByUserAsync(string IdUser, bool allowDisabled = false)
        {
            DynamicParameters parms = new DynamicParameters();
            parms.Add("@UserId", IdUser);
            parms.Add("@AllowDisabled", allowDisabled);
            parms.Add("@UserSharedEnabled", true);
            // With both flags on, owned and shared playlists are requested together in one call.
            parms.Add("@UserOwnedEnabled", true);

            return await SelectPlaylistsAsync("usp_Select_Playlists", parms);
        }

        public async Task<IEnumerable<Playlist>> GetPlaylistsByLocationAsync(string physicalAddress, bool allowDisabled = false)
        {
            var parms = new DynamicParameters();
            parms.Add("@PhysicalAddress", physicalAddress);
            parms.Add("@AllowDisabled", allowDisabled);
            // The location filter is combined with the shared flag only, not the owned flag.
            parms.Add("@UserSharedEnabled", true);
            parms.Add("@UserOwnedEnabled", false);

            return await SelectPlaylistsAsync("usp_Select_Playlists", parms);
        }

        #region Genegic CRUD operations
        public async Task DeleteAsync(int[] ids)
        {
            var parms = new DynamicParameters();
            // The ids become one delimited string, in the same form used for @UserIds. The generic
            // delete procedure is then told the schema and table name. An empty array still makes
            // the call.
            var joinIds = ParametersPreprocess.JoinIds(ids);
            parms.Add("@Ids", joinIds);
            parms.Add("@schema", DataConstants.DefaultSchema);
            parms.Add("@table", "_Playlists");
            await DbManager.DataExecAsync("usp_Delete_Generic", parms);
        }

        public virtual async Task UpdateAsync(Playlist entity)
        {
            var parms = new DynamicParameters();
            var prop = typeof(Playlist).GetProperties();
            // Each public property of Playlist without DatabaseIgnore becomes an input parameter
            // named "@" plus the property name; for example, a property Name is sent as @Name.
            // Adding a property to Playlist therefore adds a parameter to usp_Set_Playlist unless
            // the property carries DatabaseIgnore.
            var propDatabaseValues = prop.Where(
                pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (var item in propDatabaseValues)
            {
                // GetValue reads the value from the given entity, so a null entity makes this line
                // throw before any database call.
                parms.Add("@" + item.Name, item.GetValue(entity, null), direction: ParameterDirection.Input);
            }
            await DbManager.DataExecAsync("usp_Set_Playlist", parms);
        }

        public async Task<int> AddAsync(Playlist entity)
        {
            var parms = new DynamicParameters();
            var prop = typeof(Playlist).GetProperties();
            var propDatabaseValues = prop.Where(
                pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (var item in propDatabaseValues)
            {
                parms.Add("@" + item.Name, item.GetValue(entity, null), direction: ParameterDirection.Input);
            }

            // Uses the same procedure and the same reflected parameters as UpdateAsync, but reads
            // the result as ints. The first value is returned, or 0 when no row comes back.
            var result = await DbManager.DataQueryAsync<int>("usp_Set_Playlist", parms);
            return result.FirstOrDefault();
        }

        #endregion

        public async Task<bool> CheckUserPlaylistAccessAsync(string userId, int playlistId)
        {
            var parms = new DynamicParameters();
            parms.Add("@UserId", userId);
            parms.Add("@PlaylistId", playlistId);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // QueryFirstAsync throws when the procedure returns no rows, so a missing row
                // shows up as an exception, not as false. When there is a row, the first column of
                // that row becomes the bool.
                return await Connection.QueryFirstAsync<bool>(
                    "usp_Check_User_for_Playlist_Permission",
                    parms,
                    commandType: CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<UserPlaylistRelation>> SelectUserPlaylistsRelationsByUserAsync(string uid)
        {
            var parms = new DynamicParameters();
            parms.Add("@UserId", uid);
            // Calls the same procedure as SelectUserPlaylistsRelationsByPlaylistAsync but filters
            // by @UserId instead of @PlaylistId.
            return await DbManager.DataQueryAsync<UserPlaylistRelation>("usp_Relation_Select_UserPlaylists", parms);
        }

        public async Task RemoveUserPlaylistsRelationsByUserAsync(string uid)
        {
            var parms = new DynamicParameters();
            parms.Add("@UserId", uid);
            // The user's relations are read first and then each pair is removed with its own call.
            // A user with three relations costs one select and three removes; with none, only the
            // select runs.
            var userPlaylists = await DbManager.DataQueryAsync<UserPlaylistRelation>("usp_Relation_Select_UserPlaylists", parms);
            foreach (UserPlaylistRelation userPlaylistRelation in userPlaylists)
            {
                var ps = new DynamicParameters();
                ps.Add("@UserId", userPlaylistRelation.UserId);
                ps.Add("@PlaylistId", userPlaylistRelation.PlaylistId);
                await DbManager.DataExecAsync("usp_Relation_Remove_UserPlaylist", ps);
            }
        }

        public async Task<IEnumerable<string>> DeletePlaylistsByUser(string uid)
        {
            var parms = new DynamicParameters();
            parms.Add("@UserId", uid);
            // The procedure is run as a query, not just executed, and any strings it returns are
            // handed back to the caller.
            return await DbManager.DataQueryAsync<string>("delete_Playlist_by_user", parms);
        }

        public async Task<IEnumerable<UserPlaylistRelation>> SelectUserPlaylistsRelationsByPlaylistAsync(int pid)
        {
            var parms = new DynamicParameters();
            parms.Add("@PlaylistId", pid);
            return await DbManager.DataQueryAsync<UserPlaylistRelation>("usp_Relation_Select_UserPlaylists", parms);
        }

        public async Task UpdateUserPlaylistRelationsAsync(string uid, List<int> actualPlaylistKeys)
        {
            // Retrieve user playlist relations from db
            var oldRelationsAsync = await this.SelectUserPlaylistsRelationsByUserAsync(uid);
            // Exists is a List method, and the two lazy queries below test against this one
            // snapshot of the stored relations.
            var oldRelations = oldRelationsAsync.ToList();

            // Pick playlist to be added
            var relationsToAdd = actualPlaylistKeys.Where(k => !oldRelations.Exists(r => r.PlaylistId == k));

            // For example, stored playlists {1, 2, 3} with actualPlaylistKeys {2, 3, 4} give 4 to
            // add and 1 to remove, while 2 and 3 stay. Both queries run only when the loops below
            // enumerate them, still against the snapshot taken before any insert.
            var relationsToRemove = oldRelations.Where(k => !actualPlaylistKeys.Exists(r => r == k.PlaylistId));

            // Insert new ones
            foreach (var k in relationsToAdd)
            {
                // The snapshot does not change as inserts run, so a key listed twice in
                // actualPlaylistKeys and missing from the snapshot is sent twice.
                var parms = new DynamicParameters();
                parms.Add("@UserId", uid);
                parms.Add("@PlaylistId", k);
                await DbManager.DataExecAsync("usp_Relation_Set_UserPlaylists", parms);
            }

            // Removals start only after all inserts have finished, with one call per stale
            // relation. Each call uses the UserId stored on that relation.
            foreach (var k in relationsToRemove)
            {
                var parms = new DynamicParameters();
                parms.Add("@UserId", k.UserId);
                parms.Add("@PlaylistId", k.PlaylistId);
                await DbManager.DataExecAsync("usp_Relation_Remove_UserPlaylist", parms);
            }
        }

        public async Task AddUserPlaylistRelationsAsync(params UserPlaylistRelation[] relationsToAdd)
        {
            // Each relation costs one insert call, and an empty params array makes no call at all.
            foreach (var relation in relationsToAdd)
            {
                var parms = new DynamicParameters();
                parms.Add("@UserId", relation.UserId);
                parms.Add("@PlaylistId", relation.PlaylistId);
                await DbManager.DataExecAsync("usp_Relation_Set_UserPlaylists", parms);
            }
        }

        public async Task RemoveUserPlaylistRelationsAsync(params UserPlaylistRelation[] relationsToRemove)
        {
            // Each relation costs one remove call, awaited in order, and an empty params array
            // makes no call at all.
            foreach (var relation in relationsToRemove)
            {
                var parms = new DynamicParameters();
                parms.Add("@UserId", relation.UserId);
                parms.Add("@PlaylistId", relation.PlaylistId);
                await DbManager.DataExecAsync("usp_Relation_Remove_UserPlaylist", parms);
            }
        }

        public IEnumerable<string> SelectUsersRelatedToPlaylistSharingConsidered(int playlistId, bool includeOwner = true)
        {
            var parms = new DynamicParameters();
            parms.Add("@PlaylistId", playlistId);
            parms.Add("@IncludeOwner", includeOwner);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // buffered: true makes Dapper read all rows into a list before returning. This
                // matters because the connection is disposed when the using block ends.
                return Connection.Query<string>(
                    "usp_Select_UsersIds_RelatedToPlaylist_SharingConsidered",
                    parms,
                    buffered: true,
                    commandType: CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<string>> SelectUsersRelatedToPlaylistSharingConsideredAsync(int playlistId, bool includeOwner = true)
        {
            var parms = new DynamicParameters();
            parms.Add("@PlaylistId", playlistId);
            parms.Add("@IncludeOwner", includeOwner);
            using (SqlConnection connection = new SqlConnection(DbManager.ConnectionString))
            {
                // QueryAsync buffers by default, so all rows are already read when the using block
                // disposes the connection.
                return await connection.QueryAsync<string>(
                    "usp_Select_UsersIds_RelatedToPlaylist_SharingConsidered",
                    parms,
                    commandType: CommandType.StoredProcedure);
            }
        }

        public IEnumerable<ApplicationUser> SelectUsersRelatedToPlaylistSharingNotConsidered(int playlistId)
        {
            var parms = new DynamicParameters();
            parms.Add("@PlaylistId", playlistId);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Uses the same buffered read as the sync method above, mapping each row onto
                // ApplicationUser by column name.
                return Connection.Query<ApplicationUser>(
                    "usp_Select_Users_RelatedToPlaylist_Sharing_Not_Considered",
                    parms,
                    buffered: true,
                    commandType: CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<ApplicationUser>> SelectUsersRelatedToPlaylistSharingNotConsideredAsync(int playlistId)
        {
            var parms = new DynamicParameters();
            parms.Add("@PlaylistId", playlistId);

            using (SqlConnection connection = new SqlConnection(DbManager.ConnectionString))
            {
                return await connection.QueryAsync<ApplicationUser>(
                    "usp_Select_Users_RelatedToPlaylist_Sharing_Not_Considered",
                    parms,
                    commandType: CommandType.StoredProcedure);
            }
        }

        public IEnumerable<string> GetSharedPlaylistDirectories()
        {
            // Passing null sends the procedure no parameters.
            return DbManager.DataQuery<string>("usp_Select_Playlists_Shared_Directories", null);
        }

        public async Task<IEnumerable<string>> GetSharedPlaylistDirectoriesAsync()
        {
            return await DbManager.DataQueryAsync<string>("usp_Select_Playlists_Shared_Directories", null);
        }

        /// <summary>
        /// Dapper splits each row into one object per entry of the types array, in that order, and
        /// the callback folds those objects into the playlist with the same Id. The list that
        /// QueryAsync returns is discarded; the lookup is the result, so each playlist appears once
        /// however many rows it spans.
        /// </summary>
        private async Task<IEnumerable<Playlist>> SelectPlaylistsAsync(string spName, DynamicParameters paramss)
        {
            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Maps each playlist Id to the first Playlist instance seen with that Id. Later
                // rows attach their children to that instance, so the combined graph lives only
                // here.
                var lookup = new Dictionary<int, Playlist>();
                // This order fixes the positions the callback reads from objects. File appears
                // more than once, so the index, not the type, tells its roles apart.
                var types = new[]
                {
                    typeof(Playlist),
                    typeof(PlaylistItem),
                    typeof(PlaylistItemLink),
                    typeof(File),
                    typeof(InnerItemLink),
                    typeof(File),
                    typeof(RssTickerSettings),
                    typeof(File),
                    typeof(BordersSettings),
                    typeof(TimerConfig),
                    typeof(File),
                    typeof(Launcher),
                    typeof(LauncherPath),
                    typeof(Machine),
                    typeof(ApplicationUser),
                    typeof(LauncherFeature)
                };

                await connection.QueryAsync<Playlist>(
                    spName,
                    types,
                    objects =>
                    {
                        // Only the playlist is used without a null check; every other object from
                        // the row is checked before use.
                        var playlist = (Playlist)objects[0];
                        var playlistItem = (PlaylistItem)objects[1];
                        var playlistItemLink = (PlaylistItemLink)objects[2];
                        var file = (File)objects[3];
                        var innerItemLink = (InnerItemLink)objects[4];
                        var playlistFolderFile = (File)objects[5];
                        var rssConfigs = (RssTickerSettings)objects[6];
                        var rssBackgroundFile = (File)objects[7];
                        var borders = (BordersSettings)objects[8];
                        var timerConfig = (TimerConfig)objects[9];
                        var launcher = (Launcher)objects[11];
                        var launcherPath = (LauncherPath)objects[12];
                        var machine = (Machine)objects[13];
                        var user = (ApplicationUser)objects[14];
                        var launcherFeatures = (LauncherFeature)objects[15];

                        // Verify if playlistDictionary already contains a Playlist with Id of currentPlaylist
                        if (!lookup.TryGetValue(playlist.Id, out Playlist currentPlaylist))
                        {
                            // It does not contain a playlist with Id of playlist
                            lookup.Add(playlist.Id, currentPlaylist = playlist);
                        }

                        // Machine comes from the first row that carries one, and later rows do not
                        // replace it.
                        if (currentPlaylist.Machine == null && machine is not null)
                        {
                            currentPlaylist.Machine = machine;
                        }

                        // Associate user with playlist
                        if (user != null)
                        {
                            playlist.User = user;
                        }

                        // Verify if currentPlaylist contains PlaylistItems, otherwise instantiate
                        if (currentPlaylist.PlaylistItems == null)
                        {
                            // Ensures the tracked playlist has a non-null items list before the
                            // item checks below, even when the row has no item.
                            currentPlaylist.PlaylistItems = new List<PlaylistItem>();
                        }

                        // Playlist might not contain PlaylistItems
                        if (playlistItem != null)
                        {
                            // Verify if currentPlaylist already contains playlistItem
                            if (currentPlaylist.PlaylistItems.Any(x => x.Id == playlistItem.Id))
                            {
                                // Current Playlist already contains playlistItem
                                playlistItem = currentPlaylist.PlaylistItems.First(x => x.Id == playlistItem.Id);
                            }
                            else
                            {
                                // Current Playlist does not contain playlistItem
                                currentPlaylist.PlaylistItems.Add(playlistItem);
                            }

                            // Add border and timer settings
                            playlistItem.BordersSettings = borders;
                            // Borders and timer are assigned on each row for the item, so the
                            // value kept is the one from the last row read for that item, null
                            // included.
                            playlistItem.TimerConfig = timerConfig;

                            // Playlist Items might not contain PlaylistItemLinks
                            if (playlistItemLink != null)
                            {
                                // Associate file with playlistItemLink
                                if (file != null)
                                {
                                    // A link's file comes from the same row as the link.
                                    playlistItemLink.File = file;
                                }

                                // Verify if playlistItem contains PlaylistItemLinks, otherwise instantiate
                                if (playlistItem.PlaylistItemLinks is null)
                                {
                                    // Above, playlistItem was pointed at the tracked instance, and
                                    // below playlistItemLink is too. Because of this, links, inner
                                    // links and folder files from later rows land on objects
                                    // already in the graph. For example, rows (item 5, link 9,
                                    // inner 1) and (item 5, link 9, inner 2) give one item 5 with
                                    // one link 9 holding inner links 1 and 2.
                                    playlistItem.PlaylistItemLinks = new List<PlaylistItemLink>();
                                }

                                // Verify if playlistItem already contains playlistItemLink
                                if (playlistItem.PlaylistItemLinks.Any(x => x.Id == playlistItemLink.Id))
                                {
                                    // Plylist Item links already contains playlistItemLink
                                    playlistItemLink = playlistItem.PlaylistItemLinks.First(x => x.Id == playlistItemLink.Id);
                                }
                                else
                                {
                                    // Plylist Item does not contain playlistItemLink
                                    playlistItem.PlaylistItemLinks.Add(playlistItemLink);
                                }

                                // PlaylistItenLink might not contain InnerItemLink
                                if (innerItemLink != null)
                                {
                                    // Verify if PlaylistItemLink contains InnerItemLinks, otherwise instantiate
                                    if (playlistItemLink.InnerItemLinks == null)
                                    {
                                        // Inner links are read only when the row also has a link,
                                        // since they hang off that link.
                                        playlistItemLink.InnerItemLinks = new List<InnerItemLink>();
                                    }

                                    // Verify if playlistItemLink already contains innerItemLink
                                    if (playlistItemLink.InnerItemLinks.Any(x => x.Id == innerItemLink.Id))
                                    {
                                        // playlistItemLink already contains innerItemLink
                                        innerItemLink = playlistItemLink.InnerItemLinks.First(x => x.Id == innerItemLink.Id);
                                    }
                                    else
                                    {
                                        // playlistItemLink does not contain innerItemLink
                                        playlistItemLink.InnerItemLinks.Add(innerItemLink);
                                    }
                                }
                            }

                            // Playlist Item might not contain PlaylistFolderFiles
                            if (playlistFolderFile is not null)
                            {
                                // Verify if playlistItem contains PlaylistFolderFiles, otherwise instantiate
                                if (playlistItem.PlaylistFolderFiles == null)
                                {
                                    // Folder files are deduplicated by Id for each item, so a file
                                    // repeated over several rows is stored once.
                                    playlistItem.PlaylistFolderFiles = new List<File>();
                                }

                                // Verify if playlistItem already contains playlistFolderFile
                                if (playlistItem.PlaylistFolderFiles.Any(x => x.Id == playlistFolderFile.Id))
                                {
                                    // playlistItem already contains playlistFolderFile
                                    playlistFolderFile = playlistItem.PlaylistFolderFiles.First(x => x.Id == playlistFolderFile.Id);
                                }
                                else
                                {
                                    // playlistItem does not contain playlistFolderFile
                                    playlistItem.PlaylistFolderFiles.Add(playlistFolderFile);
                                }
                            }

                            // Playlist Item might not contain RssConfigs
                            if (rssConfigs is not null && playlistItem.RssConfigs == null)
                            {
                                // Verify if rssConfigs contains RssBackgroundImage
                                if (rssBackgroundFile is not null)
                                {
                                    // rssConfigs contains RssBackgroundImage
                                    rssConfigs.File = rssBackgroundFile;
                                }

                                // Only the first non-null RSS settings for each item are kept,
                                // with the background file from that same row. Once RssConfigs is
                                // set, later rows skip this block.
                                playlistItem.RssConfigs = rssConfigs;
                            }
                        }

                        // Playlists might not contain Playlist launcher
                        if (launcher is not null && playlistItem.Launcher is null)
                        {
                            playlistItem.Launcher = launcher;
                            playlistItem.Launcher.Paths = new List<LauncherPath>();
                            // The launcher is attached once per item. It gets new empty Paths and
                            // LauncherFeatures lists, replacing any lists the mapped launcher had,
                            // so the following rows can fill them by Id.
                            playlistItem.Launcher.LauncherFeatures = new List<LauncherFeature>();
                        }

                        // For example, three rows for one launcher carrying paths 1, 2 and 1 leave
                        // Paths holding 1 and 2.
                        if (launcherPath is not null && !playlistItem.Launcher.Paths.Any(x => x.Id == launcherPath.Id))
                        {
                            // Each path is added once, checked by its Id.
                            playlistItem.Launcher.Paths.Add(launcherPath);
                        }

                        // Playlists might not contain Launcher Features
                        if (launcherFeatures is not null)
                        {
                            // Verify if launcher already contains launcherFeatures
                            if (playlistItem.Launcher.LauncherFeatures.Any(x => x.Id == launcherFeatures.Id))
                            {
                                // launcher already contains launcherFeatures
                                launcherFeatures = playlistItem.Launcher.LauncherFeatures.First(x => x.Id == launcherFeatures.Id);
                            }
                            else
                            {
                                // launcher does not contain launcherFeatures
                                playlistItem.Launcher.LauncherFeatures.Add(launcherFeatures);
                            }
                        }

                        // Returning the tracked instance means repeated rows yield the same object
                        // in Dapper's discarded result list.
                        return currentPlaylist;
                    },
                    param: paramss,
                    splitOn: "Id,Id,Id,Id,Id,Id,Id,Id,Id,Id,Id,Id,Id,Id,PhysicalAddress,Id,Id",
                    commandType: CommandType.StoredProcedure);

                // Holds one entry per distinct playlist Id; a result with no rows gives an empty
                // collection, not null.
                return lookup.Values;
            }
        }

        /// <summary>
        /// Folds rows by Id in the same way as SelectPlaylistsAsync, but Playlist is the only type
        /// mapped. Child collections are left as mapping leaves them.
        /// </summary>
        private async Task<IEnumerable<Playlist>> SelectPlaylistsShortModelAsync(string spName, DynamicParameters paramss)
        {
            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                var lookup = new Dictionary<int, Playlist>();
                await connection.QueryAsync<Playlist>(
                    spName,
                    new[] { typeof(Playlist) },
                    objects =>
                    {
                        var playlist = (Playlist)objects[0];
                        // A row that repeats an Id collapses into the first instance with that Id,
                        // and nothing from the later row is merged.
                        if (!lookup.TryGetValue(playlist.Id, out Playlist currentPlaylist))
                        {
                            lookup.Add(playlist.Id, currentPlaylist = playlist);
                        }

                        return currentPlaylist;
                    },
                    param: paramss,
                    splitOn: "Id,Id",
                    commandType: CommandType.StoredProcedure);

                return lookup.Values;
            }
        }

        public async Task SharePlaylistWithAllUsersAsync(int playlistId)
        {
            var parms = new DynamicParameters();
            parms.Add("@PlaylistId", playlistId);
            using (SqlConnection connection = new SqlConnection(DbManager.ConnectionString))
            {
                // ExecuteAsync runs the procedure without reading any rows back.
                await connection.ExecuteAsync(
                    "usp_Share_PlaylistWithAllUsers",
                    parms,
                    commandType: CommandType.StoredProcedure);
            }
        }

        private IEnumerable<File> GetFilesById(string filesId)
        {
            try
            {
                using (var Connection = new SqlConnection(DbManager.ConnectionString))
                {
                    // Runs as text containing EXEC, not as a stored procedure command type, and
                    // Dapper binds @FilesId from the anonymous object. A null filesId is sent as
                    // an empty string.
                    return Connection.Query<File>("EXEC usp_GetFilesById @FilesId", new { FilesId = filesId ?? string.Empty }, buffered: true);
                }
            }
            catch (Exception)
            {
                // Any failure returns null instead of an empty sequence, so a caller must check
                // for null.
                return null;
            }
        }
    }
}
