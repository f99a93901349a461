-- Zenlelin stored procedures for MariaDB (load after Schema.sql); parameters are named as the C# callers name them.
DELIMITER $$

CREATE OR REPLACE FUNCTION fn_IdList(s LONGTEXT) RETURNS LONGTEXT DETERMINISTIC
RETURN REPLACE(REGEXP_REPLACE(IFNULL(s, ''), '[][" ]', ''), ';', ',')$$

CREATE OR REPLACE PROCEDURE usp_Delete_Generic(IN Ids LONGTEXT, IN `schema` VARCHAR(128), IN `table` VARCHAR(128))
BEGIN
  DECLARE v LONGTEXT DEFAULT fn_IdList(Ids);
  IF NOT EXISTS (SELECT 1 FROM information_schema.TABLES t WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = `table`) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'usp_Delete_Generic: unknown table';
  END IF;
  EXECUTE IMMEDIATE CONCAT('DELETE FROM `', REPLACE(`table`, '`', '``'), '` WHERE FIND_IN_SET(Id, ?)') USING v;
END$$

CREATE OR REPLACE PROCEDURE select_Companies() SELECT c.Id, c.Name FROM _Companies c ORDER BY c.Id$$
CREATE OR REPLACE PROCEDURE usp_Select_Companies_Ids() SELECT c.Id FROM _Companies c ORDER BY c.Id$$
CREATE OR REPLACE PROCEDURE usp_Create_Company(IN CompanyName VARCHAR(256))
BEGIN
  INSERT INTO _Companies (Name) VALUES (CompanyName);
  SELECT c.Id FROM _Companies c WHERE c.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Clear_All_Tables()
BEGIN
  SET FOREIGN_KEY_CHECKS = 0;
  DELETE FROM _ArtisticOwnSizes; DELETE FROM _LockedCoordinates; DELETE FROM _WallMonitors; DELETE FROM _LockedAreas;
  DELETE FROM _MonitorGroups; DELETE FROM _Presets; DELETE FROM _UserMonitorTags; DELETE FROM _MonitorTagMonitors;
  DELETE FROM _MonitorTags; DELETE FROM _PdfAssignerSettings; DELETE FROM _PdfPlaylists; DELETE FROM _Schedules;
  DELETE FROM _UserMonitors; DELETE FROM _AnonymousHandlers; DELETE FROM _Monitors; DELETE FROM _AllPlaylistsShared;
  DELETE FROM _UserPlaylists; DELETE FROM _LauncherFeatures; DELETE FROM _TimerConfigs; DELETE FROM _BordersSettings;
  DELETE FROM _RssTickerSettings; DELETE FROM _InnerItemLinks; DELETE FROM _PlaylistItemLinks; DELETE FROM _PlaylistItems;
  DELETE FROM _Playlists; DELETE FROM _LauncherPaths; DELETE FROM _Launchers; DELETE FROM _Files; DELETE FROM _UserLocations;
  DELETE FROM _UserMachines; DELETE FROM _Machines; DELETE FROM _UserDeviceCategories; DELETE FROM _DeviceCategories;
  DELETE FROM _UserApiTokens; DELETE FROM UserLogin; DELETE FROM UserClaim; DELETE FROM UserRole; DELETE FROM `Role`;
  DELETE FROM `User`; DELETE FROM _Companies; DELETE FROM _LegalConsents; DELETE FROM _Widgets;
  SET FOREIGN_KEY_CHECKS = 1;
END$$
CREATE OR REPLACE PROCEDURE normalize_Database() DO 0$$
CREATE OR REPLACE PROCEDURE normalize_Database_Records()
  INSERT IGNORE INTO `Role` (Id, Name) VALUES ('1', 'Administrator'), ('2', 'Editor'), ('3', 'Category Manager')$$
CREATE OR REPLACE PROCEDURE usp_Insert_Database_Version_Control()
  INSERT INTO _DatabaseVersionControl (CurrentVersion, LastVersionWithoutDatabaseChanges) VALUES ('1.0.0.0', '1.0.0.0')$$
CREATE OR REPLACE PROCEDURE usp_Select_Last_Version_Without_Changes()
  SELECT COALESCE((SELECT v.LastVersionWithoutDatabaseChanges FROM _DatabaseVersionControl v ORDER BY v.Id DESC LIMIT 1), '1.0.0.0') AS LastVersionWithoutDatabaseChanges$$
CREATE OR REPLACE PROCEDURE _internal_use_sp_InsertDefaultLaunchers(IN CompanyId VARCHAR(16), IN InstallPath TEXT) DO 0$$
CREATE OR REPLACE PROCEDURE _internal_use_sp_DefaultLaunchersNormalization(IN companyId VARCHAR(16), IN InstallPath TEXT) DO 0$$
CREATE OR REPLACE PROCEDURE usp_Select_Widgets()
BEGIN
  SELECT w.Id, w.Title FROM _Widgets w ORDER BY w.Id;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_Widget(IN Id INT, IN Title TEXT)
BEGIN
  IF EXISTS (SELECT 1 FROM _Widgets w WHERE w.Id = Id) THEN
    UPDATE _Widgets w SET w.Title = Title WHERE w.Id = Id;
    SELECT w.Id FROM _Widgets w WHERE w.Id = Id;
  ELSE
    INSERT INTO _Widgets (Title) VALUES (Title);
    SELECT w.Id FROM _Widgets w WHERE w.Id = LAST_INSERT_ID();
  END IF;
END$$
CREATE OR REPLACE PROCEDURE usp_Create_Database(IN DbName VARCHAR(64), IN TablesSql LONGTEXT, IN ProjectDirectory TEXT, IN IsLocalDb BOOLEAN)
  EXECUTE IMMEDIATE CONCAT('CREATE DATABASE IF NOT EXISTS `', REPLACE(DbName, '`', '``'), '`')$$
CREATE OR REPLACE PROCEDURE usp_Drop_Database(IN DbName VARCHAR(64))
BEGIN
  IF DbName IS NOT NULL AND DbName <> DATABASE() THEN
    EXECUTE IMMEDIATE CONCAT('DROP DATABASE IF EXISTS `', REPLACE(DbName, '`', '``'), '`');
  END IF;
END$$

CREATE OR REPLACE PROCEDURE usp_Select_Files(IN Id VARCHAR(64), IN UserId VARCHAR(128), IN `Count` INT, IN SharedDirectoryPath VARCHAR(1024))
BEGIN
  DECLARE n INT DEFAULT IFNULL(`Count`, 2147483647);
  IF Id IS NOT NULL THEN
    SELECT f.* FROM _Files f WHERE f.Id = Id;
  ELSEIF SharedDirectoryPath IS NOT NULL THEN
    SELECT f.* FROM _Files f WHERE f.SharedDirectoryPath = SharedDirectoryPath ORDER BY f.FileName;
  ELSE
    SELECT f.* FROM _Files f WHERE f.UserId = UserId ORDER BY COALESCE(f.DateUpdated, f.DateCreated) DESC LIMIT n;
  END IF;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_FileNameAndPath_By_FileId(IN Id VARCHAR(64)) SELECT f.* FROM _Files f WHERE f.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_Select_File_Title_By_Id(IN Id VARCHAR(64)) SELECT f.Title FROM _Files f WHERE f.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_GetFilesById(IN FilesId LONGTEXT) SELECT f.* FROM _Files f WHERE FIND_IN_SET(f.Id, fn_IdList(FilesId))$$
CREATE OR REPLACE PROCEDURE usp_Set_File(IN Id VARCHAR(64), IN FileName VARCHAR(512), IN IsActive BOOLEAN, IN Title VARCHAR(512), IN Size DOUBLE,
  IN UserId VARCHAR(128), IN Duration TIME, IN DateUpdated DATETIME, IN SharedDirectoryPath VARCHAR(1024))
BEGIN
  DECLARE v VARCHAR(64) DEFAULT IF(Id IS NULL OR Id = '', CAST(UUID() AS CHAR), Id);
  IF EXISTS (SELECT 1 FROM _Files f WHERE f.Id = v) THEN
    UPDATE _Files f SET f.FileName = FileName, f.IsActive = IFNULL(IsActive, 0), f.Title = Title, f.Size = IFNULL(Size, 0), f.UserId = UserId,
      f.Duration = Duration, f.DateUpdated = DateUpdated, f.SharedDirectoryPath = SharedDirectoryPath WHERE f.Id = v;
  ELSE
    INSERT INTO _Files (Id, FileName, IsActive, Title, DateUpdated, Size, UserId, Duration, SharedDirectoryPath)
    VALUES (v, FileName, IFNULL(IsActive, 0), Title, DateUpdated, IFNULL(Size, 0), UserId, Duration, SharedDirectoryPath);
  END IF;
  SELECT f.* FROM _Files f WHERE f.Id = v;
END$$
CREATE OR REPLACE PROCEDURE usp_Update_File_DateUpdated(IN SharedFolderPath VARCHAR(1024), IN FileName VARCHAR(512), IN DateUpdated DATETIME)
  UPDATE _Files f SET f.DateUpdated = DateUpdated WHERE f.SharedDirectoryPath = SharedFolderPath AND f.FileName = FileName$$
CREATE OR REPLACE PROCEDURE usp_Delete_FilesByParameter(IN SharedDirectoryPath VARCHAR(1024), IN FileName VARCHAR(512))
  DELETE f FROM _Files f WHERE f.SharedDirectoryPath = SharedDirectoryPath AND (FileName IS NULL OR f.FileName = FileName)$$
