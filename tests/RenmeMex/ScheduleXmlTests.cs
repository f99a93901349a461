using System;
using System.IO;
using Newtonsoft.Json;
using RenmeMex.Service.AutoShutdown;
using Xunit;
using Zenlelin.Domain.Core.Enumerations.ScheduleEnums;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;

namespace Backend.Tests.RenmeMex
{
    [Collection(ScheduleFileCollection.Name)]
    public class ScheduleXmlTests : ScheduleFileTest
    {
        [Fact]
        public void ScheduleSurvivesTheFile()
        {
            var day = new MachineDailyScheduleViewModel { DayOfWeek = DayOfWeek.Friday };
            day.ScheduleActions.Add(new MachineScheduleActionViewModel { ScheduleActionType = ScheduleActionType.Shutdown, ActionHour = 18, ActionMinute = 45 });
            var schedule = new Schedule
            {
                ScheduleType = MachineScheduleType.Daily,
                RestartTimeHour = 4,
                RestartTimeMinute = 0,
                PhysicalAddress = "001A2B3C4D5E",
                IsDisplaysStateOff = true
            };
            schedule.MachineDailySchedules.Add(day);

            SchedulesWorker.AddSchedule(schedule);

            // Comparing the JSON covers every serialized property, daily actions included, without
            // Schedule defining Equals.
            Assert.Equal(JsonConvert.SerializeObject(schedule), JsonConvert.SerializeObject(SchedulesWorker.GetSchedules()));
        }

        [Fact]
        public void OlderFormatIsReadAsSimpleSchedule()
        {
            // The older format holds full timestamps; only their time of day is kept.
            File.WriteAllText(StaticData.ScheduleFilePath,
                "<?xml version=\"1.0\"?>\n<Schedules>\n" +
                "  <Restart>2019-03-01T03:05:00</Restart>\n" +
                "  <Shutdown>0001-01-01T00:00:00</Shutdown>\n" +
                "  <DisplaysOff>2019-03-01T22:30:00</DisplaysOff>\n" +
                "  <DisplaysOn>2019-03-01T07:00:00</DisplaysOn>\n" +
                "  <PhysicalAddress>001A2B3C4D5E</PhysicalAddress>\n" +
                "</Schedules>\n");

            var schedule = SchedulesWorker.GetSchedules();

            // A file in the older format is always read as a Simple schedule.
            Assert.Equal(MachineScheduleType.Simple, schedule.ScheduleType);
            Assert.Equal((3, 5), (schedule.RestartTimeHour, schedule.RestartTimeMinute));
            // A DateTime.MinValue shutdown is read as no shutdown time, not as midnight.
            Assert.Null(schedule.ShutdownTimeHour);
            Assert.Equal((22, 30), (schedule.DisplaysOffTimeHour, schedule.DisplaysOffTimeMinute));
            Assert.Equal((7, 0), (schedule.DisplaysOnTimeHour, schedule.DisplaysOnTimeMinute));
            Assert.Equal("001A2B3C4D5E", schedule.PhysicalAddress);
        }

        [Fact]
        public void UnreadableFileGivesAnEmptySchedule()
        {
            // An unparseable file gives a default Schedule instead of throwing.
            File.WriteAllText(StaticData.ScheduleFilePath, "not xml");

            Assert.Equal(JsonConvert.SerializeObject(new Schedule()), JsonConvert.SerializeObject(SchedulesWorker.GetSchedules()));
        }
    }
}
