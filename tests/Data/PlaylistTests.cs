using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelin.Domain.Core.Entities;

namespace Backend.Tests.Data
{
    /// <summary>
    /// These tests check that a playlist reads back as one graph with its items, links, files,
    /// settings and launcher.
    /// </summary>
    public class PlaylistTests
    {
        [Fact]
        public async Task PlaylistIsReadBackWithItemsLinksFilesSettingsAndLauncher()
        {
            var unitOfWork = Db.NewUnitOfWork();
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            var (machine, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, owner, machine.PhysicalAddress);
            // File ids are GUID strings made by the caller, not generated by the store.
            var image = await unitOfWork.FilesRepository.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = "a.png", Title = "A", UserId = owner.Id, Size = 10 });
            var background = await unitOfWork.FilesRepository.AddAsync(new File { Id = Guid.NewGuid().ToString(), FileName = "b.png", Title = "B", UserId = owner.Id });
            var launcher = await unitOfWork.LaunchersRepository.AddAsync(new Launcher
            {
                CompanyId = companyId, LauncherTitle = "Browser", IsEnabled = true, Paths = new List<LauncherPath> { new LauncherPath { Path = @"C:\browser.exe" } }
            });

            // Position decides item order. The web item at 1 must come first for the index-based
            // reads below.
            int webItemId = await unitOfWork.PlaylistItemsRepository.AddAsync(new PlaylistItem
            {
                PlaylistId = playlistId, PlaylistItemType = 2, PlaylistItemTitle = "Web", Position = 1, LauncherId = launcher.Id, Duration = TimeSpan.FromSeconds(30)
            });
            int fileItemId = await unitOfWork.PlaylistItemsRepository.AddAsync(new PlaylistItem { PlaylistId = playlistId, PlaylistItemType = 1, PlaylistItemTitle = "Image", Position = 2 });
            var webLink = await unitOfWork.PlaylistItemLinksRepository.AddAsync(new PlaylistItemLink { PlaylistItemId = webItemId, Link = "https://example.org", ZoomLevel = 90 });
            await unitOfWork.InnerItemLinksRepository.AddAsync(new InnerItemLink { PlaylistItemLinkId = webLink.Id, Link = "https://example.org/inner", ZoomLevel = 80 });
            await unitOfWork.PlaylistItemLinksRepository.AddAsync(new PlaylistItemLink { PlaylistItemId = fileItemId, IsFile = true, FileId = image.Id, Link = image.FileName });
            await unitOfWork.BordersSettingsRepository.AddAsync(new BordersSettings { PlaylistItemId = webItemId, Color = "#ff0000", Size = 3 });
            await unitOfWork.TimerConfigRepository.AddAsync(new TimerConfig { PlaylistItemId = webItemId, TimerInterval = TimeSpan.FromMinutes(5) });
            await unitOfWork.RssTickerSettingsRepository.AddAsync(new RssTickerSettings { PlaylistItemId = fileItemId, Url = "https://example.org/rss", TextSize = 20, FileId = background.Id });
            // Setting the same key twice leaves one feature holding the last value. Both the
            // "false" read and the single row returned by GetAllByLauncherId depend on this.
            await unitOfWork.LauncherFeaturesRepository.SetLauncherFeature(launcher.Id, "kiosk", "true", webItemId);
            await unitOfWork.LauncherFeaturesRepository.SetLauncherFeature(launcher.Id, "kiosk", "false", webItemId);

            var playlist = await unitOfWork.PlaylistsRepository.GetOneAsync(playlistId);
            Assert.NotNull(playlist);
            Assert.Equal(machine.PhysicalAddress, playlist.Machine.PhysicalAddress);
            Assert.Equal(owner.UserName, playlist.User.UserName);
            // The items are compared in Position order without sorting.
            Assert.Equal(new[] { webItemId, fileItemId }, playlist.PlaylistItems.Select(i => i.Id));
            var web = playlist.PlaylistItems[0];
            Assert.Equal(TimeSpan.FromSeconds(30), web.Duration);
            Assert.Equal("https://example.org/inner", web.PlaylistItemLinks.Single().InnerItemLinks.Single().Link);
            Assert.Equal(3, web.BordersSettings.Size);
            Assert.Equal(TimeSpan.FromMinutes(5), web.TimerConfig.TimerInterval);
            Assert.Equal(@"C:\browser.exe", web.Launcher.Paths.Single().Path);
            Assert.Equal("false", web.Launcher.LauncherFeatures.Single(f => f.FeatureKey == "kiosk").FeatureValue);
            var fileItem = playlist.PlaylistItems[1];
            Assert.Equal("A", fileItem.PlaylistItemLinks.Single().File.Title);
            // The RSS settings reach their background file through FileId, separately from the
            // image on the item link.
            Assert.Equal("B", fileItem.RssConfigs.File.Title);
            Assert.Equal("kiosk", (await unitOfWork.LauncherFeaturesRepository.GetAllByLauncherId(launcher.Id, webItemId)).Single().FeatureKey);
            Assert.Equal(image.Id, (await unitOfWork.PlaylistItemsRepository.GetOneAsync(fileItemId)).PlaylistItemLinks.Single().File.Id);
            Assert.Equal(playlist.PlaylistTitle, (await unitOfWork.PlaylistsRepository.GetOneShortModelAsync(playlistId)).PlaylistTitle);