CREATE OR REPLACE PROCEDURE usp_Select_Title_And_Delete_Files_Related_To_User(IN UserId VARCHAR(128))
BEGIN
  SELECT f.Title FROM _Files f WHERE f.UserId = UserId AND f.SharedDirectoryPath IS NULL;
  DELETE f FROM _Files f WHERE f.UserId = UserId AND f.SharedDirectoryPath IS NULL;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Title_And_Delete_Files_Related_To_Playlist(IN PlaylistId INT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE tmp_PlaylistFiles (Id VARCHAR(64) PRIMARY KEY);
  INSERT IGNORE INTO tmp_PlaylistFiles SELECT l.FileId FROM _PlaylistItemLinks l JOIN _PlaylistItems i ON i.Id = l.PlaylistItemId
    WHERE i.PlaylistId = PlaylistId AND l.FileId IS NOT NULL;
  INSERT IGNORE INTO tmp_PlaylistFiles SELECT r.FileId FROM _RssTickerSettings r JOIN _PlaylistItems i ON i.Id = r.PlaylistItemId
    WHERE i.PlaylistId = PlaylistId AND r.FileId IS NOT NULL;
  DELETE t FROM tmp_PlaylistFiles t
    WHERE EXISTS (SELECT 1 FROM _PlaylistItemLinks l JOIN _PlaylistItems i ON i.Id = l.PlaylistItemId WHERE l.FileId = t.Id AND i.PlaylistId <> PlaylistId)
       OR EXISTS (SELECT 1 FROM _RssTickerSettings r JOIN _PlaylistItems i ON i.Id = r.PlaylistItemId WHERE r.FileId = t.Id AND i.PlaylistId <> PlaylistId);
  SELECT f.Title FROM _Files f JOIN tmp_PlaylistFiles t ON t.Id = f.Id WHERE f.SharedDirectoryPath IS NULL;
  DELETE f FROM _Files f JOIN tmp_PlaylistFiles t ON t.Id = f.Id WHERE f.SharedDirectoryPath IS NULL;
  DROP TEMPORARY TABLE tmp_PlaylistFiles;
END$$

CREATE OR REPLACE PROCEDURE usp_Select_Launchers(IN Id INT, IN CompanyId INT, IN PhysicalAddress VARCHAR(64), IN OnlyLocal BOOLEAN,
  IN OnlyGeneric BOOLEAN, IN AllowDisabled BOOLEAN)
  SELECT la.*, SUBSTRING_INDEX(lp.Path, '\\', -1) AS ExecutableName, lp.*, m.* FROM _Launchers la
  LEFT JOIN _LauncherPaths lp ON lp.LauncherId = la.Id
  LEFT JOIN _Machines m ON m.PhysicalAddress = la.MachinePhysicalAddress
  WHERE (Id IS NULL OR la.Id = Id) AND (CompanyId IS NULL OR la.CompanyId = CompanyId)
    AND (PhysicalAddress IS NULL OR la.MachinePhysicalAddress = PhysicalAddress)
    AND (NOT IFNULL(OnlyLocal, 0) OR la.MachinePhysicalAddress IS NOT NULL)
    AND (NOT IFNULL(OnlyGeneric, 0) OR la.MachinePhysicalAddress IS NULL)
    AND (IFNULL(AllowDisabled, 0) OR la.IsEnabled)
  ORDER BY la.Position, la.Id, lp.Id$$
CREATE OR REPLACE PROCEDURE usp_Set_Launcher(IN Id INT, IN CompanyId INT, IN LauncherTitle VARCHAR(512), IN LauncherDescription TEXT,
  IN LauncherImage TEXT, IN MachinePhysicalAddress VARCHAR(64), IN IsFullScreen BOOLEAN, IN IsEnabled BOOLEAN, IN UserId VARCHAR(128),
  IN BootParameters TEXT, IN EnableAppWatchdog BOOLEAN, IN Position INT)
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _Launchers la WHERE la.Id = Id) THEN
    UPDATE _Launchers la SET la.CompanyId = CompanyId, la.LauncherTitle = LauncherTitle, la.LauncherDescription = LauncherDescription,
      la.LauncherImage = LauncherImage, la.MachinePhysicalAddress = MachinePhysicalAddress, la.IsFullScreen = IFNULL(IsFullScreen, 0),
      la.IsEnabled = IFNULL(IsEnabled, 0), la.UserId = UserId, la.BootParameters = BootParameters,
      la.EnableAppWatchdog = IFNULL(EnableAppWatchdog, 0), la.Position = IFNULL(Position, la.Position) WHERE la.Id = Id;
  ELSE
    INSERT INTO _Launchers (CompanyId, LauncherTitle, LauncherDescription, LauncherImage, MachinePhysicalAddress, IsFullScreen, IsEnabled,
      UserId, BootParameters, EnableAppWatchdog, Position)
    VALUES (IFNULL(CompanyId, 0), LauncherTitle, LauncherDescription, LauncherImage, MachinePhysicalAddress, IFNULL(IsFullScreen, 0),
      IFNULL(IsEnabled, 0), UserId, BootParameters, IFNULL(EnableAppWatchdog, 0),
      IF(IFNULL(Position, 0) = 0, (SELECT IFNULL(MAX(x.Position), 0) + 1 FROM _Launchers x WHERE x.CompanyId = IFNULL(CompanyId, 0)), Position));
    SET v = LAST_INSERT_ID();
  END IF;
  CALL usp_Select_Launchers(v, NULL, NULL, NULL, NULL, 1);
END$$
CREATE OR REPLACE PROCEDURE usp_Set_LauncherPath(IN Id INT, IN LauncherId INT, IN Path TEXT)
BEGIN
  IF EXISTS (SELECT 1 FROM _LauncherPaths lp WHERE lp.Id = Id) THEN
    UPDATE _LauncherPaths lp SET lp.LauncherId = LauncherId, lp.Path = Path WHERE lp.Id = Id;
  ELSE
    INSERT INTO _LauncherPaths (LauncherId, Path) VALUES (LauncherId, Path);
  END IF;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_LauncherPosition(IN Id INT, IN Position INT) UPDATE _Launchers la SET la.Position = Position WHERE la.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_Set_DefaultLauncherImage(IN Id INT) UPDATE _Launchers la SET la.LauncherImage = NULL WHERE la.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_Set_LaunchersPositions()
  UPDATE _Launchers la JOIN (SELECT x.Id, ROW_NUMBER() OVER (PARTITION BY x.CompanyId ORDER BY x.Position, x.Id) AS Rn FROM _Launchers x) r
  ON r.Id = la.Id SET la.Position = r.Rn$$
CREATE OR REPLACE PROCEDURE usp_Select_Launcher_Features_by_LauncherId(IN launcherId INT, IN playlistItemId INT)
  SELECT lf.* FROM _LauncherFeatures lf WHERE lf.LauncherId = launcherId AND lf.PlaylistItemId = playlistItemId ORDER BY lf.Id$$
CREATE OR REPLACE PROCEDURE set_Launcher_Features(IN launcherId INT, IN featureValue TEXT, IN featureKey VARCHAR(256), IN playlistItemId INT)
  INSERT INTO _LauncherFeatures (FeatureKey, FeatureValue, LauncherId, PlaylistItemId) VALUES (featureKey, featureValue, launcherId, playlistItemId)
  ON DUPLICATE KEY UPDATE FeatureValue = VALUES(FeatureValue)$$

CREATE OR REPLACE PROCEDURE usp_Select_Machines(IN UserId VARCHAR(128), IN UserSharedEnabled BOOLEAN, IN UserOwnedEnabled BOOLEAN,
  IN CompanyId INT, IN PhysicalAddress VARCHAR(64))
  SELECT m.*, mo.* FROM _Machines m LEFT JOIN _Monitors mo ON mo.MachinePhysicalAddress = m.PhysicalAddress
  WHERE (PhysicalAddress IS NULL OR m.PhysicalAddress = PhysicalAddress)
    AND (CompanyId IS NULL OR EXISTS (SELECT 1 FROM `User` u WHERE u.Id = m.UserId AND u.CompanyId = CompanyId))
    AND (UserId IS NULL OR (IFNULL(UserOwnedEnabled, 1) AND m.UserId = UserId)
      OR (IFNULL(UserSharedEnabled, 1) AND EXISTS (SELECT 1 FROM _UserMachines um WHERE um.MachinePhysicalAddress = m.PhysicalAddress AND um.UserId = UserId)))
  ORDER BY m.Title, m.PhysicalAddress, mo.MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Select_Machines_By_Login_User(IN CompanyId INT, IN UserId VARCHAR(128), IN UserSharedEnabled BOOLEAN, IN UserOwnedEnabled BOOLEAN)
  SELECT m.* FROM _UserLocations ul JOIN _Machines m ON m.PhysicalAddress = ul.PhysicalAddress WHERE ul.UserId = UserId$$
CREATE OR REPLACE PROCEDURE refresh_Machine(IN PhysicalAddress VARCHAR(64), IN Title VARCHAR(256), IN Version VARCHAR(64), IN UserId VARCHAR(128),
  IN HostName VARCHAR(256), IN IpAddress VARCHAR(64), IN IsAndroid BOOLEAN, IN ShowPrimaryScreen BOOLEAN, IN LastSeen DATETIME,
  IN RotationMode INT, IN AndroidMode INT, IN CategoryId INT)
BEGIN
  IF EXISTS (SELECT 1 FROM _Machines m WHERE m.PhysicalAddress = PhysicalAddress) THEN
    UPDATE _Machines m SET m.Title = Title, m.Version = Version, m.UserId = UserId, m.HostName = HostName, m.IpAddress = IpAddress,
      m.IsAndroid = IFNULL(IsAndroid, 0), m.ShowPrimaryScreen = IFNULL(ShowPrimaryScreen, 1), m.LastSeen = LastSeen,
      m.RotationMode = IFNULL(RotationMode, 0), m.AndroidMode = IFNULL(AndroidMode, 0), m.CategoryId = CategoryId
    WHERE m.PhysicalAddress = PhysicalAddress;
  ELSE
    INSERT INTO _Machines (PhysicalAddress, Title, Version, UserId, HostName, IpAddress, IsAndroid, ShowPrimaryScreen, LastSeen, RotationMode, AndroidMode, CategoryId)
    VALUES (PhysicalAddress, Title, Version, UserId, HostName, IpAddress, IFNULL(IsAndroid, 0), IFNULL(ShowPrimaryScreen, 1), LastSeen,
      IFNULL(RotationMode, 0), IFNULL(AndroidMode, 0), CategoryId);
  END IF;
END$$
CREATE OR REPLACE PROCEDURE delete_Machine(IN PhysicalAddress VARCHAR(64)) DELETE m FROM _Machines m WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Delete_Range_Machines(IN MachineAddresses LONGTEXT)
  DELETE m FROM _Machines m WHERE FIND_IN_SET(m.PhysicalAddress, fn_IdList(MachineAddresses))$$
CREATE OR REPLACE PROCEDURE update_Machine_user(IN PhysicalAddress VARCHAR(64), IN UserId VARCHAR(128))
  UPDATE _Machines m SET m.UserId = UserId WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE update_Machine_title(IN PhysicalAddress VARCHAR(64), IN Title VARCHAR(256))
  UPDATE _Machines m SET m.Title = Title WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE update_Machine_showPrimary(IN PhysicalAddress VARCHAR(64), IN ShowPrimaryScreen BOOLEAN)
  UPDATE _Machines m SET m.ShowPrimaryScreen = ShowPrimaryScreen WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Update_MachineRotationMode(IN PhysicalAddress VARCHAR(64), IN RotationMode INT)
  UPDATE _Machines m SET m.RotationMode = RotationMode WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Update_MachineLastSeenDate(IN PhysicalAddress VARCHAR(64), IN LastSeen DATETIME)
  UPDATE _Machines m SET m.LastSeen = LastSeen WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Update_IpAddress(IN PhysicalAddress VARCHAR(64), IN IpAddress VARCHAR(64))
  UPDATE _Machines m SET m.IpAddress = IpAddress WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Update_AgentVersion(IN PhysicalAddress VARCHAR(64), IN Version VARCHAR(64))
  UPDATE _Machines m SET m.Version = Version WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Update_DeviceCategory(IN PhysicalAddress VARCHAR(64), IN CategoryId INT)
  UPDATE _Machines m SET m.CategoryId = CategoryId WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Update_MachinePhysicalAddress(IN OldPhysicalAddress VARCHAR(64), IN NewPhysicalAddress VARCHAR(64))
BEGIN
  UPDATE _Machines m SET m.PhysicalAddress = NewPhysicalAddress WHERE m.PhysicalAddress = OldPhysicalAddress;
  UPDATE _Launchers x SET x.MachinePhysicalAddress = NewPhysicalAddress WHERE x.MachinePhysicalAddress = OldPhysicalAddress;
  UPDATE _Playlists x SET x.MachinePhysicalAddress = NewPhysicalAddress WHERE x.MachinePhysicalAddress = OldPhysicalAddress;
  UPDATE _PdfPlaylists x SET x.MachinePhysicalAddress = NewPhysicalAddress WHERE x.MachinePhysicalAddress = OldPhysicalAddress;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Machine_Name_By_Physical_Address(IN PhysicalAddress VARCHAR(64))
  SELECT m.Title FROM _Machines m WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Select_Machine_ShortModel_By_Physical_Address(IN PhysicalAddress VARCHAR(64))
  SELECT m.* FROM _Machines m WHERE m.PhysicalAddress = PhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Check_Machine_Is_Android(IN MachinePhysicalAddress VARCHAR(64))
  SELECT m.IsAndroid FROM _Machines m WHERE m.PhysicalAddress = MachinePhysicalAddress$$
CREATE OR REPLACE PROCEDURE usp_Check_User_for_Machine_Permission(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64))
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM _Machines m WHERE m.PhysicalAddress = MachinePhysicalAddress AND m.UserId = UserId)
    OR EXISTS (SELECT 1 FROM _UserMachines um WHERE um.MachinePhysicalAddress = MachinePhysicalAddress AND um.UserId = UserId);
  SELECT r AS HasPermission;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_User_Location(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64))
  INSERT INTO _UserLocations (UserId, PhysicalAddress) VALUES (UserId, MachinePhysicalAddress)
  ON DUPLICATE KEY UPDATE PhysicalAddress = MachinePhysicalAddress$$
