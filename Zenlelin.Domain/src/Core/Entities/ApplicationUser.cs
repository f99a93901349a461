/*
 * Extends the ASP.NET Identity user with name, registration and login dates, language, company
 * membership, password and e-mail policy flags, access rights, account status and legal-consent
 * state. The initializers give a new user remote-control and agent-disconnect access plus active,
 * enabled status, and leave every other boolean flag off.
 */
using System;
using System.Collections.Generic;

using Microsoft.AspNet.Identity.EntityFramework;

using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Entities
{
    public class ApplicationUser: IdentityUser
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime DateRegistered { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// CompanyId pairs with the virtual Company navigation property below, which stays null
        /// until assigned.
        /// </summary>
        public int CompanyId { get; set; }

        public virtual Company Company { get; set; }

        public bool ShouldConfirmEmail { get; set; } = false;

        public bool ShouldPasswordExpire { get; set; } = false;

        /// <summary>
        /// Non-nullable, so a user never given a value here holds DateTime.MinValue; the same holds
        /// for LastLoginDate and DateRegistered.
        /// </summary>
        public DateTime LastPasswordUpdateDate { get; set; }

        public DateTime LastLoginDate { get; set; }

        public bool HasAccessToRemoteControl { get; set; } = true;

        public bool HasAccessToDisconnectAgents { get; set; } = true;

        public bool IsActive { get; set; } = true;

        public bool IsMainDashboardAllowed { get; set; } = false;

        public AccountStatus AccountStatus { get; set; } = AccountStatus.Enabled;

        /// <summary>
        /// Nullable, unlike the other dates, so it can stay null.
        /// </summary>
        public DateTime? LastReloginAffectingUpdate { get; set; }

        public bool ShouldAcceptLegalConsent { get; set; }

        public bool IsLegalConsentAccepted { get; set; } = false;

        public string CreatorUserId { get; set; }

        /// <summary>
        /// RolesCollection and CreatedMonitorTags carry DatabaseIgnore and start null until
        /// assigned.
        /// </summary>
        [DatabaseIgnore]
        public virtual ICollection<string> RolesCollection { get; set; }

        [DatabaseIgnore]
        public virtual IEnumerable<MonitorTag> CreatedMonitorTags { get; set; }
    }
}
