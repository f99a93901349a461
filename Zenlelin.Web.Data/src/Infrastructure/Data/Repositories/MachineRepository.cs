/*
 * Reads and changes machines, their monitors, user-to-machine relations and user locations, each
 * through a stored procedure, with a machine identified by its physical address. The full machine
 * reads build parameters and go through selectMachinesAsync, which merges joined
 * machine-and-monitor rows into one Machine per address with its Monitors filled. The other reads
 * map rows straight to a type with Dapper on a connection opened for that call. Writes go through
 * the base class's DbManager, and RefreshAsync builds its parameters from Machine's properties by
 * reflection.
 */
using Dapper;
using Zenlelin.Domain.Common;
using Zenlelin.Domain.Entities;
using Zenlelin.Domain.Infrastructure.Repositories;
using Zenlelin.Infrastructure.Data.Repositories.Base;
using Zenlelin.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Zenlelin.Infrastructure.Data.Repositories
{
	public class MachineRepository : GenericRepository<Machine>, IMachineRepository
	{
		public MachineRepository(string connectionString) : base(connectionString) { }

		/// <summary>
		/// A machine with three monitors arrives as three rows; the lookup keyed by PhysicalAddress
		/// keeps the first Machine object and appends each row's Monitor to it, giving one Machine
		/// with three Monitors.
		/// </summary>
		async Task<IEnumerable<Machine>> selectMachinesAsync(DynamicParameters paramss)
		{
			using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
			{
				Dictionary<string, Machine> lookup = new Dictionary<string, Machine>();
				var data = await Connection.QueryAsync<Machine, Monitor, Machine>
					("usp_Select_Machines",
					(ma, mo) =>
					{
						if (!lookup.TryGetValue(ma.PhysicalAddress, out Machine Exists))
							lookup.Add(ma.PhysicalAddress, Exists = ma);
						// The list is created before mo is checked, so a machine with no monitor
						// rows gets an empty list rather than null.
						if (Exists.Monitors == null) Exists.Monitors = new List<Monitor>();
						// Dapper gives a null Monitor when that part of the row has only null
						// columns, as for a machine with no monitors.
						if (mo != null) Exists.Monitors.Add(mo);
						return Exists;
					}, paramss, null, true, "PhysicalAddress,MonitorHandler", null, CommandType.StoredProcedure);
				// The query's own result repeats a Machine once per monitor row, so the
				// deduplicated lookup values are returned instead.
				return lookup.Values.ToList();
			}
		}

		/// <summary>
		/// selectOwned and selectShared are sent as the owned and shared enabled flags.
		/// </summary>
		public async Task<IEnumerable<Machine>> GetByUserAsync(string UserId, bool selectOwned = true, bool selectShared = true)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@UserId", UserId);
			paramss.Add("@UserSharedEnabled", selectShared);
			paramss.Add("@UserOwnedEnabled", selectOwned);
			return await selectMachinesAsync(paramss);
		}


		public async Task<IEnumerable<Machine>> GetMachinesByLastUserAsync(string UserId, int companyId, bool selectOwned = true, bool selectShared = true)
		{
			// Sends @CompanyId as well as the GetByUserAsync parameters, and calls a different
			// procedure.
			var paramss = new DynamicParameters();
			paramss.Add("@CompanyId", companyId);
			paramss.Add("@UserId", UserId);
			paramss.Add("@UserSharedEnabled", selectShared);
			paramss.Add("@UserOwnedEnabled", selectOwned);
			using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
			{
				// With buffered true, the rows are read into memory before the connection is
				// disposed; they map straight to Machine, with no monitors attached.
				return Connection.Query<Machine>
					("usp_Select_Machines_By_Login_User", paramss, null, true, null, CommandType.StoredProcedure);
			}

		}

		public async Task<IEnumerable<Machine>> GetByCompanyAsync(int id)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@CompanyId", id);
			return await selectMachinesAsync(paramss);
		}

		public async Task<Machine> GetOneAsync(string mac)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@MacAddress", mac);
			var data = await selectMachinesAsync(paramss);
			return data.FirstOrDefault();
		}

		public async Task<int> RefreshAsync(Machine entity)
		{
			DynamicParameters paramss = new DynamicParameters();
			// Each public property of Machine without a DatabaseIgnore attribute becomes an input
			// parameter named after it, so PhysicalAddress is sent as @PhysicalAddress. A new
			// property on Machine therefore becomes a parameter that the procedure must accept,
			// unless it is marked DatabaseIgnore.
			foreach (var prop in typeof(Machine).GetProperties().Where(pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any()))
			{
				paramss.Add("@" + prop.Name, prop.GetValue(entity), direction: ParameterDirection.Input);
			}
			return await DbManager.DataInsertAsync("refresh_Machine", paramss);
		}


		public async Task DeleteAsync(string mac)
		{
			DynamicParameters paramss = new DynamicParameters();
			paramss.Add("@PhysicalAddress", mac);
			await DbManager.DataExecAsync("delete_Machine", paramss);
		}

		public async Task UpdateUserAsync(string mac, string UserId)
		{
			DynamicParameters paramss = new DynamicParameters();
			paramss.Add("@PhysicalAddress", mac);
			paramss.Add("@UserId", UserId);
			await DbManager.DataExecAsync("update_Machine_user", paramss);
		}

		public async Task UpdateTitleAsync(string mac, string title)
		{
			DynamicParameters paramss = new DynamicParameters();
			paramss.Add("@PhysicalAddress", mac);
			paramss.Add("@Title", title);
			await DbManager.DataExecAsync("update_Machine_title", paramss);
		}

		public async Task UpdateShowPrimaryAsync(string mac,bool showPrimary)
		{
			DynamicParameters paramss = new DynamicParameters();
			paramss.Add("@PhysicalAddress", mac);
			paramss.Add("@ShowPrimaryScreen", showPrimary);
			await DbManager.DataExecAsync("update_Machine_showPrimary", paramss);
		}
		public async Task<bool> CheckUserMachineAccessAsync(string userId, string MacAddress)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@UserId", userId);
			paramss.Add("@MachinePhysicalAddress", MacAddress);
			using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
			{
				// QueryFirstAsync throws when the procedure returns no rows, so an empty result
				// raises an exception instead of returning false.
				return await Connection.QueryFirstAsync<bool>
					 ("usp_Check_User_for_Machine_Permission", paramss, null, null, CommandType.StoredProcedure);
			}
		}
		public async Task SetUserLocationAsync(string userId, string macAddress)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@UserId", userId);
			paramss.Add("@MachinePhysicalAddress", macAddress);
			await DbManager.DataExecAsync("usp_Set_User_Location", paramss);
		}

		public async Task DeleteUserLocationAsync(string userId)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@UserId", userId);
			await DbManager.DataExecAsync("delete_User_location", paramss);
		}

		public async Task<IEnumerable<Machine>> GetUserLocationsAsync(string UserId)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@UserId", UserId);
			using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
			{
				return Connection.Query<Machine>
					 ("usp_Select_User_Location", paramss, null, true, null, CommandType.StoredProcedure);
			}
		}

		public async Task<IEnumerable<string>> SelectLastMachineUser(string macaddress)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@MachineMacAddress", macaddress);
			using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
			{
				// The first column of each row is read as a string, and all rows are returned.
				return Connection.Query<string>
							("usp_Select_Last_Machine_User", paramss, null, true, null, CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Unlike the other readers this method is synchronous; its buffered query has loaded all
		/// rows before the connection is disposed.
		/// </summary>
		public IEnumerable<string> SelectUsersRelatedToMachine(string macaddress, bool includeOwner = true)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@MachineMacAddress", macaddress);
			paramss.Add("@IncludeOwner", includeOwner);
			using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
			{
				return Connection.Query<string>
							("usp_Select_Users_RelatedToMachine", paramss, null, true, null, CommandType.StoredProcedure);
			}
		}

		public async Task<IEnumerable<UserMachineRelation>> SelectUsersMachineAssignmentsByUserAsync(string uid)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@UserId", uid);
			// Calls the same procedure as SelectUsersMachineAssignmentsMonitorAsync, but only
			// @UserId is sent, in place of the machine address.
			return await DbManager.DataSetAsync<UserMachineRelation>("usp_Relation_Select_UserMachines", paramss);
		}
		public async Task<IEnumerable<UserMachineRelation>> SelectUsersMachineAssignmentsMonitorAsync(string mac)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@MachineMacAddress", mac);
			return await DbManager.DataSetAsync<UserMachineRelation>("usp_Relation_Select_UserMachines", paramss);
		}

		public async Task AddUserMachineRelationsAsync(List<UserMachineRelation> relationsToAdd)
		{
			// Makes one procedure call per relation, awaited in list order. An empty list makes no
			// calls, and an exception stops the loop with the earlier relations already sent.
			foreach (var relation in relationsToAdd)
			{
				var paramss = new DynamicParameters();
				paramss.Add("@UserId", relation.UserId);
				paramss.Add("@MachinePhysicalAddress", relation.MachinePhysicalAddress);
				await DbManager.DataExecAsync("usp_Relation_Set_UserMachine", paramss);
			}
		}

		public async Task RemoveUserMachineRelationsAsync(List<UserMachineRelation> relationsToRemove)
		{
			// Follows AddUserMachineRelationsAsync: one call per relation, with the same handling
			// of empty lists and failures.
			foreach (var relation in relationsToRemove)
			{
				var paramss = new DynamicParameters();
				paramss.Add("@UserId", relation.UserId);
				paramss.Add("@MachinePhysicalAddress", relation.MachinePhysicalAddress);
				await DbManager.DataExecAsync("usp_Relation_Remove_UserMachine", paramss);
			}
		}
	}
}
