/*
 * Manages the members of the current company. It reads one user with their signature settings and
 * lists the company's active users. It creates a user linked to the current company, updates the
 * signed-in user's own profile and password, sets a member's role for the company and deactivates
 * a member. It also stores signature or rubber-stamp images under the company's media prefix.
 * Every public operation reads something from the injected current profile (company, user,
 * subscription or media folder), so that profile must be filled before these methods run. Writes
 * go through the generic data handlers, and a Save count of zero is treated as failure.
 */
using Core;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Implements both the company-member and the user interfaces, so one instance serves callers
    /// of either contract.
    /// </summary>
    public class MyCompanyMemberLogic : IMyCompanyMemberLogic, IUserLogic
    {
        IDataHandler<CompanyUser> _companyUserHandler;
        IDataHandler<Company> _companyHandler;
        IDataHandler<User> _userHandler;
        IDataHandler<UserLogin> _userLoginHandler;
        UserLogMongoHandler _userLogHandler;
        ICurrentProfile _currentProfile;
        private IDataHandler<UserPreferences> _userPreferences;
        IFileManagementService _fileManagementService;
        public MyCompanyMemberLogic(ICurrentProfile currentProfile,
                             IDataHandler<Company> companyHandler,
                              IDataHandler<User> userHandler,
                             UserLogMongoHandler userLogHandler,
                             IDataHandler<UserPreferences> userPreferences,
                             IDataHandler<CompanyUser> companyUserHandler,
                             IDataHandler<UserLogin> userLoginHandler,
                             IFileManagementService fileManagementService)
        {
            _currentProfile = currentProfile;
            _companyHandler = companyHandler;
            _userLogHandler = userLogHandler;
            _userHandler = userHandler;
            _userPreferences = userPreferences;
            _companyUserHandler = companyUserHandler;
            _userLoginHandler = userLoginHandler;
            _fileManagementService = fileManagementService;

        }
      
        
        /// <summary>
        /// Looks the user up only among active rows, loading UserPreferences with it. The login
        /// user name is returned as Email. SignatureUrl falls back to an empty string when no
        /// preferences row exists. The image result is rooted at the profile's media folder under a
        /// per-user folder, so user 42 gives "User/42".
        /// </summary>
        public UserResult GetUser(long userId)
        {
            var user = _userHandler.Find(c => c.Id == userId && c.IsActive == 1, c => c.UserPreferences);

            var userResult = new UserResult();
            userResult.Email = user.UserName;
            userResult.FirstName = user.Firstname;
            userResult.LastName = user.Lastname;
            userResult.Mobile = user.Mobile;
            userResult.SignatureUrl = user.UserPreferences != null ? user.UserPreferences.SignatureUrl : string.Empty;

            var signatureImage = new ImageResult(_currentProfile.MediaFolder, $"User/{userId.ToString()}", userResult.SignatureUrl);
            userResult.SignatureImage = signatureImage;
            return userResult;
        }
        /// <summary>
        /// Works in two steps. It collects the user ids linked to the current company, then loads
        /// active users whose id is in that list. The first ToList runs the query before the
        /// projection to UserGrid. Name is trimmed, so first name "Ann" with an empty last name
        /// gives "Ann", not "Ann ".
        /// </summary>
        public List<UserGrid> GetUserList()
        {

            var userId = _currentProfile.User.Id;
                var userIds = _companyUserHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id).Select(s => s.UserId).ToList();

                return _userHandler.FindList(c => c.IsActive == 1 && userIds.Contains(c.Id)).ToList().Select(u =>
             new UserGrid
             {
                 UserName = u.UserName,
                 Name = $"{u.Firstname} {u.Lastname}".Trim(),
                 FirstName = u.Firstname,
                 LastName = u.Lastname,
                 Createdon = u.Createdon,
                 ModifiedOn = u.Modifiedon,
                 LockoutEnabled = u.LockoutEnabled,
                 Email = u.Email,
                 Mobile = u.Mobile,
                 id = u.Id,
             }).ToList();
        }
        /// <summary>
        /// Fills the defaults for a new member before one Save. The password must be reset at first
        /// login, the account is active, the user name is the email, and preferences start empty.
        /// The company link is attached through the user's CompanyUser collection, so the caller
        /// supplies only the personal fields.
        /// </summary>
        public bool CreateUserInfo(User user)
        {
            var packageConfiguration = JsonConvert.DeserializeObject<PackageConfiguration>(_currentProfile.Subscription.PackageList.Configuration);
            // Takes the first six characters of a new GUID string, which are hex digits such as
            // "3f2a9c", for use as the security stamp.
            var guid = Guid.NewGuid().ToString().Substring(0, 6);
            user.ForceResetPassword = true;
            user.SecurityStamp = guid;
            user.IsActive = 1;
            user.Createdon = DateTime.Now;
            user.SecurityQuestion = "some question";
            user.SecurityAnswer = "some answer";
            user.ProfilePicture = "/image/profile";
            user.UserPreferences = new UserPreferences();
            user.UserName = user.Email;

            user.Modifiedon = DateTime.Now;


            user.CompanyUser = new List<CompanyUser>();
            user.CompanyUser.Add(new CompanyUser()
            { CompanyId = _currentProfile.Company.Id, UserId = user.Id });

            // A zero result from the handler becomes an exception, so the method returns true or
            // throws and never returns false.
            var result = _userHandler.Save(CreateUpdateMode.Add, user);
            if (result == 0) throw new Exception("save fail.");
            return true;
        }

        /// <summary>
        /// Edits the signed-in user from the profile, not a user named in the request. The steps
        /// run in order: reject an email used by another active user, verify the current password
        /// if one is given, hash a new password, store signature preferences, drop the stored login
        /// when the email changes, copy the profile fields, save, then blank the password fields of
        /// the returned request.
        /// </summary>
        public UserResult UpdateUserInfo(UserResult userReqest)
        {
            var user = _userHandler.Find(c => c.Id == _currentProfile.User.Id,c => c.UserPreferences);
            if (_userHandler.FindList(c => c.Id != user.Id && c.Email == userReqest.Email && c.IsActive == 1).Count > 0) throw new Exception("EMAIL_DUPLICATE");
            var passwordHasher = new PasswordHasher();
            string userPasswordHash = user.PasswordHash;
            // The current password is checked only when it is supplied. A wrong one throws
            // PASSWORD_WRONG before anything is written.
            if (!string.IsNullOrEmpty(userReqest.Password) && !string.IsNullOrWhiteSpace(userReqest.Password))
            {
                if (passwordHasher.VerifyHashedPassword(userPasswordHash, userReqest.Password) != PasswordVerificationResult.Success)
                    throw new Exception("PASSWORD_WRONG");
            }
            // A new password needs the current password as well, and that password has already
            // been verified above. It also has to equal ConfirmPassword exactly, or
            // CONFIRM_PASSWORD_WRONG is thrown.
            if (!string.IsNullOrEmpty(userReqest.NewPassword) && !string.IsNullOrWhiteSpace(userReqest.NewPassword))
            {

                if (string.IsNullOrEmpty(userReqest.Password) || string.IsNullOrWhiteSpace(userReqest.Password))
                    throw new Exception("PASSWORD_WRONG");

                if (userReqest.NewPassword != userReqest.ConfirmPassword)
                    throw new Exception("CONFIRM_PASSWORD_WRONG");

                user.PasswordHash = new PasswordHasher().HashPassword(userReqest.NewPassword);
            }

            // With no preferences row, one is added for this user with the requested signature.
            // Otherwise the existing row is edited.
            if (user.UserPreferences == null) 
            {
                user.UserPreferences = new UserPreferences();
                user.UserPreferences.UserId = user.Id;
                user.UserPreferences.SignatureUrl = userReqest.SignatureUrl;
                _userPreferences.Save(CreateUpdateMode.Add, user.UserPreferences);
            }else{
                // The old signature file is deleted only when the URL changes and the old one was
                // not empty. "a.png" to "b.png" deletes a.png, while "" to "b.png" deletes
                // nothing.
                if (user.UserPreferences.SignatureUrl != userReqest.SignatureUrl && !string.IsNullOrEmpty(user.UserPreferences.SignatureUrl))
                {
                    _fileManagementService.DeleteSignature(user.UserPreferences.SignatureUrl);
                }
                user.UserPreferences.SignatureUrl = userReqest.SignatureUrl;
                _userPreferences.Save(CreateUpdateMode.Edit, user.UserPreferences);
            }
            // Emails are compared after trimming, so added spaces alone do not count as a change.
            // On a real change, the login record for this user is deleted.
            if (user.Email.Trim() != userReqest.Email.Trim())
            {
                var newRegistredMail = _userLoginHandler.Find(u => u.UserId == user.Id);

                _userLoginHandler.Delete(newRegistredMail);
            }
            user.Firstname = userReqest.FirstName;
            user.Lastname = userReqest.LastName;
            user.Email = userReqest.Email;
            // The user name follows the email, matching how CreateUserInfo sets it.
            user.UserName = userReqest.Email;
            user.Mobile = userReqest.Mobile;
            user.Modifiedon = DateTime.Now;

            var result = _userHandler.Save(CreateUpdateMode.Edit, user);
            if (result == 0) throw new Exception("save fail.");

            // Clears every password field so the object returned to the caller carries no password
            // text.
            userReqest.NewPassword = null;
            userReqest.ConfirmPassword = null;
            userReqest.Password = null;

            return userReqest;
        }

        /// <summary>
        /// The role lives on the CompanyUser row for the current company, so a user can hold a
        /// different role in each company. It throws when the user is not linked to this company
        /// and returns whether Save touched any rows.
        /// </summary>
        public bool _updateUserRole(long userId, long roleId)
        {
            var companyUser = _companyUserHandler.Find(c => c.UserId == userId && c.CompanyId == _currentProfile.Company.Id);
            if (companyUser == null) throw new Exception("User not found.");
            companyUser.RoleId = roleId;

            return _companyUserHandler.Save(CreateUpdateMode.Edit, companyUser) > 0;
        }

        /// <summary>
        /// The argument is a file name that is handed to the upload helper as an image under the
        /// prefix "{companyId}/". Two sub paths are configured, "thumbs/" and the prefix root, each
        /// with its own point setting. It returns true or throws.
        /// </summary>
        public bool UploadUserSignature(string signature)
        {
            if (string.IsNullOrEmpty(signature)) throw new Exception("Signature is null");

            var signatureUploadFile = new Core.Util.FileUploadHelper.UploadedFileInfo() { FileName = signature, MediaType = MediaTypes.Image };

            var fileUploadSetting = new Core.Util.FileUploadHelper.FileUploadSettings() { PathPrefix = $"{_currentProfile.Company.Id.ToString()}/" };
            fileUploadSetting.SubPaths.Add("thumbs/", new Core.Util.FileUploadHelper.UploadConfiguration() { Point = new System.Drawing.Point(110, 0) });
            fileUploadSetting.SubPaths.Add(string.Empty, new Core.Util.FileUploadHelper.UploadConfiguration() { Point = new System.Drawing.Point(350, 75) });

            Core.Util.FileUploadHelper.SaveUploadedFile(new List<Core.Util.FileUploadHelper.UploadedFileInfo>() { signatureUploadFile }, fileUploadSetting);

            return true;
        }
        /// <summary>
        /// Uses the same prefix and sub-path settings as UploadUserSignature. The two methods
        /// differ only in the file name passed in and the error text.
        /// </summary>
        public bool UploadUserRubberStamp(string rubberStamp)
        {
            if (string.IsNullOrEmpty(rubberStamp)) throw new Exception("Rubber stamp is null");

            var rubberStampUploadFile = new Core.Util.FileUploadHelper.UploadedFileInfo() { FileName = rubberStamp, MediaType = MediaTypes.Image };

            var fileUploadSetting = new Core.Util.FileUploadHelper.FileUploadSettings() { PathPrefix = $"{_currentProfile.Company.Id.ToString()}/" };
            fileUploadSetting.SubPaths.Add("thumbs/", new Core.Util.FileUploadHelper.UploadConfiguration() { Point = new System.Drawing.Point(110, 0) });
            fileUploadSetting.SubPaths.Add(string.Empty, new Core.Util.FileUploadHelper.UploadConfiguration() { Point = new System.Drawing.Point(350, 75) });

            Core.Util.FileUploadHelper.SaveUploadedFile(new List<Core.Util.FileUploadHelper.UploadedFileInfo>() { rubberStampUploadFile }, fileUploadSetting);

            return true;
        }
        /// <summary>
        /// Soft-removes a member. The user must exist and be linked to the current company, or
        /// "User not found." is thrown. IsActive is set to 0 and lockout is switched off, then the
        /// row is saved in Delete mode. Because GetUser and GetUserList filter on IsActive == 1,
        /// the user then drops out of both.
        /// </summary>
        public bool RemoveUser(long id)
        {
            var user = _userHandler.Find(c => c.Id == id);
            if (user == null) throw new Exception("User not found.");
            if (_companyUserHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.UserId == id).Count == 0) throw new Exception("User not found.");
            user.IsActive = 0;
            user.LockoutEnabled = false;

            return _userHandler.Save(CreateUpdateMode.Delete, user) > 0;
        }
        private bool HasCreateUpdateUser(User user)
        {
            bool result = false;
            var packageConfiguration = JsonConvert.DeserializeObject<PackageConfiguration>(_currentProfile.Subscription.PackageList.Configuration);

            var curUserId = _currentProfile.User.Id;
            var userId = user.Id;
            var isFreeTrialExpired = packageConfiguration.IsFreeTrialExpired;
            var checkUserRoleIsAdministrator = packageConfiguration.IsFreeTrialExpired ?
                packageConfiguration.Modules.Contains(DallaNixModules.administration) : false;

            return result;
        }

        /// <summary>
        /// Sets the given stamp on the user object and emails the member about being added. The
        /// display name is "First Last" when both names are present and the first name alone when
        /// only that is present. Otherwise it is empty, so a last name alone is not used.
        /// </summary>
        private void SendAddMemberMail(User user, string guid)
        {
            var path = string.Empty;
            user.SecurityStamp = guid;

            string name = null;
            if (!string.IsNullOrEmpty(user.Firstname) && !string.IsNullOrEmpty(user.Lastname))
            {
                name = user.Firstname + " " + user.Lastname;
            }
            else if (!string.IsNullOrEmpty(user.Firstname))
            {
                name = user.Firstname;
            }
            else
            {
                name = string.Empty;
            }

            var mail = new Core.Util.MailHelper(Dallanix.Data.Resources.EmailAccountingHub.CustomerServiceMail,
                        Dallanix.Data.Resources.EmailAccountingHub.NoReply,
                        null);
            mail.Subject = Dallanix.Data.Resources.EmailAccountingHub.AddMemberSubject;
            mail.To = user.Email;
            // The resource template is filled, in order, with the display name, the company's
            // local name, the email and the path value twice.
            mail.Body = string.Format(Dallanix.Data.Resources.EmailAccountingHub.AddMember,
                name,
                _currentProfile.Company.NameLocal,
                user.Email, path, path);

            mail.Send();
        }
    }
}
