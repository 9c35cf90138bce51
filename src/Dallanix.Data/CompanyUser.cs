/*
 * Links a user to a company. It holds the role, permission text, package and paid state, a status
 * and an owner flag, with navigations to Company, User and Role.
 */
using System;

namespace Dallanix.Data
{
    public partial class CompanyUser
    {
        public long CompanyId { get; set; }
        public long UserId { get; set; }
        /// <summary>
        /// Nullable, so a company user can have no role, and Role is then empty.
        /// </summary>
        public long? RoleId { get; set; }
        public int? OldDallaNixRoleId { get; set; }
        public string Permission { get; set; }
        public int PackageId { get; set; }
        public PackageStatus PackageStatus { get; set; }
        public bool PaidStatus { get; set; }
        public CompanyUserStatus Status { get; set; }
        public bool IsOwner { get; set; }
        public DateTime SignupDate { get; set; }
        public DateTime Createdon { get; set; }
        public DateTime Modifiedon { get; set; }
        public long Modifiedby { get; set; }

        public virtual Company Company { get; set; }
        public virtual User User { get; set; }
        public virtual Role Role { get; set; }
    }
}
