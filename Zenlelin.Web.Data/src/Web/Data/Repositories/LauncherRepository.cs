 /*
  * Reads and writes launcher records through stored procedures using Dapper. Every read method
  * hands its parameters to selectLaunchers, which runs a multi-mapping query and folds the flat
  * launcher/path/machine rows into one Launcher per Id through _mapFunc and a per-call dictionary.
  * AddAsync and UpdateAsync send each Launcher property not marked DatabaseIgnore to
  * usp_Set_Launcher, write paths one at a time through usp_Set_LauncherPath, then reload the
  * launcher with GetOneAsync so the caller gets the stored state. Deletes go through a generic
  * procedure that is given a schema, a table name and the joined ids.
  */
 using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;
using Zenlelin.Web.Data.Helpers;
using Dapper;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Data;
using System;
using System.Reflection;
using System.Linq;

namespace Zenlelin.Web.Data.Repositories
{
    public class LauncherRepository : GenericRepository<Launcher>, ILauncherRepository
    {
        public LauncherRepository(string connectionString) : base(connectionString) {}


        #region Select

        /// <summary>
        /// Unlike the other list lookups, allowDisabled defaults to true here.
        /// </summary>
        public async Task<IEnumerable<Launcher>> GetAllAsync(int idcompany, bool allowDisabled = true)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@CompanyId", idcompany);
            paramss.Add("@AllowDisabled", allowDisabled);
            return await selectLaunchers("usp_Select_Launchers", paramss);
        }

        public async Task<IEnumerable<Launcher>> GetByMachineAsync(string physicalAddress, bool allowDisabled = false)
        {         
            var paramss = new DynamicParameters();
            // Parameters added with only a name go to the procedure with a null value, so only the
            // physical address and the disabled flag filter this lookup.
            paramss.Add("@Id");
            paramss.Add("@CompanyId");
            paramss.Add("@PhysicalAddress", physicalAddress);
            paramss.Add("@OnlyLocal");
            paramss.Add("@OnlyGeneric");
            paramss.Add("@AllowDisabled", allowDisabled);
            return await selectLaunchers("usp_Select_Launchers", paramss);

        }

