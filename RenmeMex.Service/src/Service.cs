using System;
using System.Diagnostics;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Threading;
using RenmeMex.Service.AutoShutdown;
using RenmeMex.Service.Http;

namespace AldeLix.Service
{
    /// <summary>
    /// The RenmeMex service: runs the schedules worker and serves the local web service.
    /// </summary>
    public class Service : ServiceBase
    {
        /// <summary>
        /// The name of the service; the agent restarts the service by this name.
        /// </summary>
        public const string RenmeMexServiceName = "RenmeMex Service";

        /// <summary>
        /// The event log of the service.
        /// </summary>
        public static readonly EventLog EventLogger = new EventLog("Application") { Source = RenmeMexServiceName };

        private SchedulesWorker _schedulesWorker;

        private WebServiceHost _webServiceHost;

        public Service()
        {
            ServiceName = RenmeMexServiceName;
        }

        /// <summary>
        /// The entry point: hands the service to the service control manager.
        /// </summary>
        public static void Main()
        {
            Run(new Service());
        }

        /// <summary>
        /// Starts the schedules worker on its own thread and opens the web service.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _schedulesWorker = new SchedulesWorker();
            new Thread(_schedulesWorker.Start) { IsBackground = true }.Start();

            _webServiceHost = new WebServiceHost(typeof(ClientWebService), new Uri(StaticData.Uri));
            _webServiceHost.Open();

            EventLogger.WriteEntry($"{RenmeMexServiceName} started, listening on {StaticData.Uri}");
        }

        /// <summary>
        /// Closes the web service and stops the schedules worker.
        /// </summary>
        protected override void OnStop()
        {
            _webServiceHost?.Close();
            _schedulesWorker?.Stop();

            EventLogger.WriteEntry($"{RenmeMexServiceName} stopped");
        }
    }
}