CREATE OR REPLACE PROCEDURE delete_User_location(IN UserId VARCHAR(128)) DELETE ul FROM _UserLocations ul WHERE ul.UserId = UserId$$
CREATE OR REPLACE PROCEDURE usp_Select_User_Location(IN UserId VARCHAR(128))
  SELECT m.* FROM _UserLocations ul JOIN _Machines m ON m.PhysicalAddress = ul.PhysicalAddress WHERE ul.UserId = UserId$$
CREATE OR REPLACE PROCEDURE usp_Select_Last_Machine_User(IN MachinePhysicalAddress VARCHAR(64))
  SELECT ul.UserId FROM _UserLocations ul WHERE ul.PhysicalAddress = MachinePhysicalAddress$$
-- MachineRepository sends the address as MachinePhysicalAddress, MonitorRepository as MachineMacAddress.
CREATE OR REPLACE PROCEDURE usp_Select_Users_RelatedToMachine(IN MachinePhysicalAddress VARCHAR(64), IN MachineMacAddress VARCHAR(64),
  IN IncludeOwner BOOLEAN)
BEGIN
  DECLARE a VARCHAR(64) DEFAULT COALESCE(MachinePhysicalAddress, MachineMacAddress);
  SELECT m.UserId FROM _Machines m WHERE m.PhysicalAddress = a AND IFNULL(IncludeOwner, 0) AND m.UserId IS NOT NULL
  UNION SELECT um.UserId FROM _UserMachines um WHERE um.MachinePhysicalAddress = a
  UNION SELECT umo.UserId FROM _UserMonitors umo WHERE umo.MachinePhysicalAddress = a;
END$$
CREATE OR REPLACE PROCEDURE usp_Relation_Select_UserMachines(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64))
  SELECT um.UserId, um.MachinePhysicalAddress FROM _UserMachines um
  WHERE (UserId IS NULL OR um.UserId = UserId) AND (MachinePhysicalAddress IS NULL OR um.MachinePhysicalAddress = MachinePhysicalAddress)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Set_UserMachine(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64))
  INSERT IGNORE INTO _UserMachines (UserId, MachinePhysicalAddress) VALUES (UserId, MachinePhysicalAddress)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Remove_UserMachine(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64))
  DELETE um FROM _UserMachines um WHERE um.UserId = UserId AND um.MachinePhysicalAddress = MachinePhysicalAddress$$

-- The monitor readers fill tmp_SelectedMonitors with the keys they select, then share this row shape:
-- monitor, machine, playlist, item, file, launcher, launcher path (MonitorRepository's splitOn).
CREATE OR REPLACE PROCEDURE zl_Select_Monitor_Rows()
BEGIN
  SELECT mo.*, m.*, p.*, i.*, f.*, la.*, SUBSTRING_INDEX(lp.Path, '\\', -1) AS ExecutableName, lp.* FROM tmp_SelectedMonitors t
  JOIN _Monitors mo ON mo.MachinePhysicalAddress = t.MachinePhysicalAddress AND mo.MonitorHandler = t.MonitorHandler
  JOIN _Machines m ON m.PhysicalAddress = mo.MachinePhysicalAddress
  LEFT JOIN _Playlists p ON p.Id = mo.IdAssignedPlaylist
  LEFT JOIN _PlaylistItems i ON i.PlaylistId = p.Id
  LEFT JOIN _Files f ON f.Id = (SELECT l.FileId FROM _PlaylistItemLinks l WHERE l.PlaylistItemId = i.Id AND l.FileId IS NOT NULL ORDER BY l.Id LIMIT 1)
  LEFT JOIN _Launchers la ON la.Id = i.LauncherId
  LEFT JOIN _LauncherPaths lp ON lp.LauncherId = la.Id
  ORDER BY mo.MachinePhysicalAddress, mo.MonitorHandler, i.Position, i.Id, lp.Id;
  DROP TEMPORARY TABLE tmp_SelectedMonitors;
END$$
CREATE OR REPLACE PROCEDURE zl_Create_Selected_Monitors()
  CREATE OR REPLACE TEMPORARY TABLE tmp_SelectedMonitors (MachinePhysicalAddress VARCHAR(64) NOT NULL, MonitorHandler VARCHAR(128) NOT NULL,
    PRIMARY KEY (MachinePhysicalAddress, MonitorHandler))$$
CREATE OR REPLACE PROCEDURE usp_Select_Monitors(IN UserId VARCHAR(128), IN UserOwnedEnabled BOOLEAN, IN UserSharedEnabled BOOLEAN,
  IN MachineMacAddress VARCHAR(64), IN IdAssignedPlaylist INT, IN MonitorHandler VARCHAR(128))
BEGIN
  CALL zl_Create_Selected_Monitors();
  INSERT INTO tmp_SelectedMonitors SELECT mo.MachinePhysicalAddress, mo.MonitorHandler FROM _Monitors mo
  JOIN _Machines m ON m.PhysicalAddress = mo.MachinePhysicalAddress
  WHERE (MachineMacAddress IS NULL OR mo.MachinePhysicalAddress = MachineMacAddress)
    AND (MonitorHandler IS NULL OR mo.MonitorHandler = MonitorHandler)
    AND (IdAssignedPlaylist IS NULL OR mo.IdAssignedPlaylist = IdAssignedPlaylist)
    AND (UserId IS NULL OR (IFNULL(UserOwnedEnabled, 1) AND m.UserId = UserId)
      OR (IFNULL(UserSharedEnabled, 1) AND (EXISTS (SELECT 1 FROM _UserMachines um WHERE um.MachinePhysicalAddress = mo.MachinePhysicalAddress AND um.UserId = UserId)
        OR EXISTS (SELECT 1 FROM _UserMonitors umo WHERE umo.MachinePhysicalAddress = mo.MachinePhysicalAddress AND umo.MonitorHandler = mo.MonitorHandler AND umo.UserId = UserId))));
  CALL zl_Select_Monitor_Rows();
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Monitors_By_Company(IN CompanyId INT)
BEGIN
  CALL zl_Create_Selected_Monitors();
  INSERT INTO tmp_SelectedMonitors SELECT mo.MachinePhysicalAddress, mo.MonitorHandler FROM _Monitors mo
  JOIN _Machines m ON m.PhysicalAddress = mo.MachinePhysicalAddress JOIN `User` u ON u.Id = m.UserId WHERE u.CompanyId = CompanyId;
  CALL zl_Select_Monitor_Rows();
END$$
-- A shared folder is a playlist link that is not a file and names the directory.
CREATE OR REPLACE PROCEDURE usp_Select_Monitors_By_Shared_Playlist_Path(IN SharedDirectoryPath VARCHAR(1024))
BEGIN
  CALL zl_Create_Selected_Monitors();
  INSERT INTO tmp_SelectedMonitors SELECT mo.MachinePhysicalAddress, mo.MonitorHandler FROM _Monitors mo
  WHERE EXISTS (SELECT 1 FROM _PlaylistItems i JOIN _PlaylistItemLinks l ON l.PlaylistItemId = i.Id
    WHERE i.PlaylistId = mo.IdAssignedPlaylist AND NOT l.IsFile AND l.Link = SharedDirectoryPath);
  CALL zl_Select_Monitor_Rows();
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Fullscreen_Monitors()
BEGIN
  CALL zl_Create_Selected_Monitors();
  INSERT INTO tmp_SelectedMonitors SELECT mo.MachinePhysicalAddress, mo.MonitorHandler FROM _Monitors mo WHERE mo.IsFullscreen;
  CALL zl_Select_Monitor_Rows();
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Monitors_By_Machines(IN MachineAddresses LONGTEXT)
  SELECT mo.MachinePhysicalAddress, mo.MonitorHandler FROM _Monitors mo WHERE FIND_IN_SET(mo.MachinePhysicalAddress, fn_IdList(MachineAddresses))
  ORDER BY mo.MachinePhysicalAddress, mo.MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Select_Monitor_AssignedPlaylistId(IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64))
  SELECT mo.IdAssignedPlaylist FROM _Monitors mo WHERE mo.MonitorHandler = MonitorHandler AND mo.MachinePhysicalAddress = MachinePhysicalAddress$$
-- The agent reports each screen's position by its unique id; 1 when a registered monitor took it, 0 otherwise.
CREATE OR REPLACE PROCEDURE usp_Set_Actual_Monitor(IN MonitorUniqueKey VARCHAR(256), IN BoundX VARCHAR(32), IN BoundY VARCHAR(32))
BEGIN
  UPDATE _Monitors mo SET mo.BoundX = BoundX, mo.BoundY = BoundY WHERE mo.ScreenUniqueId = MonitorUniqueKey;
  SELECT IF(EXISTS (SELECT 1 FROM _Monitors mo WHERE mo.ScreenUniqueId = MonitorUniqueKey), 1, 0) AS Result;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_Monitor_Fullscreen(IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128), IN IsFullscreen BOOLEAN)
  UPDATE _Monitors mo SET mo.IsFullscreen = IFNULL(IsFullscreen, 0)
  WHERE mo.MachinePhysicalAddress = MachinePhysicalAddress AND mo.MonitorHandler = MonitorHandler$$
