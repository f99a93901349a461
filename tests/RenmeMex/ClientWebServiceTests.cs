using Newtonsoft.Json;
using RenmeMex.Service.AutoShutdown;
using RenmeMex.Service.Http;
using Xunit;
using MachineSchedule = Zenlelin.Domain.Core.Entities.MachineSchedule;

namespace Backend.Tests.RenmeMex
{
    /// <summary>
    /// Shares the collection with the other schedules-file tests so none run in parallel on the one
    /// file.
    /// </summary>
    [Collection(ScheduleFileCollection.Name)]
    public class ClientWebServiceTests : ScheduleFileTest
    {
        private readonly ClientWebService _service = new ClientWebService();

        [Fact]
        public void SetScheduleIsGivenBackKeepingTheDisplaysState()
        {
            // The saved schedule already holds a displays state and address, which setting a
            // machine schedule must keep.
            SchedulesWorker.AddSchedule(new Schedule { PhysicalAddress = "001A2B3C4D5E", IsDisplaysStateOff = true });

            Assert.Equal("Ok", _service.SetMachineSchedule(new MachineSchedule { ShutdownTimeHour = 23, ShutdownTimeMinute = 45 }));

            var schedule = JsonConvert.DeserializeObject<Schedule>(_service.GetSchedule());
            Assert.Equal((23, 45), (schedule.ShutdownTimeHour, schedule.ShutdownTimeMinute));
            Assert.True(schedule.IsDisplaysStateOff);
            Assert.Equal("001A2B3C4D5E", schedule.PhysicalAddress);
        }

        [Fact]
        public void MissingScheduleIsABadRequest()
        {
            // A null model is answered with the "Bad Request" string rather than an exception.
            Assert.Equal("Bad Request", _service.SetMachineSchedule(null));
        }

        [Fact]
        public void ClientOffAndOnStopAndResumeTheWatchdog()
        {
            // RunClient is static, so its state is shared across tests.
            _service.OffClient();
            Assert.False(SchedulesWorker.RunClient);

            _service.OnClient();
            Assert.True(SchedulesWorker.RunClient);
        }
    }
}
