using System;
namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Represent User Model.This Used In Company Setting Area to display User List.
    /// </summary>
    public class UserGrid
    {
        /// <summary>
        /// User's Email address.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// User's Title Name(Mr., Mrs., Miss)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Stored apart from Name, which holds the title, so the display name can be built from its
        /// parts.
        /// </summary>
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime Createdon { get; set; }
        public DateTime ModifiedOn { get; set; }
        public bool LockoutEnabled { get; set; }

        /// <summary>Email address</summary>
        public string Email { get; set; }

        /// <summary>Mobile number of User.</summary>
        public string Mobile { get; set; }
        public string CurrencyLocal { get; set; }
        public string CurrencyForeign { get; set; }

        /// <summary>
        /// The numeric id is lower case here, unlike other models. Serialized output keeps that
        /// name as written.
        /// </summary>
        public long id { get; set; }
        public string HostEmail { get; set; }

        /// <summary>
        /// Role Name i.m.o. "Owner", "Member"
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// User Status i.m.o "Activated", "Deactivated", "Pending"
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Kept as a string, not a DateTime, so it is sent to the client exactly as it was
        /// formatted on the server.
        /// </summary>
        public string TransactionDate { get; set; }
        /// <summary>
        /// The lower-case name is sent as written in serialized output.
        /// </summary>
        public bool isUpgrade { get; set; }
    }
}