-- The handler need not be a registered monitor (a whole machine's handler is allowed too).
CREATE OR REPLACE PROCEDURE usp_Check_Monitor_Anonymous_Handler(IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM _AnonymousHandlers ah
    WHERE ah.MachinePhysicalAddress = MachinePhysicalAddress AND ah.MonitorHandler = MonitorHandler);
  SELECT r AS IsAllowed;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_Monitor_Anonymous_Handler(IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
  INSERT IGNORE INTO _AnonymousHandlers (MachinePhysicalAddress, MonitorHandler) VALUES (MachinePhysicalAddress, MonitorHandler)$$
CREATE OR REPLACE PROCEDURE usp_Remove_Monitor_Anonymous_Handler(IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
  DELETE ah FROM _AnonymousHandlers ah WHERE ah.MachinePhysicalAddress = MachinePhysicalAddress AND ah.MonitorHandler = MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Select_Users_RelatedToMonitorAndMachine(IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128),
  IN IncludeOwner BOOLEAN, IN IncludeMachineUsers BOOLEAN)
  SELECT m.UserId FROM _Machines m WHERE m.PhysicalAddress = MachinePhysicalAddress AND IFNULL(IncludeOwner, 0) AND m.UserId IS NOT NULL
  UNION SELECT um.UserId FROM _UserMachines um WHERE um.MachinePhysicalAddress = MachinePhysicalAddress AND IFNULL(IncludeMachineUsers, 0)
  UNION SELECT umo.UserId FROM _UserMonitors umo WHERE umo.MachinePhysicalAddress = MachinePhysicalAddress AND umo.MonitorHandler = MonitorHandler$$
-- Monitors showing a playlist of the company, assigned directly or by a schedule; with WithMonitor only
-- those still registered (the foreign keys already remove the others with their monitor).
CREATE OR REPLACE PROCEDURE usp_Select_Company_Assigned_MonitorKeys(IN CompanyId INT, IN WithMonitor BOOLEAN)
  SELECT k.MachinePhysicalAddress, k.MonitorHandler FROM (
    SELECT mo.MachinePhysicalAddress, mo.MonitorHandler FROM _Monitors mo JOIN _Playlists p ON p.Id = mo.IdAssignedPlaylist WHERE p.CompanyId = CompanyId
    UNION SELECT s.MachinePhysicalAddress, s.MonitorHandler FROM _Schedules s JOIN _Playlists p ON p.Id = s.PlaylistId WHERE p.CompanyId = CompanyId) k
  WHERE NOT IFNULL(WithMonitor, 0)
    OR EXISTS (SELECT 1 FROM _Monitors mo WHERE mo.MachinePhysicalAddress = k.MachinePhysicalAddress AND mo.MonitorHandler = k.MonitorHandler)
  ORDER BY k.MachinePhysicalAddress, k.MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Select_Monitors_By_User(IN MachineMacAddress VARCHAR(64))
  SELECT DISTINCT umo.UserId FROM _UserMonitors umo WHERE umo.MachinePhysicalAddress = MachineMacAddress$$
CREATE OR REPLACE PROCEDURE update_Monitor_assigned_playlist(IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN IdPlaylist INT)
  UPDATE _Monitors mo SET mo.IdAssignedPlaylist = IdPlaylist WHERE mo.MonitorHandler = MonitorHandler AND mo.MachinePhysicalAddress = MachinePhysicalAddress$$
CREATE OR REPLACE PROCEDURE delete_Monitor(IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64))
  DELETE mo FROM _Monitors mo WHERE mo.MonitorHandler = MonitorHandler AND mo.MachinePhysicalAddress = MachinePhysicalAddress$$
CREATE OR REPLACE PROCEDURE update_Monitor_title(IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN MonitorTitle VARCHAR(256))
  UPDATE _Monitors mo SET mo.MonitorTitle = MonitorTitle WHERE mo.MonitorHandler = MonitorHandler AND mo.MachinePhysicalAddress = MachinePhysicalAddress$$
CREATE OR REPLACE PROCEDURE update_Monitor_startOptions(IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN StartOptions INT)
  UPDATE _Monitors mo SET mo.StartOptions = StartOptions WHERE mo.MonitorHandler = MonitorHandler AND mo.MachinePhysicalAddress = MachinePhysicalAddress$$
CREATE OR REPLACE PROCEDURE refresh_Monitor_and_Machine(IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN MonitorTitle VARCHAR(256),
  IN StartOptions INT, IN ScreenUniqueId VARCHAR(256), IN IdAssignedPlaylist INT, IN UserId VARCHAR(128), IN Title VARCHAR(256),
  IN IsPrimary BOOLEAN, IN Version VARCHAR(64), IN ShowPrimaryScreen BOOLEAN)
BEGIN
  IF EXISTS (SELECT 1 FROM _Machines m WHERE m.PhysicalAddress = MachinePhysicalAddress) THEN
    UPDATE _Machines m SET m.Version = Version, m.ShowPrimaryScreen = IFNULL(ShowPrimaryScreen, m.ShowPrimaryScreen),
      m.UserId = IFNULL(m.UserId, UserId), m.Title = IFNULL(m.Title, Title) WHERE m.PhysicalAddress = MachinePhysicalAddress;
  ELSE
    INSERT INTO _Machines (PhysicalAddress, Title, Version, UserId, ShowPrimaryScreen)
    VALUES (MachinePhysicalAddress, Title, Version, UserId, IFNULL(ShowPrimaryScreen, 1));
  END IF;
  IF EXISTS (SELECT 1 FROM _Monitors mo WHERE mo.MachinePhysicalAddress = MachinePhysicalAddress AND mo.MonitorHandler = MonitorHandler) THEN
    UPDATE _Monitors mo SET mo.MonitorTitle = IFNULL(MonitorTitle, mo.MonitorTitle), mo.StartOptions = IFNULL(StartOptions, mo.StartOptions),
      mo.ScreenUniqueId = ScreenUniqueId, mo.IsPrimary = IFNULL(IsPrimary, 0), mo.IdAssignedPlaylist = IFNULL(IdAssignedPlaylist, mo.IdAssignedPlaylist)
    WHERE mo.MachinePhysicalAddress = MachinePhysicalAddress AND mo.MonitorHandler = MonitorHandler;
  ELSE
    INSERT INTO _Monitors (MonitorHandler, MonitorTitle, IdAssignedPlaylist, MachinePhysicalAddress, IsPrimary, StartOptions, ScreenUniqueId)
    VALUES (MonitorHandler, MonitorTitle, IdAssignedPlaylist, MachinePhysicalAddress, IFNULL(IsPrimary, 0), IFNULL(StartOptions, 0), ScreenUniqueId);
  END IF;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Users_RelatedToMonitor(IN MachineMacAddress VARCHAR(64), IN MonitorHandler VARCHAR(128), IN IncludeOwner BOOLEAN)
  SELECT m.UserId FROM _Machines m WHERE m.PhysicalAddress = MachineMacAddress AND IFNULL(IncludeOwner, 0) AND m.UserId IS NOT NULL
  UNION SELECT um.UserId FROM _UserMachines um WHERE um.MachinePhysicalAddress = MachineMacAddress
  UNION SELECT umo.UserId FROM _UserMonitors umo WHERE umo.MachinePhysicalAddress = MachineMacAddress AND umo.MonitorHandler = MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Relation_Select_UserMonitors(IN UserId VARCHAR(128), IN MachineMacAddress VARCHAR(64), IN MonitorHandle VARCHAR(128))
  SELECT umo.UserId, umo.MachinePhysicalAddress, umo.MonitorHandler FROM _UserMonitors umo
  WHERE (UserId IS NULL OR umo.UserId = UserId) AND (MachineMacAddress IS NULL OR umo.MachinePhysicalAddress = MachineMacAddress)
    AND (MonitorHandle IS NULL OR umo.MonitorHandler = MonitorHandle)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Set_UserMonitors(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
  INSERT IGNORE INTO _UserMonitors (UserId, MachinePhysicalAddress, MonitorHandler) VALUES (UserId, MachinePhysicalAddress, MonitorHandler)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Remove_UserMonitor(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
  DELETE umo FROM _UserMonitors umo WHERE umo.UserId = UserId AND umo.MachinePhysicalAddress = MachinePhysicalAddress AND umo.MonitorHandler = MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Check_User_for_Monitor_Permission(IN UserId VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM _Machines m WHERE m.PhysicalAddress = MachinePhysicalAddress AND m.UserId = UserId)
    OR EXISTS (SELECT 1 FROM _UserMachines um WHERE um.MachinePhysicalAddress = MachinePhysicalAddress AND um.UserId = UserId)
    OR EXISTS (SELECT 1 FROM _UserMonitors umo WHERE umo.MachinePhysicalAddress = MachinePhysicalAddress AND umo.MonitorHandler = MonitorHandler AND umo.UserId = UserId);
  SELECT r AS HasPermission;
END$$

CREATE OR REPLACE PROCEDURE usp_Select_Playlists(IN Id INT, IN CompanyId INT, IN UserId VARCHAR(128), IN PhysicalAddress VARCHAR(64),
  IN AllowDisabled BOOLEAN, IN UserSharedEnabled BOOLEAN, IN UserOwnedEnabled BOOLEAN, IN IsShortModel BOOLEAN)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE tmp_SelectedPlaylists (Id INT PRIMARY KEY);
  INSERT INTO tmp_SelectedPlaylists SELECT p.Id FROM _Playlists p
  WHERE (Id IS NULL OR p.Id = Id) AND (CompanyId IS NULL OR p.CompanyId = CompanyId)
    AND (PhysicalAddress IS NULL OR p.MachinePhysicalAddress = PhysicalAddress) AND (IFNULL(AllowDisabled, 0) OR p.IsActive)
    AND (UserId IS NULL OR (IFNULL(UserOwnedEnabled, 1) AND p.UserId = UserId)
      OR (IFNULL(UserSharedEnabled, 1) AND NOT p.UserId <=> UserId
        AND (EXISTS (SELECT 1 FROM _UserPlaylists up WHERE up.PlaylistId = p.Id AND up.UserId = UserId)
          OR EXISTS (SELECT 1 FROM _AllPlaylistsShared s WHERE s.CreatorId = p.UserId AND s.ConsumerId = UserId))));
  IF IFNULL(IsShortModel, 0) THEN
    SELECT p.* FROM tmp_SelectedPlaylists t JOIN _Playlists p ON p.Id = t.Id ORDER BY p.Id;
  ELSE
    SELECT p.*, i.*, l.*, lf.*, il.*, ff.*, r.*, rf.*, b.*, tc.*, NULL AS Id, la.*, SUBSTRING_INDEX(lp.Path, '\\', -1) AS ExecutableName, lp.*, m.*, u.*, fe.*
    FROM tmp_SelectedPlaylists t JOIN _Playlists p ON p.Id = t.Id
    LEFT JOIN _PlaylistItems i ON i.PlaylistId = p.Id
    LEFT JOIN _PlaylistItemLinks l ON l.PlaylistItemId = i.Id
    LEFT JOIN _Files lf ON lf.Id = l.FileId
    LEFT JOIN _InnerItemLinks il ON il.PlaylistItemLinkId = l.Id
    LEFT JOIN _Files ff ON i.PlaylistItemType = 3 AND NOT l.IsFile AND ff.SharedDirectoryPath = l.Link
    LEFT JOIN _RssTickerSettings r ON r.PlaylistItemId = i.Id
    LEFT JOIN _Files rf ON rf.Id = r.FileId
    LEFT JOIN _BordersSettings b ON b.PlaylistItemId = i.Id
    LEFT JOIN _TimerConfigs tc ON tc.PlaylistItemId = i.Id
    LEFT JOIN _Launchers la ON la.Id = i.LauncherId
    LEFT JOIN _LauncherPaths lp ON lp.LauncherId = la.Id
    LEFT JOIN _Machines m ON m.PhysicalAddress = p.MachinePhysicalAddress
    LEFT JOIN `User` u ON u.Id = p.UserId
    LEFT JOIN _LauncherFeatures fe ON fe.LauncherId = la.Id AND fe.PlaylistItemId = i.Id
    ORDER BY p.Id, i.Position, i.Id, l.Id, il.Id, ff.FileName, lp.Id, fe.Id;
  END IF;
  DROP TEMPORARY TABLE tmp_SelectedPlaylists;
END$$
CREATE OR REPLACE PROCEDURE usp_BulkSelect_Playlists(IN UserIds LONGTEXT, IN UserSharedEnabled BOOLEAN, IN UserOwnedEnabled BOOLEAN)
  SELECT p.Id, p.UserId, p.PlaylistTitle, p.MachinePhysicalAddress, m.Title AS MachineTitle FROM _Playlists p
  LEFT JOIN _Machines m ON m.PhysicalAddress = p.MachinePhysicalAddress
  WHERE IFNULL(UserOwnedEnabled, 0) AND FIND_IN_SET(p.UserId, fn_IdList(UserIds))
  UNION ALL
  SELECT p.Id, up.UserId, p.PlaylistTitle, p.MachinePhysicalAddress, m.Title FROM _UserPlaylists up JOIN _Playlists p ON p.Id = up.PlaylistId
  LEFT JOIN _Machines m ON m.PhysicalAddress = p.MachinePhysicalAddress
  WHERE IFNULL(UserSharedEnabled, 0) AND FIND_IN_SET(up.UserId, fn_IdList(UserIds))$$
CREATE OR REPLACE PROCEDURE usp_Set_Playlist(IN Id INT, IN PlaylistTitle VARCHAR(512), IN PlaylistDescription TEXT, IN IsActive BOOLEAN,
  IN IsRepeated BOOLEAN, IN MachinePhysicalAddress VARCHAR(64), IN UserId VARCHAR(128), IN CompanyId INT, IN IsShared BOOLEAN,
  IN IsAndroid BOOLEAN, IN PdfPlaylistId INT, IN Transition INT, IN FitToVideoSize BOOLEAN, IN IsTouchAllowed BOOLEAN)
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _Playlists p WHERE p.Id = Id) THEN
    UPDATE _Playlists p SET p.PlaylistTitle = PlaylistTitle, p.PlaylistDescription = PlaylistDescription, p.IsActive = IFNULL(IsActive, 0),
      p.IsRepeated = IFNULL(IsRepeated, 0), p.MachinePhysicalAddress = MachinePhysicalAddress, p.UserId = UserId,
      p.CompanyId = IFNULL(CompanyId, p.CompanyId), p.IsShared = IFNULL(IsShared, 0), p.IsAndroid = IFNULL(IsAndroid, 0),
      p.PdfPlaylistId = PdfPlaylistId, p.Transition = Transition, p.FitToVideoSize = IFNULL(FitToVideoSize, 0),
      p.IsTouchAllowed = IFNULL(IsTouchAllowed, 0) WHERE p.Id = Id;
  ELSE
    INSERT INTO _Playlists (PlaylistTitle, PlaylistDescription, IsActive, IsRepeated, MachinePhysicalAddress, UserId, CompanyId, IsShared,
      IsAndroid, PdfPlaylistId, Transition, FitToVideoSize, IsTouchAllowed)
    VALUES (PlaylistTitle, PlaylistDescription, IFNULL(IsActive, 0), IFNULL(IsRepeated, 0), MachinePhysicalAddress, UserId,
      IFNULL(CompanyId, (SELECT u.CompanyId FROM `User` u WHERE u.Id = UserId)), IFNULL(IsShared, 0), IFNULL(IsAndroid, 0), PdfPlaylistId,
      Transition, IFNULL(FitToVideoSize, 0), IFNULL(IsTouchAllowed, 0));
    SET v = LAST_INSERT_ID();
  END IF;
  SELECT p.Id FROM _Playlists p WHERE p.Id = v;
END$$
CREATE OR REPLACE PROCEDURE delete_Playlist_by_user(IN UserId VARCHAR(128))
BEGIN
  SELECT up.UserId FROM _UserPlaylists up JOIN _Playlists p ON p.Id = up.PlaylistId WHERE p.UserId = UserId AND up.UserId <> UserId
  UNION SELECT s.ConsumerId FROM _AllPlaylistsShared s WHERE s.CreatorId = UserId;
  DELETE p FROM _Playlists p WHERE p.UserId = UserId;
END$$
CREATE OR REPLACE PROCEDURE usp_Check_User_for_Playlist_Permission(IN UserId VARCHAR(128), IN PlaylistId INT)
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM _Playlists p WHERE p.Id = PlaylistId AND (p.UserId = UserId
    OR EXISTS (SELECT 1 FROM _UserPlaylists up WHERE up.PlaylistId = p.Id AND up.UserId = UserId)
    OR EXISTS (SELECT 1 FROM _AllPlaylistsShared s WHERE s.CreatorId = p.UserId AND s.ConsumerId = UserId)));
  SELECT r AS HasPermission;
END$$
CREATE OR REPLACE PROCEDURE usp_Relation_Select_UserPlaylists(IN UserId VARCHAR(128), IN PlaylistId INT)
  SELECT up.UserId, up.PlaylistId FROM _UserPlaylists up WHERE (UserId IS NULL OR up.UserId = UserId) AND (PlaylistId IS NULL OR up.PlaylistId = PlaylistId)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Set_UserPlaylists(IN UserId VARCHAR(128), IN PlaylistId INT)
  INSERT IGNORE INTO _UserPlaylists (UserId, PlaylistId) VALUES (UserId, PlaylistId)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Remove_UserPlaylist(IN UserId VARCHAR(128), IN PlaylistId INT)
  DELETE up FROM _UserPlaylists up WHERE up.UserId = UserId AND up.PlaylistId = PlaylistId$$
CREATE OR REPLACE PROCEDURE usp_Share_PlaylistWithAllUsers(IN PlaylistId INT)
  INSERT IGNORE INTO _UserPlaylists (UserId, PlaylistId)
  SELECT u.Id, p.Id FROM _Playlists p LEFT JOIN `User` o ON o.Id = p.UserId
  JOIN `User` u ON u.CompanyId = COALESCE(p.CompanyId, o.CompanyId) AND NOT u.Id <=> p.UserId WHERE p.Id = PlaylistId$$
CREATE OR REPLACE PROCEDURE usp_Select_UsersIds_RelatedToPlaylist_SharingConsidered(IN PlaylistId INT, IN IncludeOwner BOOLEAN)
  SELECT p.UserId FROM _Playlists p WHERE p.Id = PlaylistId AND IFNULL(IncludeOwner, 0) AND p.UserId IS NOT NULL
  UNION SELECT up.UserId FROM _UserPlaylists up WHERE up.PlaylistId = PlaylistId
  UNION SELECT s.ConsumerId FROM _AllPlaylistsShared s JOIN _Playlists p ON p.UserId = s.CreatorId WHERE p.Id = PlaylistId$$
CREATE OR REPLACE PROCEDURE usp_Select_Users_RelatedToPlaylist_Sharing_Not_Considered(IN PlaylistId INT)
  SELECT u.* FROM _UserPlaylists up JOIN `User` u ON u.Id = up.UserId WHERE up.PlaylistId = PlaylistId$$
CREATE OR REPLACE PROCEDURE usp_Select_Playlists_Shared_Directories()
  SELECT DISTINCT l.Link FROM _PlaylistItemLinks l JOIN _PlaylistItems i ON i.Id = l.PlaylistItemId
  WHERE i.PlaylistItemType = 3 AND NOT l.IsFile AND l.Link IS NOT NULL AND l.Link <> ''$$
CREATE OR REPLACE PROCEDURE usp_Select_UserIdsAllPlaylistsShared(IN CreatorId VARCHAR(128), IN ConsumerId VARCHAR(128))
  SELECT IF(CreatorId IS NOT NULL, s.ConsumerId, s.CreatorId) AS UserId FROM _AllPlaylistsShared s
  WHERE (CreatorId IS NOT NULL AND s.CreatorId = CreatorId) OR (CreatorId IS NULL AND s.ConsumerId = ConsumerId)$$
CREATE OR REPLACE PROCEDURE usp_Set_UserIdsAllPlaylistsShared(IN CreatorId VARCHAR(128), IN ConsumerId VARCHAR(128))
  INSERT IGNORE INTO _AllPlaylistsShared (CreatorId, ConsumerId) VALUES (CreatorId, ConsumerId)$$
CREATE OR REPLACE PROCEDURE usp_Delete_UserIdsAllPlaylistsShared(IN CreatorId VARCHAR(128), IN ConsumerId VARCHAR(128))
  DELETE s FROM _AllPlaylistsShared s WHERE s.CreatorId = CreatorId AND s.ConsumerId = ConsumerId$$
CREATE OR REPLACE PROCEDURE usp_Delete_AllPlaylistsSharingsCreator(IN CreatorId VARCHAR(128))
  DELETE s FROM _AllPlaylistsShared s WHERE s.CreatorId = CreatorId$$

CREATE OR REPLACE PROCEDURE usp_Set_BordersSettings(IN Id INT, IN PlaylistItemId INT, IN Color VARCHAR(64), IN Size INT)
BEGIN
  IF EXISTS (SELECT 1 FROM _BordersSettings b WHERE b.PlaylistItemId = PlaylistItemId) THEN
    UPDATE _BordersSettings b SET b.Color = Color, b.Size = IFNULL(Size, 0) WHERE b.PlaylistItemId = PlaylistItemId;
  ELSE
    INSERT INTO _BordersSettings (PlaylistItemId, Color, Size) VALUES (PlaylistItemId, Color, IFNULL(Size, 0));
  END IF;
END$$
CREATE OR REPLACE PROCEDURE usp_Delete_BordersSetting_By_PlaylistItemId(IN PlaylistItemId INT)
  DELETE b FROM _BordersSettings b WHERE b.PlaylistItemId = PlaylistItemId$$
CREATE OR REPLACE PROCEDURE usp_Set_RssTickerSettings(IN Id INT, IN PlaylistItemId INT, IN Url TEXT, IN TextSize INT, IN ScrollSpeed INT,
  IN TextColor VARCHAR(64), IN BackgroundColor VARCHAR(64), IN MaxAge INT, IN IncludeTitle BOOLEAN, IN IncludeContent BOOLEAN,
  IN ScrollDirection INT, IN ShowClock BOOLEAN, IN ShowSeconds BOOLEAN, IN ClockFormat INT, IN ClockPosition INT, IN PositionY INT,
  IN FileId VARCHAR(64))
BEGIN
  DELETE r FROM _RssTickerSettings r WHERE r.PlaylistItemId = PlaylistItemId;
  INSERT INTO _RssTickerSettings (PlaylistItemId, Url, TextSize, ScrollSpeed, TextColor, BackgroundColor, MaxAge, IncludeTitle,
    IncludeContent, ScrollDirection, ShowClock, ShowSeconds, ClockFormat, ClockPosition, PositionY, FileId)
  VALUES (PlaylistItemId, Url, IFNULL(TextSize, 0), IFNULL(ScrollSpeed, 0), TextColor, BackgroundColor, IFNULL(MaxAge, 0),
    IFNULL(IncludeTitle, 0), IFNULL(IncludeContent, 0), IFNULL(ScrollDirection, 0), IFNULL(ShowClock, 0), IFNULL(ShowSeconds, 0),
    IFNULL(ClockFormat, 0), IFNULL(ClockPosition, 0), PositionY, FileId);
END$$
CREATE OR REPLACE PROCEDURE usp_Delete_RssTickerSetting_By_PlaylistItemId(IN PlaylistItemId INT)
  DELETE r FROM _RssTickerSettings r WHERE r.PlaylistItemId = PlaylistItemId$$

CREATE OR REPLACE PROCEDURE usp_Set_LegalConsent(IN Id INT, IN Title VARCHAR(512), IN `Text` LONGTEXT)
BEGIN
  IF EXISTS (SELECT 1 FROM _LegalConsents c WHERE c.Id = Id) THEN
    UPDATE _LegalConsents c SET c.Title = Title, c.Text = `Text` WHERE c.Id = Id;
  ELSE
    INSERT INTO _LegalConsents (Title, Text) VALUES (Title, `Text`);
  END IF;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_LegalConsent() SELECT c.* FROM _LegalConsents c ORDER BY c.Id DESC LIMIT 1$$

CREATE OR REPLACE PROCEDURE usp_Create_PdfPlaylist(IN Title VARCHAR(512), IN FileId VARCHAR(64), IN Path TEXT, IN UserId VARCHAR(128),
  IN MachinePhysicalAddress VARCHAR(64), IN Material VARCHAR(256), IN Cell VARCHAR(256))
BEGIN
  INSERT INTO _PdfPlaylists (Title, FileId, Path, UserId, MachinePhysicalAddress, Material, Cell)
  VALUES (Title, FileId, Path, UserId, MachinePhysicalAddress, Material, Cell);
  SELECT pp.* FROM _PdfPlaylists pp WHERE pp.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Delete_PdfPlaylist(IN Id INT) DELETE pp FROM _PdfPlaylists pp WHERE pp.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_Select_PdfPlaylists_By_UserId(IN UserId VARCHAR(128))
  SELECT pp.* FROM _PdfPlaylists pp WHERE pp.UserId = UserId ORDER BY pp.DateCreated DESC, pp.Id DESC$$
CREATE OR REPLACE PROCEDURE usp_Select_PdfPlaylist(IN Id INT) SELECT pp.* FROM _PdfPlaylists pp WHERE pp.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_Update_PdfPlaylist(IN Id INT, IN Title VARCHAR(512), IN Path TEXT)
BEGIN
  UPDATE _PdfPlaylists pp SET pp.Title = Title, pp.Path = Path WHERE pp.Id = Id;
  SELECT pp.* FROM _PdfPlaylists pp WHERE pp.Id = Id;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Recent_Pdf_Files(IN UserId VARCHAR(128))
  SELECT f.* FROM _Files f WHERE f.UserId = UserId AND (f.FileName LIKE '%.pdf' OR f.Title LIKE '%.pdf')
  ORDER BY COALESCE(f.DateUpdated, f.DateCreated) DESC LIMIT 10$$
CREATE OR REPLACE PROCEDURE usp_Update_PdfAssigner_Settings(IN ServerUrl TEXT, IN Username VARCHAR(256), IN Password TEXT, IN DownloadPath TEXT)
  INSERT INTO _PdfAssignerSettings (Id, ServerUrl, Username, Password, DownloadPath) VALUES (1, ServerUrl, Username, Password, DownloadPath)
  ON DUPLICATE KEY UPDATE ServerUrl = ServerUrl, Username = Username, Password = Password, DownloadPath = DownloadPath$$
CREATE OR REPLACE PROCEDURE usp_Get_PdfAssigner_Settings()
  SELECT s.ServerUrl, s.Username, s.Password, s.DownloadPath AS DownloadFilePath FROM _PdfAssignerSettings s WHERE s.Id = 1$$

CREATE OR REPLACE PROCEDURE zl_Select_Presets(IN PresetId INT, IN Address VARCHAR(64))
  SELECT CAST(pr.Id AS CHAR) AS Id, pr.Title, pr.MachinePhysicalAddress, pr.Quality, g.*, la.*, wm.*, lc.*, ao.*
  FROM _Presets pr JOIN _MonitorGroups g ON g.PresetId = pr.Id
  LEFT JOIN _LockedAreas la ON la.WallId = g.Id
  JOIN _WallMonitors wm ON wm.MonitorGroupId = g.Id
  LEFT JOIN _LockedCoordinates lc ON lc.MonitorGroupId = wm.MonitorGroupId AND lc.MonitorHandler = wm.MonitorHandler
  LEFT JOIN _ArtisticOwnSizes ao ON ao.MonitorGroupId = wm.MonitorGroupId AND ao.MonitorHandler = wm.MonitorHandler
  WHERE (PresetId IS NULL OR pr.Id = PresetId) AND (Address IS NULL OR pr.MachinePhysicalAddress = Address)
  ORDER BY pr.Id, g.Id, wm.MonitorIndex, wm.MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Select_Preset_By_Id(IN Id INT) CALL zl_Select_Presets(IFNULL(Id, -1), NULL)$$
CREATE OR REPLACE PROCEDURE usp_Select_Presets_By_Physical_Address(IN MachinePhysicalAddress VARCHAR(64))
  CALL zl_Select_Presets(NULL, IFNULL(MachinePhysicalAddress, ''))$$
CREATE OR REPLACE PROCEDURE usp_Create_Preset(IN Title VARCHAR(256), IN MachinePhysicalAddress VARCHAR(64), IN Quality DOUBLE)
BEGIN
  INSERT INTO _Presets (Title, MachinePhysicalAddress, Quality) VALUES (Title, MachinePhysicalAddress, IFNULL(Quality, 0));
  SELECT pr.Id FROM _Presets pr WHERE pr.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Delete_Preset(IN Id INT) DELETE pr FROM _Presets pr WHERE pr.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_Update_Preset_Title(IN Id INT, IN Title VARCHAR(256)) UPDATE _Presets pr SET pr.Title = Title WHERE pr.Id = Id$$
CREATE OR REPLACE PROCEDURE usp_Create_Extended_Group(IN PresetId INT, IN MonitorGroupType INT)
BEGIN
  INSERT INTO _MonitorGroups (PresetId, MonitorGroupType) VALUES (PresetId, MonitorGroupType);
  SELECT g.Id FROM _MonitorGroups g WHERE g.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Create_Mirror_Group(IN PresetId INT, IN MonitorGroupType INT, IN GroupId INT, IN WallIndex INT, IN Title VARCHAR(256),
  IN ResolutionWidth INT, IN ResolutionHeight INT, IN Width INT, IN Height INT, IN IsInit BOOLEAN)
BEGIN
  INSERT INTO _MonitorGroups (PresetId, MonitorGroupType, GroupId, WallIndex, Title, ResolutionWidth, ResolutionHeight, Width, Height, IsInit)
  VALUES (PresetId, MonitorGroupType, GroupId, WallIndex, Title, ResolutionWidth, ResolutionHeight, Width, Height, IsInit);
  SELECT g.Id FROM _MonitorGroups g WHERE g.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Create_Wall(IN PresetId INT, IN MonitorGroupType INT, IN GroupId INT, IN WallIndex INT, IN Title VARCHAR(256),
  IN ResolutionWidth INT, IN ResolutionHeight INT, IN Width INT, IN Height INT, IN IsInit BOOLEAN, IN `Rows` INT, IN `Columns` INT,
  IN IsAligned BOOLEAN, IN IsGridVisible BOOLEAN, IN IsSizeLocked BOOLEAN, IN IsCalibrated BOOLEAN, IN BeselCorrectionWidth INT,
  IN BeselCorrectionHeight INT, IN Zoom DOUBLE)
BEGIN
  INSERT INTO _MonitorGroups (PresetId, MonitorGroupType, GroupId, WallIndex, Title, ResolutionWidth, ResolutionHeight, Width, Height, IsInit,
    `Rows`, `Columns`, IsAligned, IsGridVisible, IsSizeLocked, IsCalibrated, BeselCorrectionWidth, BeselCorrectionHeight, Zoom)
  VALUES (PresetId, MonitorGroupType, GroupId, WallIndex, Title, ResolutionWidth, ResolutionHeight, Width, Height, IsInit,
    `Rows`, `Columns`, IsAligned, IFNULL(IsGridVisible, 0), IFNULL(IsSizeLocked, 0), IsCalibrated, BeselCorrectionWidth, BeselCorrectionHeight, Zoom);
  SELECT g.Id FROM _MonitorGroups g WHERE g.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Create_Locked_Area(IN WallId INT, IN TopPoint DOUBLE, IN BottomPoint DOUBLE, IN LeftPoint DOUBLE, IN RightPoint DOUBLE)
  REPLACE INTO _LockedAreas (WallId, TopPoint, LeftPoint, RightPoint, BottomPoint) VALUES (WallId, TopPoint, LeftPoint, RightPoint, BottomPoint)$$
CREATE OR REPLACE PROCEDURE usp_Create_Wall_Monitor(IN MonitorHandler VARCHAR(128), IN MonitorGroupId INT, IN WallIndex INT, IN ClientIP VARCHAR(64),
  IN DisplayText VARCHAR(256), IN ScreenName VARCHAR(256), IN MonitorIndex INT, IN `Row` INT, IN `Column` INT, IN Height INT, IN Width INT,
  IN LeftPosition INT, IN TopPosition INT, IN Angle INT, IN CompressionQuality INT, IN CompressionSubSampling INT, IN Brightness INT,
  IN Contrast INT, IN IsActive BOOLEAN, IN FunctionType INT, IN IdMappingValue VARCHAR(256), IN GroupId INT, IN IsRotated BOOLEAN)
  REPLACE INTO _WallMonitors (MonitorHandler, MonitorGroupId, WallIndex, DisplayText, ClientIP, ScreenName, MonitorIndex, `Row`, `Column`,
    Width, Height, LeftPosition, TopPosition, Angle, CompressionQuality, CompressionSubSampling, Brightness, Contrast, IsActive, IsRotated,
    GroupId, IdMappingValue, FunctionType)
  VALUES (MonitorHandler, MonitorGroupId, WallIndex, DisplayText, ClientIP, ScreenName, MonitorIndex, `Row`, `Column`, Width, Height,
    LeftPosition, TopPosition, Angle, CompressionQuality, CompressionSubSampling, Brightness, Contrast, IFNULL(IsActive, 0), IFNULL(IsRotated, 0),
    GroupId, IdMappingValue, IFNULL(FunctionType, 0))$$
CREATE OR REPLACE PROCEDURE usp_Create_Locked_Coordinates(IN MonitorHandler VARCHAR(128), IN MonitorGroupId INT, IN TopPoint DOUBLE, IN LeftPoint DOUBLE)
  REPLACE INTO _LockedCoordinates (MonitorHandler, MonitorGroupId, TopPoint, LeftPoint) VALUES (MonitorHandler, MonitorGroupId, TopPoint, LeftPoint)$$
CREATE OR REPLACE PROCEDURE usp_Create_Artistic_Own_Size(IN MonitorHandler VARCHAR(128), IN MonitorGroupId INT, IN Height INT, IN Width INT)
  REPLACE INTO _ArtisticOwnSizes (MonitorHandler, MonitorGroupId, Width, Height) VALUES (MonitorHandler, MonitorGroupId, Width, Height)$$

CREATE OR REPLACE PROCEDURE usp_Set_PlaylistItem(IN Id INT, IN ParentItemId INT, IN PlaylistId INT, IN PlaylistItemType INT, IN PlaylistItemTitle VARCHAR(512),
  IN OpenInFullScreen BOOLEAN, IN SkipIfNoInternet BOOLEAN, IN IncognitoMode BOOLEAN, IN LayoutSplitViewType INT, IN `Order` INT, IN IsMuted BOOLEAN,
  IN PdfScrollEnabled BOOLEAN, IN SecondsToScrollPdfPage INT, IN IsContentStretched BOOLEAN, IN LauncherId INT, IN Duration TIME,
  IN CustomParameters TEXT, IN Position INT, IN LocalLauncher TEXT, IN IsLocal BOOLEAN, IN PlaylistFileName TEXT, IN ExactVideoDuration TIME,
  IN PdfPageDuration TIME, IN FolderItemDuration TIME, IN UseExactFolderDuration BOOLEAN, IN IsTouchAllowed BOOLEAN, IN IsLead BOOLEAN, IN Theme INT)
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _PlaylistItems i WHERE i.Id = Id) THEN
    UPDATE _PlaylistItems i SET i.ParentItemId = ParentItemId, i.PlaylistId = PlaylistId, i.PlaylistItemType = IFNULL(PlaylistItemType, 1),
      i.PlaylistItemTitle = PlaylistItemTitle, i.OpenInFullScreen = IFNULL(OpenInFullScreen, 0), i.SkipIfNoInternet = IFNULL(SkipIfNoInternet, 0),
      i.IncognitoMode = IFNULL(IncognitoMode, 0), i.LayoutSplitViewType = IFNULL(LayoutSplitViewType, 0), i.`Order` = IFNULL(`Order`, 0),
      i.IsMuted = IFNULL(IsMuted, 0), i.PdfScrollEnabled = IFNULL(PdfScrollEnabled, 0), i.SecondsToScrollPdfPage = SecondsToScrollPdfPage,
      i.IsContentStretched = IFNULL(IsContentStretched, 0), i.LauncherId = LauncherId, i.Duration = Duration, i.CustomParameters = CustomParameters,
      i.Position = IFNULL(Position, 0), i.LocalLauncher = LocalLauncher, i.IsLocal = IFNULL(IsLocal, 0), i.PlaylistFileName = PlaylistFileName,
      i.ExactVideoDuration = ExactVideoDuration, i.PdfPageDuration = PdfPageDuration, i.FolderItemDuration = FolderItemDuration,
      i.UseExactFolderDuration = IFNULL(UseExactFolderDuration, 0), i.IsTouchAllowed = IFNULL(IsTouchAllowed, 0), i.IsLead = IFNULL(IsLead, 0),
      i.Theme = IFNULL(Theme, 0) WHERE i.Id = Id;
  ELSE
    INSERT INTO _PlaylistItems (ParentItemId, PlaylistId, PlaylistItemType, PlaylistItemTitle, OpenInFullScreen, SkipIfNoInternet, IncognitoMode,
      LayoutSplitViewType, `Order`, IsMuted, PdfScrollEnabled, SecondsToScrollPdfPage, IsContentStretched, LauncherId, Duration, CustomParameters,
      Position, LocalLauncher, IsLocal, PlaylistFileName, ExactVideoDuration, PdfPageDuration, FolderItemDuration, UseExactFolderDuration,
      IsTouchAllowed, IsLead, Theme)
    VALUES (ParentItemId, PlaylistId, IFNULL(PlaylistItemType, 1), PlaylistItemTitle, IFNULL(OpenInFullScreen, 0), IFNULL(SkipIfNoInternet, 0),
      IFNULL(IncognitoMode, 0), IFNULL(LayoutSplitViewType, 0), IFNULL(`Order`, 0), IFNULL(IsMuted, 0), IFNULL(PdfScrollEnabled, 0),
      SecondsToScrollPdfPage, IFNULL(IsContentStretched, 0), LauncherId, Duration, CustomParameters, IFNULL(Position, 0), LocalLauncher,
      IFNULL(IsLocal, 0), PlaylistFileName, ExactVideoDuration, PdfPageDuration, FolderItemDuration, IFNULL(UseExactFolderDuration, 0),
      IFNULL(IsTouchAllowed, 0), IFNULL(IsLead, 0), IFNULL(Theme, 0));
    SET v = LAST_INSERT_ID();
  END IF;
  SELECT i.Id FROM _PlaylistItems i WHERE i.Id = v;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_PlaylistItem(IN Id INT)
  SELECT i.*, l.*, f.*, il.* FROM _PlaylistItems i
  LEFT JOIN _PlaylistItemLinks l ON l.PlaylistItemId = i.Id
  LEFT JOIN _Files f ON f.Id = l.FileId
  LEFT JOIN _InnerItemLinks il ON il.PlaylistItemLinkId = l.Id
  WHERE i.Id = Id ORDER BY l.Id, il.Id$$
