using System;
using System.IO;
using RenmeMex.Service.AutoShutdown;
using Xunit;

namespace Backend.Tests.RenmeMex
{
    /// <summary>
    /// Tests that read or write the service's schedules file run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ScheduleFileCollection
    {
        public const string Name = "RenmeMex schedules file";
    }

    /// <summary>
    /// Starts and ends each test without a schedules file.
    /// </summary>
    public abstract class ScheduleFileTest : IDisposable
    {
        protected ScheduleFileTest()
        {
            File.Delete(StaticData.ScheduleFilePath);
        }

        public void Dispose()
        {
            File.Delete(StaticData.ScheduleFilePath);
        }
    }
}
