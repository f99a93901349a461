/*
 * Stores and fetches legal consent records through stored procedures via Dapper. AddAsync builds
 * its parameters by reflection from each public property of LegalConsent not marked
 * DatabaseIgnore. It then passes them to a private helper that runs the save procedure through
 * DbManager. GetOneAsync calls the select procedure with no arguments and returns a single record
 * from DbManager.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;

using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;

//Library
using System.Data;
using System.Linq;
using System.Data.SqlClient;


namespace Zenlelin.Web.Data.Repositories
{
    /// <summary>
    /// Legal Consent Repository - handles all transactions regarding legal consent.
    /// </summary>
    public class LegalConsentRepository : GenericRepository<LegalConsent>, ILegalConsentRepository
    {
        #region " Constructors / Destructor "

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="connectionString"></param>
        public LegalConsentRepository(string connectionString) : base(connectionString) { }

        #endregion

        #region " Public Methods "

        /// <summary>
        /// Method to add consent.
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <returns>Task</returns>
        public async Task AddAsync(LegalConsent entity)
        {
            DynamicParameters parameters = new DynamicParameters();

            // Every public property without DatabaseIgnore becomes a parameter. Adding such a
            // property to LegalConsent therefore requires usp_Set_LegalConsent to accept a
            // parameter of the same name.
            var properties = typeof(LegalConsent).GetProperties().Where(propertyInfo => !propertyInfo.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());
            foreach (var prop in properties)
            {

                // Each name is "@" plus the property name, so a property X gives @X, sent as an
                // input with the entity's current value. A null entity makes GetValue throw before
                // the procedure is ever called.
                parameters.Add(string.Format("@{0}", prop.Name), prop.GetValue(entity, null), null, ParameterDirection.Input, null, null, null);
            }

            // The rows returned by the helper are discarded, so this method only waits for the
            // procedure to finish.
            await ExecuteStoredProcedure("usp_Set_LegalConsent", parameters);

        }

        /// <summary>
        /// Method to select consent
        /// </summary>
        /// <returns>LegalConsent</returns>
        public async Task<LegalConsent> GetOneAsync()
        {
            var parameters = new DynamicParameters();

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // The procedure is called with an empty parameter set, so it receives no inputs.
                return await DbManager.DataSingleAsync<LegalConsent>("usp_Select_LegalConsent", parameters);
            }
        }

        #endregion

        #region " Private Methods "

        /// <summary>
        /// Inner method to share transactions.
        /// </summary>
        /// <param name="spName">store procedure name</param>
        /// <param name="paramss">DynamicParameters</param>
        /// <returns>LegalConsent collection</returns>
        private async Task<IEnumerable<LegalConsent>> ExecuteStoredProcedure(string spName, DynamicParameters paramss)
        {
            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                return await DbManager.DataQueryAsync<LegalConsent>(spName, paramss);
            }
        }

        #endregion
    }
}