CREATE OR REPLACE PROCEDURE usp_Set_PlaylistItemLink(IN Id INT, IN PlaylistItemId INT, IN Link TEXT, IN IsFile BOOLEAN, IN FileId VARCHAR(64),
  IN ZoomLevel INT, IN FitToScreen BOOLEAN, IN PdfStartPage INT, IN Duration TIME, IN RefreshInterval TIME, IN InnerItemDuration TIME)
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _PlaylistItemLinks l WHERE l.Id = Id) THEN
    UPDATE _PlaylistItemLinks l SET l.PlaylistItemId = PlaylistItemId, l.Link = Link, l.IsFile = IFNULL(IsFile, 0), l.FileId = FileId,
      l.ZoomLevel = IFNULL(ZoomLevel, 100), l.FitToScreen = IFNULL(FitToScreen, 0), l.PdfStartPage = PdfStartPage, l.Duration = Duration,
      l.RefreshInterval = RefreshInterval, l.InnerItemDuration = InnerItemDuration WHERE l.Id = Id;
  ELSE
    INSERT INTO _PlaylistItemLinks (PlaylistItemId, Link, IsFile, FileId, ZoomLevel, FitToScreen, PdfStartPage, Duration, RefreshInterval, InnerItemDuration)
    VALUES (PlaylistItemId, Link, IFNULL(IsFile, 0), FileId, IFNULL(ZoomLevel, 100), IFNULL(FitToScreen, 0), PdfStartPage, Duration, RefreshInterval,
      InnerItemDuration);
    SET v = LAST_INSERT_ID();
  END IF;
  SELECT l.*, il.* FROM _PlaylistItemLinks l LEFT JOIN _InnerItemLinks il ON il.PlaylistItemLinkId = l.Id WHERE l.Id = v ORDER BY il.Id;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_InnerItemLink(IN Id INT, IN PlaylistItemLinkId INT, IN Link TEXT, IN ZoomLevel INT)
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _InnerItemLinks il WHERE il.Id = Id) THEN
    UPDATE _InnerItemLinks il SET il.PlaylistItemLinkId = PlaylistItemLinkId, il.Link = Link, il.ZoomLevel = IFNULL(ZoomLevel, 100) WHERE il.Id = Id;
  ELSE
    INSERT INTO _InnerItemLinks (PlaylistItemLinkId, Link, ZoomLevel) VALUES (PlaylistItemLinkId, Link, IFNULL(ZoomLevel, 100));
    SET v = LAST_INSERT_ID();
  END IF;
  SELECT il.* FROM _InnerItemLinks il WHERE il.Id = v;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_TimerConfig(IN Id INT, IN PlaylistItemId INT, IN TimerType INT, IN TimerInterval TIME)
