using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Backup")]
    public class BackupController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// Both values come from the query string, and the service's result is returned as the
        /// body.
        /// </summary>
        [HttpPost]
        [Route("CreateDataArchive")]
        public async Task<IHttpActionResult> CreateDataArchive(bool isMediaIncluded, string password)
        {
            return Ok(await _services.BackupService.CreateDataArchiveAsync(isMediaIncluded, password));
        }

        [HttpGet]
        [Route("GetFullPathToBackupExportFile")]
        public async Task<IHttpActionResult> GetFullPathToBackupExportFile(string fileName)
        {
            return Ok(await _services.BackupService.GetFullPathToBackupExportFileAsync(fileName));
        }

        /// <summary>
        /// password comes from the query string. No body parameter is bound here.
        /// </summary>
        [HttpPost]
        [Route("ImportDataFromBackupFile")]
        public async Task<IHttpActionResult> ImportDataFromBackupFile(string password)
        {
            await _services.BackupService.ImportDataFromBackupFile(password);
            return Ok();
        }

        [HttpPost]
        [Route("ClearExportBackupFolder")]
        public async Task<IHttpActionResult> ClearExportBackupFolder()
        {
            await _services.BackupService.ClearExportBackupFolder();
            return Ok();
        }
    }
}
