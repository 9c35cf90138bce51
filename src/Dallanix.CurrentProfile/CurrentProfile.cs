using System;
using System.Collections.Generic;
using System.Linq;
using Core.Util;
using Dallanix.Data;
using Dallanix.Data.Models;
using Nancy;

namespace Dallanix.CurrentProfile
{
    /// <summary>
    /// The profile of the request's signed-in user (NancyContext.CurrentUser.UserName, a user name or
    /// e-mail) in the company named by the request's "CompanyId" header. Each part is read once, on
    /// first use.
    /// </summary>
    public class CurrentProfile : ICurrentProfile
    {
        private readonly NancyContext _context;
        private readonly IDataHandler<User> _userHandler;
        private readonly IDataHandler<Company> _companyHandler;
        private readonly IDataHandler<CompanyUser> _companyUserHandler;
        private readonly IDataHandler<CompanySubscription> _subscriptionHandler;
        private readonly IDataHandler<CompanyMigrations> _companyMigrationsHandler;

        private User _user;
        private CompanyUser _companyUser;
        private Company _company;
        private CompanySubscription _subscription;
        private CompanyMigrations _companyMigrations;
        private bool _companyMigrationsRead;

        public CurrentProfile(NancyContext context,
            IDataHandler<User> userHandler,
            IDataHandler<Company> companyHandler,
            IDataHandler<CompanyUser> companyUserHandler,
            IDataHandler<CompanySubscription> subscriptionHandler,
            IDataHandler<CompanyMigrations> companyMigrationsHandler)
        {
            _context = context;
            _userHandler = userHandler;
            _companyHandler = companyHandler;
            _companyUserHandler = companyUserHandler;
            _subscriptionHandler = subscriptionHandler;
            _companyMigrationsHandler = companyMigrationsHandler;
        }

        public User User
        {
            get
            {
                if (_user == null && _context.CurrentUser != null && !string.IsNullOrEmpty(_context.CurrentUser.UserName))
                {
                    var userName = _context.CurrentUser.UserName;
                    _user = _userHandler.Find(u => u.UserName == userName || u.Email == userName);
                }
                return _user;
            }
        }

        /// <summary>The company of the request, or null when the user is not one of its members.</summary>
        public Company Company
        {
            get
            {
                if (_company == null && CompanyUser != null)
                {
                    var companyId = _companyUser.CompanyId;
                    _company = _companyHandler.Find(c => c.Id == companyId && c.IsActive, c => c.CompanyPreferences);
                }
                return _company;
            }
        }

        public CompanySubscription Subscription
        {
            get
            {
                if (_subscription == null && Company != null)
                {
                    var companyId = _company.Id;
                    _subscription = _subscriptionHandler
                        .FindList(s => s.CompanyId == companyId
                            && s.PackageStatus != PackageStatus.CANCELED
                            && s.PackageStatus != PackageStatus.EXPIRED
                            && s.PackageStatus != PackageStatus.REJECTED, s => s.PackageList)
                        .OrderByDescending(s => s.Id)
                        .FirstOrDefault();
                }
                return _subscription;
            }
        }

        public CompanyMigrations CompanyMigrations
        {
            get
            {
                if (!_companyMigrationsRead && Company != null)
                {
                    var companyId = _company.Id;
                    _companyMigrations = _companyMigrationsHandler.FindList(m => m.CompanyId == companyId)
                        .OrderByDescending(m => m.Id)
                        .FirstOrDefault();
                    _companyMigrationsRead = true;
                }
                return _companyMigrations;
            }
        }

        public string MediaFolder
        {
            get { return FileUploadHelper.MediaFolder; }
        }

        /// <summary>
        /// Reads CompanyUser.Permission, a string of '1' (granted) and '0' indexed by the
        /// ModulePermissionAdvance value; positions past its end are not granted.
        /// </summary>
        public Dictionary<ModulePermissionAdvance, bool> GetPermissions()
        {
            var permission = CompanyUser == null ? null : _companyUser.Permission;
            var result = new Dictionary<ModulePermissionAdvance, bool>();
            foreach (ModulePermissionAdvance module in Enum.GetValues(typeof(ModulePermissionAdvance)))
            {
                var index = (int)module;
                result[module] = permission != null && index < permission.Length && permission[index] == '1';
            }
            return result;
        }

        public bool HasPermission(ModulePermissionAdvance permission)
        {
            return GetPermissions()[permission];
        }

        /// <summary>
        /// Payroll permissions follow the advance Payroll permission.
        /// </summary>
        public bool HasPermission(ModulePermissionPayroll permission)
        {
            return HasPermission(ModulePermissionAdvance.Payroll);
        }

        private CompanyUser CompanyUser
        {
            get
            {
                if (_companyUser == null && User != null)
                {
                    string header;
                    long companyId;
                    if (_context.Request != null
                        && _context.Request.Headers.TryGetValue("CompanyId", out header)
                        && long.TryParse(header, out companyId))
                    {
                        var userId = _user.Id;
                        _companyUser = _companyUserHandler.Find(cu => cu.CompanyId == companyId && cu.UserId == userId);
                    }
                }
                return _companyUser;
            }
        }
    }
}