BEGIN
  DELETE tc FROM _TimerConfigs tc WHERE tc.PlaylistItemId = PlaylistItemId;
  INSERT INTO _TimerConfigs (PlaylistItemId, TimerType, TimerInterval) VALUES (PlaylistItemId, IFNULL(TimerType, 0), IFNULL(TimerInterval, '00:00:00'));
  SELECT tc.* FROM _TimerConfigs tc WHERE tc.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Delete_TimerConfig_By_PlaylistItemId(IN PlaylistItemId INT)
  DELETE tc FROM _TimerConfigs tc WHERE tc.PlaylistItemId = PlaylistItemId$$

CREATE OR REPLACE PROCEDURE usp_Set_Schedule(IN Id INT, IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN PlaylistId INT,
  IN ScheduleType INT, IN `On` BOOLEAN, IN StartTime TIME, IN EndTime TIME, IN AllDay BOOLEAN, IN Monday BOOLEAN, IN Tuesday BOOLEAN,
  IN Wednesday BOOLEAN, IN Thursday BOOLEAN, IN Friday BOOLEAN, IN Saturday BOOLEAN, IN Sunday BOOLEAN, IN StartDate DATETIME, IN EndDate DATETIME,
  IN ScheduleStatus INT)
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _Schedules s WHERE s.Id = Id) THEN
    UPDATE _Schedules s SET s.MonitorHandler = MonitorHandler, s.MachinePhysicalAddress = MachinePhysicalAddress, s.PlaylistId = PlaylistId,
      s.ScheduleType = IFNULL(ScheduleType, 0), s.`On` = IFNULL(`On`, 1), s.StartTime = StartTime, s.EndTime = EndTime, s.AllDay = IFNULL(AllDay, 0),
      s.Monday = IFNULL(Monday, 0), s.Tuesday = IFNULL(Tuesday, 0), s.Wednesday = IFNULL(Wednesday, 0), s.Thursday = IFNULL(Thursday, 0),
      s.Friday = IFNULL(Friday, 0), s.Saturday = IFNULL(Saturday, 0), s.Sunday = IFNULL(Sunday, 0), s.StartDate = StartDate, s.EndDate = EndDate,
      s.ScheduleStatus = IFNULL(ScheduleStatus, 0) WHERE s.Id = Id;
  ELSE
    INSERT INTO _Schedules (MonitorHandler, MachinePhysicalAddress, PlaylistId, ScheduleType, `On`, StartTime, EndTime, AllDay, Monday, Tuesday,
      Wednesday, Thursday, Friday, Saturday, Sunday, StartDate, EndDate, ScheduleStatus)
    VALUES (MonitorHandler, MachinePhysicalAddress, PlaylistId, IFNULL(ScheduleType, 0), IFNULL(`On`, 1), StartTime, EndTime, IFNULL(AllDay, 0),
      IFNULL(Monday, 0), IFNULL(Tuesday, 0), IFNULL(Wednesday, 0), IFNULL(Thursday, 0), IFNULL(Friday, 0), IFNULL(Saturday, 0), IFNULL(Sunday, 0),
      StartDate, EndDate, IFNULL(ScheduleStatus, 0));
    SET v = LAST_INSERT_ID();
  END IF;
  SELECT s.* FROM _Schedules s WHERE s.Id = v;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Schedules(IN Id INT, IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64), IN IncludeInactive BOOLEAN)
  SELECT s.* FROM _Schedules s
  WHERE (Id IS NULL OR s.Id = Id) AND (MonitorHandler IS NULL OR s.MonitorHandler = MonitorHandler)
    AND (MachinePhysicalAddress IS NULL OR s.MachinePhysicalAddress = MachinePhysicalAddress) AND (IFNULL(IncludeInactive, 1) OR s.`On`)
  ORDER BY s.Id$$
