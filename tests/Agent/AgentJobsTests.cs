using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldeLix.CommandPackageEntities;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Auth;
using AldeLix.Walls.Constants;
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Services.UsbWallServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;
using Zenlelin.Common.Domain.Enums.Walls;
using Zenlelin.Common.Domain.Models.WallsModels;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;

namespace Backend.Tests.Agent
{
    /// <summary>
    /// One check for each of the agent's jobs that needs neither a screen nor a server: keeping
    /// its sign-in, turning playlist items into programs to start, taking the server's commands.
    /// </summary>
    public class AgentJobsTests : IDisposable
    {
        private static string _folder;

        public AgentJobsTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "agent-auth-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void SignInKeepsAValidTokenAndDropsAnExpiredOneWithoutRefreshToken()
        {
            var tokens = new Tokens();

            tokens.RefreshToken(new TokenModel { AccessToken = "valid", ExpiresAt = DateTime.Now.AddHours(1) });
            Assert.Equal("valid", new Tokens().Token);

            tokens.RefreshToken(new TokenModel { AccessToken = "old", ExpiresAt = DateTime.Now.AddSeconds(-1) });
            Assert.Null(new Tokens().Token);
            Assert.False(System.IO.File.Exists(Path.Combine(_folder, "auth.json")));
        }

        [Fact]
        public void PlaylistItemBecomesTheProgramToStartWithOneParameterPerLink()
        {
            var item = new PlaylistItem
            {
                Id = 12,
                PlaylistItemTitle = "Menu",
                Position = 3,
                Launcher = new Launcher { Paths = new List<LauncherPath> { new LauncherPath { Path = "C:\\Apps\\player.exe" } }, EnableAppWatchdog = false },
                PlaylistItemLinks = new List<PlaylistItemLink>
                {
                    new PlaylistItemLink { IsFile = true, File = new Zenlelin.Domain.Core.Entities.File { FileName = "clip.mp4" } },
                    new PlaylistItemLink { Link = "https://example.org/menu" }
                }
            };

            var app = item.Nativize(new AldeLix.DraroLio.Info_classes.ScreenInfo1 { ScreenID = "s1" });

            Assert.Equal("C:\\Apps\\player.exe", app.FullPath);
            Assert.Equal(new[] { Path.Combine(DirectoryHelper.GetPlaylistDataFilesPath(), "clip.mp4"), "https://example.org/menu" }, app.Parameters);
            Assert.Equal(12, app.ID);
            Assert.Equal("s1", app.ScreenID);
            Assert.Equal(3, app.PositionInPlaylist);
            Assert.Equal(TimeSpan.FromSeconds(60), app.TimeDuration);
            Assert.False(app.IsAppWatchdogEnabled);
        }

        [Fact]
        public void ItemThatNamesNoProgramIsNotPlayed()
        {
            Assert.Null(new PlaylistItem { Id = 1 }.Nativize(new AldeLix.DraroLio.Info_classes.ScreenInfo1 { ScreenID = "s1" }));
        }

        [Fact]
        public void PlayerCommandAsTheServerSendsItIsReadAndRefusedForAnotherMachinesScreen()
        {
            var json = JsonConvert.SerializeObject(new
            {
                NotifyIconTitle = "'Menu' starts on screen #Lobby",
                NotifyIconText = "Menu",
                ScreenId = "not-on-this-machine",
                Playlist = new { Id = 7, PlaylistTitle = "Menu" },
                PlayerHandlingType = PlayerHandlingType.Start
            });

            var command = JsonConvert.DeserializeObject<PlayerActionsCommandPackage>(json);

            Assert.Equal("not-on-this-machine", command.ScreenId);
            Assert.Equal(7, command.Playlist.Id);
            Assert.Equal(PlayerHandlingType.Start, command.PlayerHandlingType);
            Assert.False(command.Action());
        }

        [Fact]
        public void ScheduleCommandForAnotherMachinesScreenLeavesTheAgentRunning()
        {
            var command = new ScheduleActionsCommandPackage { ScreenId = "not-on-this-machine", ScheduleActionType = ScheduleActionType.Created, Schedule = new Schedule() };
            object unhandled = null;
            UnhandledExceptionEventHandler watch = (s, e) => unhandled = e.ExceptionObject;

            // The handler fails on its own thread; unhandled there, it would end the agent.
            AppDomain.CurrentDomain.UnhandledException += watch;
            Assert.True(command.Action());
            System.Threading.Thread.Sleep(500);
            AppDomain.CurrentDomain.UnhandledException -= watch;

            Assert.Null(unhandled);
        }

        [Fact]
        public void ScreenChangeAsTheServerSendsItCarriesTheScreen()
        {
            var json = JsonConvert.SerializeObject(new { NotifyIconTitle = "Screen renamed", ScreenId = "s9", Screen = new { MonitorHandler = "s9", MonitorTitle = "Hall" } });

            var command = JsonConvert.DeserializeObject<ChangeScreenCommandPackage>(json);

            Assert.Equal("Hall", command.Screen.MonitorTitle);
            Assert.False(command.Action());
        }

        [Fact]
        public void UsbWallScreenSavedAsExtendedComesBackUnderItsOwnNumber()
        {
            var registry = new USBWallRegistryService();
            var screen = USBWallScreensHelper.ScreensList.First();
            var preset = new Preset();
            preset.ExtendedGroup.Monitors.Add(new WallMonitor { ScreenName = screen.Value, FunctionType = FunctionType.iDisplay });
            try
            {
                registry.SavePreset(preset);

                var extended = registry.GetPresetFromRegistry().ExtendedGroup.Monitors.Single(monitor => monitor.ScreenName == screen.Value);
                Assert.Equal(screen.Key.ToString(), extended.MonitorHandler);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(OsBaseConstants.BaseRegistryKey, false);
            }
        }

        [Fact]
        public void ChromeWhoseWindowNeverTurnsUpIsHandedOnAfterTheWait()
        {
            var chrome = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/windows/programs/chrome.exe"));
            var app = new ApplicationInfo { FullPath = chrome, Parameters = new List<string> { "https://example.org/menu" } };

            var start = System.Threading.Tasks.Task.Run(() => ScreenManager.StartProcess(app));

            Assert.True(start.Wait(TimeSpan.FromSeconds(60)));
            app.proc = start.Result.Process;
            var placing = System.Threading.Tasks.Task.Run(() => ScreenManager.FixBrowserProcess(ref app));
            Assert.True(placing.Wait(TimeSpan.FromSeconds(60)));
            app.proc.Kill();
        }

        [Theory]
        [InlineData("a,b", "\"a,b\"")]
        [InlineData("\"a,b\"", "\"a,b\"")]
        [InlineData("https://example.org/menu", "https://example.org/menu")]
        public void ParametersWithCommasAreQuotedOnce(string parameter, string expected)
        {
            Assert.Equal(expected, ScreenManager.ParameterValidate(parameter));
        }

        [Fact]
        public void PlayerParametersAreJoinedWithSpacesSkippingEmptyOnes()
        {
            Assert.Equal("clip.mp4 --a --b", "clip.mp4".ConcatWithSpace("--a", null, "", "--b"));
            Assert.Equal("--a", ((string)null).ConcatWithSpace("--a"));
        }

        private class Tokens : TokenManager
        {
            protected override string ConfigFolder => _folder;
        }
    }
}
