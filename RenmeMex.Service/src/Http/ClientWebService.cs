using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenmeMex.Service.AutoShutdown;
using MachineSchedule = Zenlelin.Domain.Core.Entities.MachineSchedule;
using Zenlelin.Domain.Core.Helpers;

namespace RenmeMex.Service.Http
{
    /// <summary>
    /// The local web service that the agent calls.
    /// </summary>
    public class ClientWebService : IClientWebService
    {
        /// <summary>
        /// Shuts the machine down.
        /// </summary>
        public string ShutDown()
        {
            ComputerState.SetState(ComputerStateType.Shutdown);
            return StaticData.OkResponse;
        }

        /// <summary>
        /// Restarts the machine.
        /// </summary>
        public string Restart()
        {
            ComputerState.SetState(ComputerStateType.Reboot);
            return StaticData.OkResponse;
        }

        /// <summary>
        /// Replaces the machine's schedule; the state of the displays is kept.
        /// </summary>
        public string SetMachineSchedule(MachineSchedule machineSchedule)
        {
            if (machineSchedule == null)
            {
                return StaticData.BadRequestResponse;
            }

            var current = SchedulesWorker.GetSchedules();
            SchedulesWorker.AddSchedule(new Schedule
            {
                ScheduleType = machineSchedule.ScheduleType,
                RestartTimeHour = machineSchedule.RestartTimeHour,
                RestartTimeMinute = machineSchedule.RestartTimeMinute,
                ShutdownTimeHour = machineSchedule.ShutdownTimeHour,
                ShutdownTimeMinute = machineSchedule.ShutdownTimeMinute,
                RestartAppTimeHour = machineSchedule.RestartAppTimeHour,
                RestartAppTimeMinute = machineSchedule.RestartAppTimeMinute,
                DisplaysOffTimeHour = machineSchedule.DisplaysOffTimeHour,
                DisplaysOffTimeMinute = machineSchedule.DisplaysOffTimeMinute,
                DisplaysOnTimeHour = machineSchedule.DisplaysOnTimeHour,
                DisplaysOnTimeMinute = machineSchedule.DisplaysOnTimeMinute,
                MachineDailySchedules = machineSchedule.MachineDailySchedules,
                PhysicalAddress = current.PhysicalAddress,
                IsDisplaysStateOff = current.IsDisplaysStateOff
            });

            return StaticData.OkResponse;
        }

        /// <summary>
        /// Stops the agent and runs its installer quietly; the worker then starts the new agent
        /// if the agent is on. The installer runs after the answer is sent.
        /// </summary>
        public string UpdateClient(string clientInstallerPath, string serverDomain, int serverPortNumber)
        {
            if (string.IsNullOrEmpty(clientInstallerPath))
            {
                return StaticData.BadRequestResponse;
            }

            Task.Run(() =>
            {
                var runClient = SchedulesWorker.RunClient;
                SchedulesWorker.RunClient = false;
                try
                {
                    ClientControl.AldeLix.Stop();
                    var arguments = string.Format(StaticData.UpdateClientArguments, serverDomain, serverPortNumber);
                    using (var installer = Process.Start(new ProcessStartInfo(clientInstallerPath, arguments)))
                    {
                        installer?.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    AldeLix.Service.Service.EventLogger.WriteEntry($"{StaticData.ClientName} update from {clientInstallerPath} failed: {ex.Message}", EventLogEntryType.Error);
                }
                finally
                {
                    SchedulesWorker.RunClient = runClient;
                }
            });

            return StaticData.OkResponse;
        }

        /// <summary>
        /// Gets the setting data kept beside the service, or null when there is none.
        /// </summary>
        public string GetData()
        {
            return File.Exists(StaticData.FileName) ? File.ReadAllText(StaticData.FileName) : null;
        }

        /// <summary>
        /// Turns the client off: the worker no longer starts it.
        /// </summary>
        public string OffClient()
        {
            SchedulesWorker.RunClient = false;
            return StaticData.OkResponse;
        }

        /// <summary>
        /// Turns the client on: the worker starts it whenever it is not running.
        /// </summary>
        public string OnClient()
        {
            SchedulesWorker.RunClient = true;
            return StaticData.OkResponse;
        }

        /// <summary>
        /// Gets the machine's schedule as JSON.
        /// </summary>
        public string GetSchedule()
        {
            return JsonConvert.SerializeObject(SchedulesWorker.GetSchedules());
        }

        /// <summary>
        /// Gets the version of the client as the installer recorded it.
        /// </summary>
        public string GetClientVersion()
        {
            return RegistryHelper.GetClientVersion();
        }
    }
}