        public async Task<IEnumerable<Launcher>> GetLocalByCompanyAsync(int idcompany, bool allowDisabled = false)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id");
            paramss.Add("@CompanyId", idcompany);
            paramss.Add("@PhysicalAddress");
            // Differs from GetGenericByCompanyAsync only in which of OnlyLocal and OnlyGeneric is
            // set to true.
            paramss.Add("@OnlyLocal", true);
            paramss.Add("@OnlyGeneric");
            paramss.Add("@AllowDisabled", allowDisabled);
            return await selectLaunchers("usp_Select_Launchers", paramss);
        }

        public async Task<IEnumerable<Launcher>> GetGenericByCompanyAsync(int idcompany, bool allowDisabled = false)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id");
            paramss.Add("@CompanyId", idcompany);
            paramss.Add("@PhysicalAddress");
            paramss.Add("@OnlyLocal");
            paramss.Add("@OnlyGeneric", true);
            paramss.Add("@AllowDisabled", allowDisabled);
            return await selectLaunchers("usp_Select_Launchers", paramss);
        }

        /// <summary>
        /// AllowDisabled is true so disabled launchers are still found; returns null when no row
        /// matches, and serves as the reload step after add and update.
        /// </summary>
        public async Task<Launcher> GetOneAsync(int id)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", id);
            paramss.Add("@AllowDisabled", true);

            var result = await selectLaunchers("usp_Select_Launchers", paramss);

            return result.FirstOrDefault();
        }
        #endregion

        #region Delete
        public async Task DeleteAsync(int[] ids)
        {
            DynamicParameters paramss = new DynamicParameters();
            // The ids are turned into a single string value by JoinIds and passed as @Ids.
            var jsonIds = ParametersPreprocess.JoinIds(ids);

            paramss.Add("@Ids", jsonIds);
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_Launchers");
            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }
        #endregion

        #region Add
        public async Task<Launcher> AddAsync(Launcher launcher)
        {
            var paramss = new DynamicParameters();
            // Each public Launcher property without DatabaseIgnore becomes a "@"+Name parameter,
            // so adding such a property also sends a new parameter to usp_Set_Launcher.
            var properties = typeof(Launcher).GetProperties()
                        .Where(pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (PropertyInfo item in properties)
            {
                paramss.Add("@" + item.Name, item.GetValue(launcher, null), direction: ParameterDirection.Input);

            }

            // The row returned by the procedure supplies the Id that links the new paths to this
            // launcher.
            var result = (await selectLaunchers("usp_Set_Launcher", paramss)).FirstOrDefault();

            foreach (var path in launcher.Paths)
            {
                paramss = new DynamicParameters();
                paramss.Add("@Id", path.Id);
                paramss.Add("@LauncherId", result.Id);
                paramss.Add("@Path", path.Path);
                await DbManager.DataUpdateAsync("usp_Set_LauncherPath", paramss);
            }

            // Reloading returns the launcher together with the paths just written.
            return await GetOneAsync(result.Id);
        }
        #endregion

        #region Update
        public async Task<Launcher> UpdateAsync(Launcher model)
        {
            var paramss = new DynamicParameters();
            var properties = typeof(Launcher).GetProperties()
                        .Where(pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (PropertyInfo item in properties)
            {
                paramss.Add("@" + item.Name, item.GetValue(model, null), direction: ParameterDirection.Input);

            }

            var launcher = (await selectLaunchers("usp_Set_Launcher", paramss)).FirstOrDefault();

            // No row back from usp_Set_Launcher means nothing was saved, and the paths are left
            // untouched.
            if (launcher == null)
            {
                return null;
            }
            #region Path Managment

            // Stored paths whose Id is not among the model's paths are removed; for example stored
            // ids 1, 2, 3 and model ids 2, 3 and 0 give a delete list holding only path 1.
            var pathsToDelete = launcher.Paths.Where(x => !model.Paths.Exists(y => y.Id == x.Id)).ToList();
            var pathsToUpdate = model.Paths.Except(pathsToDelete).ToList();

            paramss = new DynamicParameters();
            var jsonIds = ParametersPreprocess.JoinIds(pathsToDelete.Select(x => x.Id).ToArray());

            paramss.Add("@Ids", jsonIds);
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_LauncherPaths");
            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);

            // Each remaining model path is written with the model's Id as its LauncherId.
            foreach (var path in pathsToUpdate)
            {
                paramss = new DynamicParameters();
                paramss.Add("@Id", path.Id);
                paramss.Add("@LauncherId", model.Id);
                paramss.Add("@Path", path.Path);
                await DbManager.DataUpdateAsync("usp_Set_LauncherPath", paramss);
            }

            #endregion
           
            return await GetOneAsync(launcher.Id);
        }
        #endregion


        /// <summary>
        /// Each position is written by its own call in list order, with no transaction, so a
        /// failure partway leaves the earlier positions saved.
        /// </summary>
        public async Task UpdatePositionsAsync(List<LauncherPositionViewModel> launchersPositions)
        {

            foreach (var item in launchersPositions)
            {

                DynamicParameters paramss = new DynamicParameters();
                paramss.Add("@Id", item.Id);
                paramss.Add("@Position", item.Position);
                await DbManager.DataUpdateAsync("usp_Set_LauncherPosition", paramss);
            }
        }

        public async Task SetDefaultLauncherImageAsync(int launcherId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", launcherId);
            await DbManager.DataUpdateAsync("usp_Set_DefaultLauncherImage", paramss);
        }

        /// <summary>
        /// Called once per result row; the first row seen for an Id becomes the stored instance,
        /// and later rows for that Id only add their path and replace Machine when it is not null.
        /// Rows (5, P1, M) and (5, P2, M) give one launcher 5 with paths P1 and P2.
        /// </summary>
        private Launcher _mapFunc(Launcher la, LauncherPath pth, Machine ma, Dictionary<int, Launcher> lookup)
        {
            if (!lookup.TryGetValue(la.Id, out var launcher))
            {
                lookup.Add(la.Id, launcher = la);
            }

            // A launcher whose rows carry no path still ends up with an empty Paths list.
            if (launcher.Paths == null)
            {
                launcher.Paths = new List<LauncherPath>();
            }

            if (pth != null)
            {
                launcher.Paths.Add(pth);
            }

            if (ma != null)
            {
                launcher.Machine = ma;
            }

            return launcher;
        }

        private async Task<IEnumerable<Launcher>> selectLaunchers(string spName, DynamicParameters paramss)
        {
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                var lookup = new Dictionary<int, Launcher>();

                // The mapped sequence Dapper returns repeats the same launcher once per row, so it
                // is discarded and the dictionary is used instead; splitOn gives the columns at
                // which the path and machine objects begin, so the procedure's column order must
                // match.
                await Connection.QueryAsync<Launcher, LauncherPath, Machine, Launcher>(spName,
                    (la, pth, ma) => {
                        return _mapFunc(la, pth, ma, lookup);
                    },
                    paramss,
                    splitOn: "Id,Id,PhysicalAddress",
                    commandType: System.Data.CommandType.StoredProcedure
                    );

                // The dictionary is already filled in memory, so its values can still be
                // enumerated after the connection is disposed.
                return lookup.Values;
            }
        }
    }
}
