// Stand-in for ASP.NET Identity's EntityFramework UserStore<TUser> (not served). EF6 has no served MariaDB
// provider, so users, roles and user roles are kept in the schema's Identity tables `User`, `Role` and
// `UserRole` through MySqlConnector and Dapper. Columns are TUser's public settable plain properties
// (strings, numbers, dates, enums, ...), by name; collections, class-typed properties and those marked
// [DatabaseIgnore] are not stored.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class UserStore<TUser>
        where TUser : IdentityUser
    {
        private static readonly PropertyInfo[] Columns = typeof(TUser).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null)
            .Where(p => IsPlain(p.PropertyType))
            .Where(p => !p.GetCustomAttributes(true).Any(a => a.GetType().Name == "DatabaseIgnore" || a.GetType().Name == "DatabaseIgnoreAttribute"))
            .ToArray();

        private static readonly string ColumnList = string.Join(", ", Columns.Select(p => "`" + p.Name + "`"));

        private readonly StoreConnection _connection;

        /// <summary>
        /// The users this store has found, by id: a later find returns the same instance, as the
        /// context's tracked entity is, so a change made through one reference is not undone by
        /// saving another.
        /// </summary>
        private readonly Dictionary<string, TUser> _found = new Dictionary<string, TUser>();

        /// <summary>
        /// A null context reads DefaultConnection, and a null user is not checked. The real store
        /// throws ArgumentNullException for both.
        /// </summary>
        public UserStore(DbContext context)
        {
            _connection = new StoreConnection(context);
        }

        /// <summary>
        /// Users loaded here bypass _found, so they are separate instances from found ones. In EF6
        /// a query returns the context's tracked entity.
        /// </summary>
        public IQueryable<TUser> Users => new StoreQueryable<TUser>(LoadAll);

        public async Task CreateAsync(TUser user)
        {
            string sql = "INSERT INTO `User` (" + ColumnList + ") VALUES (" + string.Join(", ", Columns.Select(p => "@" + p.Name)) + ")";
            await ExecuteAsync(sql, Parameters(user)).ConfigureAwait(false);
        }

        public async Task UpdateAsync(TUser user)
        {
            string sql = "UPDATE `User` SET " + string.Join(", ", Columns.Where(p => p.Name != "Id").Select(p => "`" + p.Name + "` = @" + p.Name))
                + " WHERE `Id` = @Id";
            await ExecuteAsync(sql, Parameters(user)).ConfigureAwait(false);
        }

        public async Task DeleteAsync(TUser user)
        {
            await ExecuteAsync("DELETE FROM `UserRole` WHERE `UserId` = @Id; DELETE FROM `User` WHERE `Id` = @Id", new { user.Id }).ConfigureAwait(false);
        }

        public Task<TUser> FindByIdAsync(string userId)
        {
            return FindAsync("`Id` = @Value", userId);
        }

        public Task<TUser> FindByNameAsync(string userName)
        {
            return FindAsync("`UserName` = @Value", userName);
        }

        public Task<TUser> FindByEmailAsync(string email)
        {
            return FindAsync("`Email` = @Value", email);
        }

        public async Task<IList<string>> GetRolesAsync(TUser user)
        {
            using (var connection = _connection.Open())
            {
                var names = await connection.QueryAsync<string>(
                    "SELECT r.`Name` FROM `UserRole` ur JOIN `Role` r ON r.`Id` = ur.`RoleId` WHERE ur.`UserId` = @Id", new { user.Id }).ConfigureAwait(false);
                return names.ToList();
            }
        }

        public async Task AddToRoleAsync(TUser user, string roleName)
        {
            using (var connection = _connection.Open())
            {
                string roleId = await connection.QueryFirstOrDefaultAsync<string>(
                    "SELECT `Id` FROM `Role` WHERE `Name` = @roleName", new { roleName }).ConfigureAwait(false);
                if (roleId == null)
                {
                    throw new InvalidOperationException("Role " + roleName + " does not exist.");
                }
                await connection.ExecuteAsync("INSERT INTO `UserRole` (`UserId`, `RoleId`) VALUES (@UserId, @RoleId)",
                    new { UserId = user.Id, RoleId = roleId }).ConfigureAwait(false);
            }
        }

        public async Task RemoveFromRoleAsync(TUser user, string roleName)
        {
            await ExecuteAsync("DELETE ur FROM `UserRole` ur JOIN `Role` r ON r.`Id` = ur.`RoleId` WHERE ur.`UserId` = @UserId AND r.`Name` = @roleName",
                new { UserId = user.Id, roleName }).ConfigureAwait(false);
        }

        private async Task<TUser> FindAsync(string condition, string value)
        {
            if (value == null)
            {
                return null;
            }
            using (var connection = _connection.Open())
            {
                TUser user = await connection.QueryFirstOrDefaultAsync<TUser>(
                    "SELECT " + ColumnList + " FROM `User` WHERE " + condition + " LIMIT 1", new { Value = value }).ConfigureAwait(false);
                if (user == null)
                {
                    return null;
                }
                lock (_found)
                {
                    return _found.TryGetValue(user.Id, out TUser found) ? found : _found[user.Id] = user;
                }
            }
        }

        private List<TUser> LoadAll()
        {
            using (var connection = _connection.Open())
            {
                return connection.Query<TUser>("SELECT " + ColumnList + " FROM `User`").ToList();
            }
        }

        private async Task ExecuteAsync(string sql, object parameters)
        {
            using (var connection = _connection.Open())
            {
                await connection.ExecuteAsync(sql, parameters).ConfigureAwait(false);
            }
        }

        private static DynamicParameters Parameters(TUser user)
        {
            var parameters = new DynamicParameters();
            foreach (var property in Columns)
            {
                object value = property.GetValue(user);
                if (value is Enum)
                {
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                }
                parameters.Add(property.Name, value);
            }
            return parameters;
        }

        private static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }
    }
}
