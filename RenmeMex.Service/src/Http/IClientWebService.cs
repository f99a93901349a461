namespace RenmeMex.Service.Http
{
    using Zenlelin.Domain.Core.Entities;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Web.Services;

    /// <summary>
    /// The i web service.
    /// </summary>
    [ServiceContract]
    [WebService(Namespace = "")]
    public interface IClientWebService
    {
        /// <summary>
        /// Shuts the machine down.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string ShutDown();

        /// <summary>
        /// Restart.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string Restart();

        /// <summary>
        /// Set schedules.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, UriTemplate = "SetMachineSchedule/JSON/")]
        string SetMachineSchedule(MachineSchedule machineSchedule);

        /// <summary>
        /// Updates the AldeLix
        /// </summary>
        /// <param name="clientInstallerPath"> The client path. </param>
        /// <param name="serverDomain"> The server Domain. </param>
        /// <param name="serverPortNumber"> The server Port. </param>
        /// <returns> The <see cref="string"/>. </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string UpdateClient(string clientInstallerPath, string serverDomain, int serverPortNumber);

        /// <summary>
        /// Gets setting data
        /// </summary>
        /// <returns> The <see cref="string"/>. </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetData();

        /// <summary>
        /// Turns the client off, preventing from turning on
        /// </summary>
        /// <returns> The <see cref="string"/>. </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string OffClient();

        /// <summary>
        /// Turns the client on, preventing from turning off
        /// </summary>
        /// <returns> The <see cref="string"/>. </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string OnClient();

        /// <summary>
        /// Gets the scheduleViewModel
        /// </summary>
        /// <returns> The <see cref="string"/>. </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetSchedule();

        /// <summary>
        /// Gets the version of the client
        /// </summary>
        /// <returns> The <see cref="string"/>. </returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetClientVersion();
    }
}
