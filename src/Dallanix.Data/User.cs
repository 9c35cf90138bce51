/*
 * Entity Framework entity for a user account, with sign-in data, profile fields, default
 * currencies and VAT rate, and navigations to the user's preferences and company memberships.
 */
using System;
using System.Collections.Generic;

namespace Dallanix.Data
{
    public partial class User
    {
        public long Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Mobile { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string SecurityQuestion { get; set; }
        public string SecurityAnswer { get; set; }
        public bool ForceResetPassword { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
        public string ProfilePicture { get; set; }
        public long CurrencyLocal { get; set; }
        public long CurrencyForeign { get; set; }
        /// <summary>
        /// VATRate is a whole-number int, like VatRate on the document entities.
        /// </summary>
        public int VATRate { get; set; }
        /// <summary>
        /// IsActive is an int, unlike the bool flags around it, so read and compare it as a number.
        /// </summary>
        public int IsActive { get; set; }
        public bool IsAdvance { get; set; }
        public bool IsBeta { get; set; }
        public bool IsConfirmed { get; set; }
        public bool IsReadOnly { get; set; }
        public DateTime Createdon { get; set; }
        public DateTime Modifiedon { get; set; }

        /// <summary>
        /// These navigations are virtual, so Entity Framework can lazy-load them through proxies;
        /// CompanyUser holds the user's links to companies.
        /// </summary>
        public virtual UserPreferences UserPreferences { get; set; }
        public virtual ICollection<CompanyUser> CompanyUser { get; set; }
    }
}
