/*
 * Reads and writes Launcher records through stored procedures using Dapper, joining each launcher
 * with its paths and machine. Every read goes through selectLaunchers, which runs a multi-mapped
 * query and folds the flat rows into one Launcher per Id through _mapFunc and a shared lookup
 * dictionary. The Get methods differ only in the filter parameters they send to the same select
 * procedure. AddAsync and UpdateAsync save the launcher row, then save or delete its paths one by
 * one, and then read the launcher back with GetOneAsync so the result matches what the database
 * holds.
 */
using System;
using System.Threading.Tasks;
using Zenlelin.Domain.Common;
using Zenlelin.Domain.Entities;
using System.Collections.Generic;
using Zenlelin.Web.Data;
using Zenlelin.Web.Data.Helpers;
using System.Data.SqlClient;
using System.Data;
using Zenlelin.Infrastructure.Data.Repositories.Base;
using Zenlelin.Infrastructure.Repositories;
using System.Reflection;
using System.Linq;
using Dapper;

namespace Zenlelin.Infrastructure.Data.Repositories
{
    public class LauncherRepository : GenericRepository<Launcher>, ILauncherRepository
    {
        public LauncherRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Called once per result row. The first Launcher seen for an Id is kept and reused, so
        /// three rows for launcher 5 with paths A, B and C give one Launcher whose Paths is [A, B,
        /// C]. Null path or machine parts are skipped, and Paths is set to an empty list rather
        /// than left null.
        /// </summary>
        private Launcher _mapFunc(Launcher la, LauncherPath pth, Machine ma, Dictionary<int, Launcher> lookup)
        {
            Launcher launcher;
            if (!lookup.TryGetValue(la.Id, out launcher))
            {
                lookup.Add(la.Id, launcher = la);

            }

            if (launcher.Paths == null)
                launcher.Paths = new List<LauncherPath>();
            if (pth != null)
                launcher.Paths.Add(pth);
            if (ma != null)
                launcher.Machine = ma;

            return launcher;

        }

        /// <summary>
        /// The lookup is created for each call, so launchers are merged only within one query. It
        /// returns lookup.Values, so the order follows the dictionary rather than the row order.
        /// </summary>
        private async Task<IEnumerable<Launcher>> selectLaunchers(string spName, DynamicParameters paramss)
        {
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                var lookup = new Dictionary<int, Launcher>();
                // The split string gives Dapper the column names where each row is cut into
                // Launcher, LauncherPath and Machine. The outer result is discarded because the
                // lookup already holds the merged launchers.
                await Connection.QueryAsync<Launcher, LauncherPath, Machine, Launcher>(spName,
                (la, pth, ma) => _mapFunc(la, pth, ma, lookup), paramss, null,
                true, "Id,Id,PhysicalAddress", null, CommandType.StoredProcedure);
                return lookup.Values;
            }

        }

        /// <summary>
        /// Only the company and disabled filters are sent, so the other procedure parameters take
        /// their defaults.
        /// </summary>
        public async Task<IEnumerable<Launcher>> GetAllAsync(int idcompany, bool allowDisabled = true)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@CompanyId", idcompany);
            parameters.Add("@AllowDisabled", allowDisabled);