            // Deleting one item leaves the playlist and its other items in place.
            await unitOfWork.PlaylistItemsRepository.DeleteAsync(new[] { fileItemId });
            Assert.Equal(webItemId, (await unitOfWork.PlaylistsRepository.GetOneAsync(playlistId)).PlaylistItems.Single().Id);
        }

        [Fact]
        public async Task LauncherPathsAreReadOnceBesideSeveralFeatures()
        {
            var unitOfWork = Db.NewUnitOfWork();
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, owner);
            var launcher = await unitOfWork.LaunchersRepository.AddAsync(new Launcher
            {
                CompanyId = companyId, LauncherTitle = "Player", IsEnabled = true,
                Paths = new List<LauncherPath> { new LauncherPath { Path = @"C:\a.exe" }, new LauncherPath { Path = @"C:\b.exe" } }
            });
            int itemId = await unitOfWork.PlaylistItemsRepository.AddAsync(new PlaylistItem { PlaylistId = playlistId, PlaylistItemType = 2, PlaylistItemTitle = "Web", LauncherId = launcher.Id });
            await unitOfWork.LauncherFeaturesRepository.SetLauncherFeature(launcher.Id, "kiosk", "true", itemId);
            await unitOfWork.LauncherFeaturesRepository.SetLauncherFeature(launcher.Id, "muted", "true", itemId);

            var item = (await unitOfWork.PlaylistsRepository.GetOneAsync(playlistId)).PlaylistItems.Single();
            Assert.Equal(new[] { @"C:\a.exe", @"C:\b.exe" }, item.Launcher.Paths.Select(p => p.Path).OrderBy(p => p));
        }

        [Fact]
        public async Task PlaylistsAreFoundByOwnerCompanyMachineAndSharing()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var playlists = unitOfWork.PlaylistsRepository;
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            var reader = await Db.NewUserAsync(companyId);
            var (machine, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            int ownId = await Db.NewPlaylistAsync(unitOfWork, owner);
            int placedId = await Db.NewPlaylistAsync(unitOfWork, owner, machine.PhysicalAddress);

            // Both playlists belong to the owner, whether or not one was placed on a machine.
            Assert.Equal(new[] { ownId, placedId }, (await playlists.GetPlaylistsOwnedByUserAsync(owner.Id)).Select(p => p.Id).OrderBy(id => id));
            Assert.Equal(new[] { ownId, placedId }, (await playlists.GetByCompanyAsync(companyId)).Select(p => p.Id).OrderBy(id => id));
            // Being in the owner's company shares nothing with the reader.
            Assert.Empty(await playlists.GetPlaylistsByUserAsync(reader.Id));
            Assert.False(await playlists.CheckUserPlaylistAccessAsync(reader.Id, ownId));

            await playlists.AddUserPlaylistRelationsAsync(new UserPlaylistRelation { UserId = reader.Id, PlaylistId = ownId });
            Assert.True(await playlists.CheckUserPlaylistAccessAsync(reader.Id, ownId));
            Assert.Equal(ownId, (await playlists.GetPlaylistsSharedWithUserAsync(reader.Id)).Single().Id);
            // The short model returns the same playlist as the full one.
            Assert.Equal(ownId, (await playlists.GetPlaylistsSharedWithUserAsync(reader.Id, isShortModel: true)).Single().Id);
            Assert.Equal(ownId, (await playlists.SelectUserPlaylistsRelationsByPlaylistAsync(ownId)).Single().PlaylistId);
            Assert.Equal(new[] { ownId }, (await playlists.GetPlaylistsSharedWithUsersAsync(new List<string> { reader.Id })).Select(p => p.Id));
            // Only the owner owns playlists, so listing owners of both users gives the owner's
            // two.
            Assert.Equal(new[] { ownId, placedId }, (await playlists.GetPlaylistsOwnedByUsersAsync(new List<string> { owner.Id, reader.Id })).Select(p => p.Id).OrderBy(id => id));
            // Sharing considered means the owner plus every user the playlist is shared with.
            Assert.Equal(new[] { owner.Id, reader.Id }.OrderBy(id => id), playlists.SelectUsersRelatedToPlaylistSharingConsidered(ownId).OrderBy(id => id));

            // The update replaces the reader's relations. Afterwards only placedId remains, not
            // ownId as well.
            await playlists.UpdateUserPlaylistRelationsAsync(reader.Id, new List<int> { placedId });
            Assert.Equal(placedId, (await playlists.SelectUserPlaylistsRelationsByUserAsync(reader.Id)).Single().PlaylistId);

            await playlists.AddUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(owner.Id, reader.Id);
            Assert.Equal(new[] { reader.Id }, await playlists.GetUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(owner.Id));
            Assert.Equal(new[] { owner.Id }, await playlists.GetUserIdsWhoseAllPlaylistsAreSharedToUserAsync(reader.Id));
            // The count is 2, not 3. placedId is reached both by the direct relation and by the
            // share-all grant, and it is listed once.
            Assert.Equal(2, (await playlists.GetPlaylistsSharedWithUserAsync(reader.Id)).Count());
            // Only placedId was created with a machine address, so only it is found by location.
            Assert.Equal(placedId, (await playlists.GetPlaylistsByLocationAsync(machine.PhysicalAddress)).Single().Id);

            var placed = await playlists.GetOneAsync(placedId);
            placed.PlaylistTitle = "Renamed";
            placed.IsActive = false;
            await playlists.UpdateAsync(placed);
            // Disabled playlists are hidden from the owner's list unless allowDisabled is passed.
            Assert.DoesNotContain(await playlists.GetPlaylistsOwnedByUserAsync(owner.Id), p => p.Id == placedId);
            Assert.Equal("Renamed", (await playlists.GetPlaylistsOwnedByUserAsync(owner.Id, allowDisabled: true)).Single(p => p.Id == placedId).PlaylistTitle);

            await playlists.DeleteAsync(new[] { ownId, placedId });
            // allowDisabled is used so that the disabled playlist would still show if deletion had
            // not removed it.
            Assert.Empty(await playlists.GetPlaylistsOwnedByUserAsync(owner.Id, allowDisabled: true));
        }
    }
}