CREATE OR REPLACE PROCEDURE usp_Select_Schedules_By_Datetime(IN `Date` DATETIME, IN MonitorHandler VARCHAR(128), IN MachinePhysicalAddress VARCHAR(64),
  IN IncludeInactive BOOLEAN, IN OnlyCurrent BOOLEAN)
  SELECT s.* FROM _Schedules s
  WHERE (MonitorHandler IS NULL OR s.MonitorHandler = MonitorHandler) AND (MachinePhysicalAddress IS NULL OR s.MachinePhysicalAddress = MachinePhysicalAddress)
    AND (IFNULL(IncludeInactive, 1) OR s.`On`)
    AND (s.StartDate IS NULL OR DATE(s.StartDate) <= DATE(`Date`)) AND (s.EndDate IS NULL OR DATE(s.EndDate) >= DATE(`Date`))
    AND (s.StartDate IS NOT NULL OR s.ScheduleType = 1 OR ELT(DAYOFWEEK(`Date`), s.Sunday, s.Monday, s.Tuesday, s.Wednesday, s.Thursday, s.Friday, s.Saturday))
    AND (NOT IFNULL(OnlyCurrent, 0) OR s.AllDay OR TIME(`Date`) BETWEEN s.StartTime AND s.EndTime)
  ORDER BY s.StartTime, s.Id$$
CREATE OR REPLACE PROCEDURE usp_Update_Schedule_On(IN Id INT, IN `On` BOOLEAN) UPDATE _Schedules s SET s.`On` = `On` WHERE s.Id = Id$$

CREATE OR REPLACE PROCEDURE usp_Check_User_Is_Admin(IN UserId VARCHAR(128))
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM UserRole ur JOIN `Role` ro ON ro.Id = ur.RoleId WHERE ur.UserId = UserId AND ro.Name = 'Administrator');
  SELECT r AS IsAdmin;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_Users_By_Role(IN RoleId INT, IN CompanyId INT, IN OnlyActive BOOLEAN)
  SELECT u.Id FROM `User` u JOIN UserRole ur ON ur.UserId = u.Id JOIN `Role` ro ON ro.Id = ur.RoleId
  WHERE (ro.Id = CAST(RoleId AS CHAR) OR ro.Name = ELT(RoleId, 'Administrator', 'Editor', 'Category Manager'))
    AND (CompanyId IS NULL OR u.CompanyId = CompanyId) AND (NOT IFNULL(OnlyActive, 0) OR u.IsActive)
  ORDER BY u.DateRegistered, u.Id$$
CREATE OR REPLACE PROCEDURE usp_Select_Users_Roles(IN UserIds LONGTEXT)
  SELECT ur.UserId, ur.RoleId, ro.Name AS RoleName FROM UserRole ur JOIN `Role` ro ON ro.Id = ur.RoleId
  WHERE FIND_IN_SET(ur.UserId, fn_IdList(UserIds))$$
CREATE OR REPLACE PROCEDURE usp_Select_Company_By_User(IN UserId VARCHAR(128)) SELECT u.CompanyId FROM `User` u WHERE u.Id = UserId$$
CREATE OR REPLACE PROCEDURE usp_Check_User_For_Relogin(IN UserId VARCHAR(128), IN `DateTime` DATETIME)
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM `User` u WHERE u.Id = UserId AND u.LastReloginAffectingUpdate > `DateTime`);
  SELECT r AS MustRelogin;
END$$
CREATE OR REPLACE PROCEDURE usp_Set_User_Force_Relogin(IN UserId VARCHAR(128))
  UPDATE `User` u SET u.LastReloginAffectingUpdate = UTC_TIMESTAMP() WHERE u.Id = UserId$$
CREATE OR REPLACE PROCEDURE usp_Set_User_LegalConsent_Accepted(IN UserId VARCHAR(128))
  UPDATE `User` u SET u.IsLegalConsentAccepted = 1 WHERE u.Id = UserId$$
CREATE OR REPLACE PROCEDURE usp_Create_User_ApiToken(IN UserId VARCHAR(128), IN Name VARCHAR(256), IN ApiTokenHash VARCHAR(512))
BEGIN
  INSERT INTO _UserApiTokens (UserId, Name, ApiTokenHash) VALUES (UserId, Name, ApiTokenHash);
  SELECT t.* FROM _UserApiTokens t WHERE t.Id = LAST_INSERT_ID();