            return await selectLaunchers("usp_Select_Launchers", parameters);
        }

        public async Task<IEnumerable<Launcher>> GetByMachineAsync(string macAddress, bool allowDisabled = false)
        {
            DynamicParameters parameters = new DynamicParameters();
            // The unused filters are sent explicitly as null so that only the MAC address narrows
            // the result.
            parameters.Add("@Id", null);
            parameters.Add("@CompanyId", null);
            parameters.Add("@MacAddress", macAddress);
            parameters.Add("@OnlyLocal", null);
            parameters.Add("@OnlyGeneric", null);
            parameters.Add("@AllowDisabled", allowDisabled);

            return await selectLaunchers("usp_Select_Launchers", parameters);

        }

        public async Task<IEnumerable<Launcher>> GetLocalByCompanyAsync(int idcompany, bool allowDisabled = false)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@Id", null);
            parameters.Add("@CompanyId", idcompany);
            parameters.Add("@MacAddress", null);
            parameters.Add("@OnlyLocal", true);
            parameters.Add("@OnlyGeneric", null);
            parameters.Add("@AllowDisabled", allowDisabled);

            return await selectLaunchers("usp_Select_Launchers", parameters);
        }

        public async Task<IEnumerable<Launcher>> GetGenericByCompanyAsync(int idcompany, bool allowDisabled = false)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@Id", null);
            parameters.Add("@CompanyId", idcompany);
            parameters.Add("@MacAddress", null);
            parameters.Add("@OnlyLocal", null);
            parameters.Add("@OnlyGeneric", true);
            parameters.Add("@AllowDisabled", allowDisabled);

            return await selectLaunchers("usp_Select_Launchers", parameters);
        }

        /// <summary>
        /// Disabled launchers are included. The result is null when no launcher has this Id.
        /// </summary>
        public async Task<Launcher> GetOneAsync(int id)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@Id", id);
            parameters.Add("@AllowDisabled", true);

            return (await selectLaunchers("usp_Select_Launchers", parameters)).FirstOrDefault();
        }

        public async Task DeleteAsync(int[] ids)
        {
            DynamicParameters parameters = new DynamicParameters();
            // The ids are sent as one joined string. The generic delete procedure is told which
            // schema and table to remove them from.
            string val = ParametersPreprocess.JoinIds(ids);
            parameters.Add("@Ids", val);
            parameters.Add("@schema", DataConstants.DefaultSchema);
            parameters.Add("@table", "_Launchers");

            await DbManager.DataExecAsync("usp_Delete_Generic", parameters);
        }

        public async Task<Launcher> AddAsync(Launcher launcher)
        {
            DynamicParameters parameters = new DynamicParameters();
            // Every public Launcher property without DatabaseIgnore becomes an input parameter
            // named after the property. A new property therefore reaches usp_Set_Launcher unless
            // it is marked with that attribute.
            foreach (PropertyInfo pi in typeof(Launcher).GetProperties().Where(pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any()))
            {
                parameters.Add("@" + pi.Name, pi.GetValue(launcher, null), direction: ParameterDirection.Input);
            }

            // The set procedure returns the saved launcher through the same mapping, and its Id
            // links the paths written below.
            var created = (await selectLaunchers("usp_Set_Launcher", parameters)).FirstOrDefault();

            foreach (LauncherPath pth in launcher.Paths)
            {
                parameters = new DynamicParameters();
                parameters.Add("@Id", pth.Id);
                parameters.Add("@LauncherId", created.Id);
                parameters.Add("@Path", pth.Path);
                await DbManager.DataUpdateAsync("usp_Set_LauncherPath", parameters);

            }

            // The launcher is read back so the returned object includes the stored paths and
            // machine.
            return await GetOneAsync(created.Id);
        }

        public async Task<Launcher> UpdateAsync(Launcher model)
        {
            DynamicParameters parameters = new DynamicParameters();
            foreach (PropertyInfo pi in typeof(Launcher).GetProperties().Where(pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any()))
            {
                parameters.Add("@" + pi.Name, pi.GetValue(model, null), direction: ParameterDirection.Input);
            }

            var updated = (await selectLaunchers("usp_Set_Launcher", parameters)).FirstOrDefault();
            if (updated == null)
                return null;

            // These are paths returned from the database whose Id does not appear in the model.
            // For example, stored paths 1, 2 and 3 with model paths 2 and 3 give [1], which is
            // deleted below.
            var idsFromDb = updated.Paths.Where(x => !model.Paths.Exists(y => y.Id == x.Id)).ToList();
            var pathsToUpdate = model.Paths.Except(idsFromDb).ToList();

            parameters = new DynamicParameters();
            var val = ParametersPreprocess.JoinIds(idsFromDb.Select(x => x.Id));
            parameters.Add("@Ids", val);
            parameters.Add("@schema", DataConstants.DefaultSchema);
            parameters.Add("@table", "_LauncherPaths");

            await DbManager.DataExecAsync("usp_Delete_Generic", parameters);

            // Each remaining model path is written with its own Id and the model's launcher Id.
            foreach (LauncherPath pth in pathsToUpdate)
            {
                parameters = new DynamicParameters();
                parameters.Add("@Id", pth.Id);
                parameters.Add("@LauncherId", model.Id);
                parameters.Add("@Path", pth.Path);
                await DbManager.DataUpdateAsync("usp_Set_LauncherPath", parameters);

            }

            return await GetOneAsync(updated.Id);
        }

    }
}
