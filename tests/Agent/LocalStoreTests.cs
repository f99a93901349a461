using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AldeLix.DraroLio.Data_management.Repositories;
using AldeLix.DraroLio.Info_classes;
using Xunit;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;

namespace Backend.Tests.Agent
{
    /// <summary>
    /// The agent's local JSON store: screens, schedules and applications share one file, and what
    /// one repository writes the others keep.
    /// </summary>
    public class LocalStoreTests : IDisposable
    {
        /// <summary>
        /// Static because the nested store classes have no instance to read from. xUnit makes a new
        /// instance for each test and runs one class's tests in turn, so each test gets its own
        /// folder.
        /// </summary>
        private static string _folder;

        public LocalStoreTests()
        {
            // A fresh folder for each test means no stored file carries over from an earlier test
            // or run.
            _folder = Path.Combine(Path.GetTempPath(), "agent-store-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            // The constructor never creates the folder. It exists only if a repository wrote
            // there, and Directory.Delete throws on a missing path.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void ScreensComeBackAsStoredAndANewScreenGetsAnId()
        {
            var screens = new List<ScreenInfo1>
            {
                new ScreenInfo1
                {
                    Name = "Lobby",
                    ScreenUniqueID = "MONITOR\\UID4352",
                    WindowsName = "\\\\.\\DISPLAY2",
                    ScreenBounds = new Rectangle(1920, 0, 1920, 1080),
                    ContainerLocation = new Point(10, 20),
                    StartOptions = StartOptions.Playlist,
                    AutomaticMode = false,
                    AssignedPlaylist = new Playlist { Id = 7, PlaylistTitle = "Menu", PlaylistItems = { new PlaylistItem { Id = 70, PlaylistItemTitle = "Prices" } } }
                }
            };
            var repository = new ScreensStore();

            // The list goes by ref. Its screen comes back carrying the id the store assigned,
            // which is read just below.
            repository.InsertAllScreensAtOnce(ref screens);

            var id = screens[0].ScreenID;
            Assert.False(string.IsNullOrEmpty(id));
            // A second repository instance does the reading, so every value checked here had to
            // pass through the store.
            var stored = new ScreensStore().GetAllScreensFromDB().Single();
            Assert.Equal(id, stored.ScreenID);
            Assert.Equal(new Rectangle(1920, 0, 1920, 1080), stored.ScreenBounds);
            Assert.Equal(new Point(10, 20), stored.ContainerLocation);
            Assert.Equal(StartOptions.Playlist, stored.StartOptions);
            Assert.Equal("Prices", stored.AssignedPlaylist.PlaylistItems.Single().PlaylistItemTitle);
            // IsPlaylist is never set on the input, so the stored screen must report it from what
            // was saved.
            Assert.True(stored.IsPlaylist);
            // Lookups run both ways: from the monitor's unique ID to the assigned id, and from
            // that id back to the name and unique ID.
            Assert.Equal(id, repository.GetIDByScreenUniqueID("MONITOR\\UID4352"));
            Assert.Equal("Lobby", repository.GetScreenNamebyID(id));
            Assert.Equal("MONITOR\\UID4352", repository.GetScreenUniqueIDByID(id));
        }

        [Fact]
        public void ScreenSettingsAreUpdatedInPlaceAndClearedOnLogOut()
        {
            // The caller supplies the id here, and the updates below address the screen by it, so
            // a given id must be kept.
            var screens = new List<ScreenInfo1> { new ScreenInfo1 { ScreenID = "s1", AutomaticMode = false } };
            var repository = new ScreensStore();
            repository.InsertAllScreensAtOnce(ref screens);

            repository.UpdateAutomaticMode("s1", true);
            // The screen is matched by ScreenID. Only the background fields are filled in.
            repository.UpdateScreenBackgoundImagePath(new ScreenInfo1 { ScreenID = "s1", BackgroundImage = "bg.png", DisplayBackgroundImage = true });

            Assert.True(repository.IsAutomaticMode("s1"));
            // An id the store doesn't hold reads as false rather than throwing.
            Assert.False(repository.IsAutomaticMode("unknown"));
            Assert.Equal("bg.png", repository.GetAllScreensFromDB().Single().BackgroundImage);

            // This is the log-out step. It leaves an empty screen list, not a missing one.
            repository.ClearScreensData();

            Assert.Empty(repository.GetAllScreensFromDB());
        }

        [Fact]
        public void SchedulesAreKeptPerScreenBesideTheScreens()
        {
            var screens = new List<ScreenInfo1> { new ScreenInfo1 { ScreenID = "s1" } };
            // Screens are written first so the last assertion can show that schedule writes keep
            // them in the shared file.
            new ScreensStore().InsertAllScreensAtOnce(ref screens);
            var schedules = new SchedulesStore();

            schedules.ReWriteAll(new List<Schedule>
            {
                new Schedule { Id = 1, MonitorHandler = "s1", StartTime = new TimeSpan(8, 0, 0) },
                new Schedule { Id = 2, MonitorHandler = "s2" }
            });
            // An Id already present replaces that schedule, so 08:00 becomes 09:00.
            schedules.Update(new Schedule { Id = 1, MonitorHandler = "s1", StartTime = new TimeSpan(9, 0, 0) });
            // Id 3 is not present, so Update adds it.
            schedules.Update(new Schedule { Id = 3, MonitorHandler = "s1" });
            // Removal matches on Id alone. This schedule carries no screen.
            schedules.Remove(new Schedule { Id = 2 });

            // Schedules come back in the order they were written.
            Assert.Equal(new[] { 1, 3 }, schedules.GetByScreen("s1").Select(s => s.Id));
            Assert.Equal(new TimeSpan(9, 0, 0), schedules.GetOne(1).StartTime);
            Assert.Empty(schedules.GetByScreen("s2"));
            Assert.Equal("s1", new ScreensStore().GetAllScreensFromDB().Single().ScreenID);
        }

        [Fact]
        public void ApplicationsAreFoundByTheirScreen()
        {
            var applications = new ApplicationsStore();
            var app = new ApplicationInfo { ID = 5, ScreenID = "s1", FullPath = "C:\\Apps\\player.exe", Parameters = new List<string> { "clip.mp4" }, TimeDuration = TimeSpan.FromSeconds(30) };

            // The application goes by ref, as the screens do.
            applications.InsertApplicationToDb(ref app);
            var found = new List<ApplicationInfo>();
            applications.GetApplicationsByScreenID(ref found, "s1");

            Assert.Equal("C:\\Apps\\player.exe", found.Single().FullPath);
            Assert.Equal(new[] { "clip.mp4" }, found.Single().Parameters);
            Assert.Equal(TimeSpan.FromSeconds(30), found.Single().TimeDuration);
        }

        /// <summary>
        /// Each store points ConfigFolder at the test's temporary folder, so the tests never read
        /// or write the agent's own store.
        /// </summary>
        private class ScreensStore : ScreensRepository
        {
            protected override string ConfigFolder => _folder;
        }

        private class SchedulesStore : SchedulesRepository
        {
            protected override string ConfigFolder => _folder;
        }

        private class ApplicationsStore : ApplicationsRepository
        {
            protected override string ConfigFolder => _folder;
        }
    }
}