END$$
CREATE OR REPLACE PROCEDURE usp_Select_User_ApiTokens(IN Id INT, IN UserId VARCHAR(128))
  SELECT t.* FROM _UserApiTokens t WHERE (Id IS NULL OR t.Id = Id) AND (UserId IS NULL OR t.UserId = UserId) ORDER BY t.Id$$
CREATE OR REPLACE PROCEDURE usp_Delete_User_ApiToken(IN Id INT) DELETE t FROM _UserApiTokens t WHERE t.Id = Id$$

CREATE OR REPLACE PROCEDURE usp_Set_DeviceCategory(IN Id INT, IN Name VARCHAR(256), IN Description TEXT, IN Color VARCHAR(64))
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _DeviceCategories dc WHERE dc.Id = Id) THEN
    UPDATE _DeviceCategories dc SET dc.Name = Name, dc.Description = Description, dc.Color = Color WHERE dc.Id = Id;
  ELSE
    INSERT INTO _DeviceCategories (Name, Description, Color) VALUES (Name, Description, Color);
    SET v = LAST_INSERT_ID();
  END IF;
  SELECT dc.* FROM _DeviceCategories dc WHERE dc.Id = v;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_DeviceCategories(IN Id INT, IN UserId VARCHAR(128))
  SELECT dc.* FROM _DeviceCategories dc WHERE (Id IS NULL OR dc.Id = Id)
    AND (UserId IS NULL OR EXISTS (SELECT 1 FROM _UserDeviceCategories ud WHERE ud.CategoryId = dc.Id AND ud.UserId = UserId))
  ORDER BY dc.Name, dc.Id$$
CREATE OR REPLACE PROCEDURE usp_Relation_Select_UserDeviceCategories(IN UserId VARCHAR(128), IN CategoryId INT)
  SELECT ud.UserId, ud.CategoryId FROM _UserDeviceCategories ud
  WHERE (UserId IS NULL OR ud.UserId = UserId) AND (CategoryId IS NULL OR ud.CategoryId = CategoryId)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Set_UserDeviceCategory(IN UserId VARCHAR(128), IN CategoryId INT)
  INSERT IGNORE INTO _UserDeviceCategories (UserId, CategoryId) VALUES (UserId, CategoryId)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Remove_UserDeviceCategory(IN UserId VARCHAR(128), IN CategoryId INT)
  DELETE ud FROM _UserDeviceCategories ud WHERE ud.UserId = UserId AND ud.CategoryId = CategoryId$$
CREATE OR REPLACE PROCEDURE usp_Check_User_for_DeviceCategory_Permission(IN UserId VARCHAR(128), IN CategoryId INT)
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM _UserDeviceCategories ud WHERE ud.UserId = UserId AND ud.CategoryId = CategoryId);
  SELECT r AS HasPermission;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_UsersIds_RelatedToDeviceCategory(IN CategoryId INT)
  SELECT ud.UserId FROM _UserDeviceCategories ud WHERE ud.CategoryId = CategoryId$$
CREATE OR REPLACE PROCEDURE usp_Select_UsersIds_RelatedToUserDeviceCategories(IN UserId VARCHAR(128))
  SELECT DISTINCT o.UserId FROM _UserDeviceCategories ud JOIN _UserDeviceCategories o ON o.CategoryId = ud.CategoryId WHERE ud.UserId = UserId$$

CREATE OR REPLACE PROCEDURE usp_Set_MonitorTag(IN Id INT, IN Title VARCHAR(256), IN Description TEXT, IN Color VARCHAR(64), IN IsShared BOOLEAN,
  IN CreatorUserId VARCHAR(128), IN IdAssignedPdfPlaylist INT, IN StartDelay INT)
BEGIN
  DECLARE v INT DEFAULT Id;
  IF EXISTS (SELECT 1 FROM _MonitorTags t WHERE t.Id = Id) THEN
    UPDATE _MonitorTags t SET t.Title = Title, t.Description = Description, t.Color = Color, t.IsShared = IFNULL(IsShared, 0),
      t.CreatorUserId = IFNULL(CreatorUserId, t.CreatorUserId), t.IdAssignedPdfPlaylist = IFNULL(IdAssignedPdfPlaylist, t.IdAssignedPdfPlaylist),
      t.StartDelay = IFNULL(StartDelay, t.StartDelay) WHERE t.Id = Id;
  ELSE
    INSERT INTO _MonitorTags (Title, Description, Color, IsShared, CreatorUserId, IdAssignedPdfPlaylist, StartDelay)
    VALUES (Title, Description, Color, IFNULL(IsShared, 0), CreatorUserId, IdAssignedPdfPlaylist, StartDelay);
    SET v = LAST_INSERT_ID();
  END IF;
  SELECT t.Id FROM _MonitorTags t WHERE t.Id = v;
END$$
CREATE OR REPLACE PROCEDURE usp_Select_MonitorTags(IN Id INT, IN UserId VARCHAR(128), IN UserOwnedEnabled BOOLEAN, IN UserSharedEnabled BOOLEAN)
  SELECT t.* FROM _MonitorTags t
  WHERE (Id IS NULL OR t.Id = Id)
    AND (UserId IS NULL OR (IFNULL(UserOwnedEnabled, 1) AND t.CreatorUserId = UserId)
      OR (IFNULL(UserSharedEnabled, 1) AND NOT t.CreatorUserId <=> UserId
        AND EXISTS (SELECT 1 FROM _UserMonitorTags ut WHERE ut.MonitorTagId = t.Id AND ut.UserId = UserId)))
  ORDER BY t.Title, t.Id$$
CREATE OR REPLACE PROCEDURE usp_BulkSelect_MonitorTags(IN UserIds LONGTEXT, IN UserOwnedEnabled BOOLEAN, IN UserSharedEnabled BOOLEAN)
  SELECT t.* FROM _MonitorTags t
  WHERE (IFNULL(UserOwnedEnabled, 0) AND FIND_IN_SET(t.CreatorUserId, fn_IdList(UserIds)))
     OR (IFNULL(UserSharedEnabled, 0) AND EXISTS (SELECT 1 FROM _UserMonitorTags ut WHERE ut.MonitorTagId = t.Id AND FIND_IN_SET(ut.UserId, fn_IdList(UserIds))))
  ORDER BY t.Id$$
CREATE OR REPLACE PROCEDURE usp_Select_MonitorTags_By_MonitorKey(IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
  SELECT t.* FROM _MonitorTags t JOIN _MonitorTagMonitors tm ON tm.MonitorTagId = t.Id
  WHERE tm.MachinePhysicalAddress = MachinePhysicalAddress AND tm.MonitorHandler = MonitorHandler ORDER BY t.Id$$
CREATE OR REPLACE PROCEDURE usp_Select_MonitorKeys_By_MonitorTagId(IN MonitorTagId INT)
  SELECT tm.MachinePhysicalAddress, tm.MonitorHandler FROM _MonitorTagMonitors tm WHERE tm.MonitorTagId = MonitorTagId
  ORDER BY tm.MachinePhysicalAddress, tm.MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Check_MonitorTag_Exists(IN Id INT)
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM _MonitorTags t WHERE t.Id = Id);
  SELECT r AS MonitorTagExists;
END$$
CREATE OR REPLACE PROCEDURE usp_Check_User_for_MonitorTag_Permission(IN MonitorTagId INT, IN UserId VARCHAR(128))
BEGIN
  DECLARE r BOOLEAN DEFAULT EXISTS (SELECT 1 FROM _MonitorTags t WHERE t.Id = MonitorTagId AND (t.CreatorUserId = UserId
    OR EXISTS (SELECT 1 FROM _UserMonitorTags ut WHERE ut.MonitorTagId = t.Id AND ut.UserId = UserId)));
  SELECT r AS HasPermission;
END$$
CREATE OR REPLACE PROCEDURE usp_Relation_Set_MonitorTagMonitor(IN MonitorTagId INT, IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
  INSERT IGNORE INTO _MonitorTagMonitors (MonitorTagId, MonitorHandler, MachinePhysicalAddress) VALUES (MonitorTagId, MonitorHandler, MachinePhysicalAddress)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Remove_MonitorTagMonitor(IN MonitorTagId INT, IN MachinePhysicalAddress VARCHAR(64), IN MonitorHandler VARCHAR(128))
  DELETE tm FROM _MonitorTagMonitors tm
  WHERE tm.MonitorTagId = MonitorTagId AND tm.MachinePhysicalAddress = MachinePhysicalAddress AND tm.MonitorHandler = MonitorHandler$$
CREATE OR REPLACE PROCEDURE usp_Relation_Select_UserMonitorTags(IN UserId VARCHAR(128), IN MonitorTagId INT)
  SELECT ut.UserId, ut.MonitorTagId FROM _UserMonitorTags ut
  WHERE (UserId IS NULL OR ut.UserId = UserId) AND (MonitorTagId IS NULL OR ut.MonitorTagId = MonitorTagId)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Set_UserMonitorTag(IN UserId VARCHAR(128), IN MonitorTagId INT)
  INSERT IGNORE INTO _UserMonitorTags (UserId, MonitorTagId) VALUES (UserId, MonitorTagId)$$
CREATE OR REPLACE PROCEDURE usp_Relation_Remove_UserMonitorTag(IN UserId VARCHAR(128), IN MonitorTagId INT)
  DELETE ut FROM _UserMonitorTags ut WHERE ut.UserId = UserId AND ut.MonitorTagId = MonitorTagId$$
CREATE OR REPLACE PROCEDURE usp_Delete_UserMonitorTags(IN UserId VARCHAR(128), IN MonitorTagId INT)
  DELETE ut FROM _UserMonitorTags ut WHERE (UserId IS NULL OR ut.UserId = UserId) AND (MonitorTagId IS NULL OR ut.MonitorTagId = MonitorTagId)
    AND (UserId IS NOT NULL OR MonitorTagId IS NOT NULL)$$
CREATE OR REPLACE PROCEDURE usp_Share_MonitorTagWithAllUsers(IN MonitorTagId INT)
  INSERT IGNORE INTO _UserMonitorTags (UserId, MonitorTagId)
  SELECT u.Id, t.Id FROM _MonitorTags t JOIN `User` c ON c.Id = t.CreatorUserId JOIN `User` u ON u.CompanyId = c.CompanyId AND u.Id <> c.Id
  WHERE t.Id = MonitorTagId$$
CREATE OR REPLACE PROCEDURE usp_Select_UsersIds_RelatedToMonitorTag_SharingConsidered(IN MonitorTagId INT)
  SELECT t.CreatorUserId AS UserId FROM _MonitorTags t WHERE t.Id = MonitorTagId AND t.CreatorUserId IS NOT NULL
  UNION SELECT ut.UserId FROM _UserMonitorTags ut WHERE ut.MonitorTagId = MonitorTagId$$
CREATE OR REPLACE PROCEDURE usp_Select_Users_By_MonitorTag(IN MonitorTagId INT)
  SELECT u.* FROM _UserMonitorTags ut JOIN `User` u ON u.Id = ut.UserId WHERE ut.MonitorTagId = MonitorTagId ORDER BY u.UserName$$
CREATE OR REPLACE PROCEDURE usp_Update_MonitorTag_PdfPlaylist(IN MonitorTagId INT, IN IdAssignedPdfPlaylist INT)
  UPDATE _MonitorTags t SET t.IdAssignedPdfPlaylist = IdAssignedPdfPlaylist WHERE t.Id = MonitorTagId$$
CREATE OR REPLACE PROCEDURE usp_Update_MonitorTag_StartDelay(IN MonitorTagId INT, IN StartDelay INT)
  UPDATE _MonitorTags t SET t.StartDelay = StartDelay WHERE t.Id = MonitorTagId$$

DELIMITER ;
