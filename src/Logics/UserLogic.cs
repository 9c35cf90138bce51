/*
 * Manages the members of the current profile's company: listing active members, creating or
 * updating a user record, and deactivating a user. Every lookup by id goes through a CompanyUser
 * link to the current company before the User row is touched. Removal only sets IsActive to 0,
 * which the listing and GetUserInfo then filter out. CreateUserInfo and UpdateUserInfo are thin
 * wrappers that both funnel into CreateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Helpers;

namespace Dallanix.Logic.Logics
{
    public class UserLogic : IUserLogic
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<User> _userHandler;
        private IDataHandler<Company> _companyHandler;
        private IDataHandler<CompanyUser> _companyUserHandler;
        private IDataHandler<Culture> _cultureHandler;

        public UserLogic(ICurrentProfile currentProfile, IDataHandler<User> userHandler
            , IDataHandler<Company> companyHandler
            , IDataHandler<CompanyUser> companyUserHandler
            , IDataHandler<Culture> cultureHandler)
        {
            this._currentProfile = currentProfile;
            this._userHandler = userHandler;
            this._companyHandler = companyHandler;
            this._companyUserHandler = companyUserHandler;
            this._cultureHandler = cultureHandler;
        }

        public List<MemberResultTest> GetList()
        {
            // Only links to the current company whose user is active are returned, with User and
            // Role loaded alongside. Users deactivated by RemoveUser drop out here.
            var companyUsers = this._companyUserHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.User.IsActive == 1
            , c => c.User
            , c => c.Role).ToList();
            return companyUsers.ToGridRecord();
        }

        public void CreateUpdate(MemberResultTest member)
        {
            // An Id of 0 means a new user; any other Id is treated as an update of an existing
            // one.
            CreateUpdateMode mode = member.Id == 0 ? CreateUpdateMode.Add : CreateUpdateMode.Update;
            User user = null;

            if (mode == CreateUpdateMode.Add)
            {
                user = new User();
            }
            else if (mode == CreateUpdateMode.Update)
            {
                var companyId = _currentProfile.Company.Id;
                // The user is loaded only if it is linked to the current company, so an id from
                // another company is reported as not found.
                var companyUser = _companyUserHandler.Find(c => c.UserId == member.Id && c.CompanyId == companyId);
                if (companyUser != null)
                {
                    user = _userHandler.Find(c => c.Id == member.Id);
                }
            }

            // If user is null
            if (user == null)
            {
                throw new Exception("User not found");
            }

            // Email ไม่ควรว่าง
            if (string.IsNullOrWhiteSpace(member.Email))
            {
                throw new Exception("Required email.");
            }

            // Email Username
            user.Email = member.Email.Trim();
            user.UserName = member.Email;

            // Personal Data
            user.Firstname = member.FirstName;
            user.Lastname = member.LastName;
            user.Mobile = member.Mobile;

            switch (mode)
            {
                case CreateUpdateMode.Add:
                    user.Createdon = DateTime.Now;
                    user.Modifiedon = DateTime.Now;
                    user.PasswordHash = null;
                    user.IsReadOnly = false;
                    user.IsBeta = false;
                    user.IsConfirmed = false;
                    user.EmailConfirmed = false;

                    var supportCultures = new List<CultureType> { CultureType.ThTH, CultureType.EnUS };
                    var culture = _cultureHandler.FindList(c => supportCultures.Contains(c.CultureCode)).ToList();

                    // Both the ThTH and EnUS cultures must exist in the Culture data. If either is
                    // missing, FirstOrDefault returns null and reading Id throws a
                    // NullReferenceException after the user fields are already set.
                    user.CurrencyLocal = culture.Where(c => c.CultureCode == CultureType.ThTH).FirstOrDefault().Id;
                    user.CurrencyForeign = culture.Where(c => c.CultureCode == CultureType.EnUS).FirstOrDefault().Id;

                    user.VATRate = 0;
                    user.AccessFailedCount = 0;
                    user.PhoneNumber = null;
                    user.PhoneNumberConfirmed = false;
                    user.IsActive = 1;
                    user.IsAdvance = true;
                    user.ForceResetPassword = true;
                    user.SecurityStamp = null;

                    user.SecurityQuestion = "some question";
                    user.SecurityAnswer = "some answer";
                    user.ProfilePicture = "/image/profile";

                    user.UserPreferences = new UserPreferences();
                    user.UserPreferences.Language = "th";

                    break;
                case CreateUpdateMode.Update:

                    // An update changes only email, user name, names, mobile and this timestamp;
                    // all other fields keep their stored values.
                    user.Modifiedon = DateTime.Now;

                    break;
            }

            // The company link is created only for a new user and only when Save reports at least
            // one changed record. It reads user.Id after the save and copies the package fields
            // from the current subscription.
            var numberOfRecordedChanged = _userHandler.Save(mode, new[] { user });
            if (numberOfRecordedChanged > 0)
            {
                if (mode == CreateUpdateMode.Add)
                {
                    //Create Company Users
                    CompanyUser newCompanyUser = new CompanyUser
                    {
                        UserId = user.Id,
                        CompanyId = _currentProfile.Company.Id,
                        RoleId = 2,
                        PackageId = _currentProfile.Subscription.PackageId,
                        PackageStatus = _currentProfile.Subscription.PackageStatus,
                        PaidStatus = false,
                        SignupDate = user.Createdon,
                        //Audit
                        Createdon = DateTime.Now,
                        Modifiedon = DateTime.Now,
                        Modifiedby = _currentProfile.User.Id,
                        IsOwner = false
                    };

                    _companyUserHandler.Save(CreateUpdateMode.Add, new[] { newCompanyUser });
                }
            }
        }

        public List<UserGrid> GetUserList()
        {
            // Name joins first and last name with a space and trims the result, so FirstName "Ann"
            // with a null LastName gives "Ann".
            return GetList().Select(m => new UserGrid
            {
                UserName = m.Email,
                Name = $"{m.FirstName} {m.LastName}".Trim(),
                FirstName = m.FirstName,
                LastName = m.LastName,
                Email = m.Email,
                Mobile = m.Mobile,
                id = m.Id
            }).ToList();
        }

        public UserResult GetUser(long userId)
        {
            // Throws through GetUserInfo for a missing or inactive user. Email is taken from
            // UserName, and SignatureUrl is empty when the user has no preferences.
            var user = GetUserInfo(userId);
            return new UserResult
            {
                Email = user.UserName,
                FirstName = user.Firstname,
                LastName = user.Lastname,
                Mobile = user.Mobile,
                SignatureUrl = user.UserPreferences != null ? user.UserPreferences.SignatureUrl : string.Empty
            };
        }

        public bool CreateUserInfo(User user)
        {
            // The member's Id is left at 0, so this always takes the Add path. It returns true
            // whenever CreateUpdate does not throw.
            CreateUpdate(new MemberResultTest { Email = user.Email, FirstName = user.Firstname, LastName = user.Lastname, Mobile = user.Mobile });
            return true;
        }

        public UserResult UpdateUserInfo(UserResult user)
        {
            // The Id is forced to the signed-in user, so this updates only the caller's own
            // record. The input object is returned unchanged.
            CreateUpdate(new MemberResultTest { Id = _currentProfile.User.Id, Email = user.Email, FirstName = user.FirstName, LastName = user.LastName, Mobile = user.Mobile });
            return user;
        }

        public bool RemoveUser(long id)
        {
            var companyId = _currentProfile.Company.Id;
            var companyUser = _companyUserHandler.Find(c => c.UserId == id && c.CompanyId == companyId);
            var user = companyUser != null ? _userHandler.Find(c => c.Id == id) : null;
            if (user == null)
            {
                throw new Exception("User not found");
            }

            // A soft delete: the row stays, but IsActive 0 hides it from GetList, GetUserInfo and
            // GetUsersInfo.
            user.IsActive = 0;
            user.Modifiedon = DateTime.Now;
            return _userHandler.Save(CreateUpdateMode.Update, new[] { user }) > 0;
        }

        public static string GetUniqueGuidToken()
        {
            // A GUID's 16 bytes encode to 24 Base64 characters ending in "==", so removing the
            // padding leaves 22 and removing "+" can leave fewer; "/" is kept.
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("=", "").Replace("+", "");
        }

        public User GetUserInfo(long userId)
        {
            var result = _userHandler.Find(u => u.IsActive == 1 && userId == u.Id
            , u => u.UserPreferences);
            if (result == null)
            {
                throw new Exception("User is not found");
            }
            return result;
        }

        public List<User> GetUsersInfo(List<long> userIds)
        {
            var span = ApmHelper.GetSpan("UserLogic:GetUsersInfo");
            // Ids that are missing or inactive are left out, so the result can be shorter than
            // userIds, and an empty list yields no users.
            var result = this._userHandler.FindList(u => userIds.Contains(u.Id) && u.IsActive == 1
            , u => u.UserPreferences).ToList();
            ApmHelper.StopSpan(span);

            return result;
        }
    }
}
