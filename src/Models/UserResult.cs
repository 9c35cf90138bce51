/*
 * Defines two user data shapes. UserResult carries profile, password and signature fields, and all
 * of them are serialized. MemberResultTest adds an id, role, status and email confirmation, and
 * marks its password and signature members with JsonIgnore so Newtonsoft.Json leaves them out.
 */
using Newtonsoft.Json;

namespace Dallanix.Logic.Models
{
    public class UserResult
    {
        public string FirstName
        {
            get;set;
        }

        public string LastName
        {
            get; set;
        }

        public string Email
        {
            get;
            set;
        }

        public string Mobile
        {
            get;
            set;
        }

        /// <summary>
        /// Password, ConfirmPassword and NewPassword have no attributes, so Newtonsoft.Json writes
        /// them whenever a UserResult is serialized.
        /// </summary>
        public string Password
        {
            get;set;
        }

        public string ConfirmPassword
        {
            get;set;
        }

        public string NewPassword
        {
            get;set;
        }

        public string SignatureUrl
        {
            get;set;
        }

        public ImageResult SignatureImage
        {
            get;set;
        }

    }

    public class MemberResultTest
    {
        public long Id { get; set; }

        public string FirstName
        {
            get; set;
        }

        public string LastName
        {
            get; set;
        }

        public string Email
        {
            get;
            set;
        }

        public string Mobile
        {
            get;
            set;
        }

        /// <summary>
        /// JsonIgnore keeps this member and the password and signature members after it out of
        /// JSON, both when writing and when reading.
        /// </summary>
        [JsonIgnore]
        public string Password
        {
            get; set;
        }

        [JsonIgnore]
        public string ConfirmPassword
        {
            get; set;
        }

        [JsonIgnore]
        public string NewPassword
        {
            get; set;
        }

        [JsonIgnore]
        public string SignatureUrl
        {
            get; set;
        }

        [JsonIgnore]
        public ImageResult SignatureImage
        {
            get; set;
        }

        public long RoleId
        {
            get;
            set;
        }

        public string RoleName
        {
            get;
            set;
        }

        /// <summary>
        /// Status holds the enum value and StatusString holds separate text; nothing here derives
        /// one from the other.
        /// </summary>
        public CompanyUserStatus Status
        {
            get;set;
        }

        public string StatusString
        {
            get;set;
        }

        public bool EmailConfirmed
        {
            get;
            set;
        }
    }
}
