/*
 * ApplicationUser extends the ASP.NET Identity user with names, registration date, language, a
 * company link, activity flags and a role-name collection. The small relation classes link a user
 * id to a location, a machine, a monitor or a playlist, and LauncherPath ties a path string to a
 * launcher id.
 */
using Zenlelin.Domain.Common;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Claims;

namespace Zenlelin.Domain.Entities
{
    public class UserLocation
    {
        public string UserId { get; set; }
        public string PhysicalAddress { get; set; }
    }

    public class UserMachineRelation
    {
        public string UserId { get; set; }
        public string MachinePhysicalAddress { get; set; }
    }

    /// <summary>
    /// Inherits UserId and MachinePhysicalAddress, so a monitor link is keyed by user, machine and
    /// monitor handler together.
    /// </summary>
    public class UserMonitorRelation : UserMachineRelation
    {
        public string MonitorHandler { get; set; }
    }

    public class UserPlaylistRelation
    {
        public string UserId { get; set; }
        public int PlaylistId { get; set; }
    }

    public class LauncherPath
    {
        public int Id { get; set; }
        public int LauncherId { get; set; }
        public string Path { get; set; }
    }

    public class ApplicationUser : IdentityUser
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateRegistered { get; set; }
        public string Language { get; set; }
        public int CompanyId { get; set; }
        public virtual Company Company { get; set; }
        /// <summary>
        /// The backing field is hidden from debugger variable views; the property below only reads
        /// and writes it and is null until set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _LastReloginAffectingUpdate = null;
        public DateTime? LastReloginAffectingUpdate { get => _LastReloginAffectingUpdate; set => _LastReloginAffectingUpdate = value; }
        /// <summary>
        /// New users start active and without main dashboard access.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public bool IsMainDashboardAllowed { get; set; } = false;
        [DatabaseIgnore]
        public virtual ICollection<String> RolesCollection { get; set; }
    }
}
