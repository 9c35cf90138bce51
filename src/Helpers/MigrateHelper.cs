/*
 * Saves and restores a company's user roles and data through stored procedures, and queues
 * migration tasks for each company. BackupData first keeps each user's current role in
 * OldDallaNixRoleId and then calls CompanyBackupData. RestoreData copies those roles back, clears
 * permissions and the company's IsAdvance flag, and then calls CompanyRestoreData.
 * AddMigrationTask sets IsAdvance and records a pending task, and UpdateStatusMigrationTask later
 * moves that task to another status.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;
using System;
using System.Data.SqlClient;
using System.Linq;

namespace Dallanix.Logic.Helpers
{
    public class MigrateHelper
    {
        protected readonly IDataHandler<User> _userHandler;
        protected readonly IDataHandler<Company> _companyHandler;
        protected readonly IDataHandler<CompanyMigrations> _companyMigrationsHandler;

        protected readonly ICurrentProfile _currentProfile;
        protected readonly InvoicingEntities _context;

        public MigrateHelper(InvoicingEntities context, ICurrentProfile currentProfile)
        {
            this._context = context;
            this._currentProfile = currentProfile;            
            this._userHandler = new DataHandler<User>(context);
            this._companyHandler = new DataHandler<Company>(context);
            this._companyMigrationsHandler = new DataHandler<CompanyMigrations>(context);
        }


        /// <summary>
        /// Users are filtered by the field profile's company, but the procedures take the
        /// parameter's company id, so both profiles must name the same company.
        /// </summary>
        public void BackupData(InvoicingEntities c, ICurrentProfile currentProfile)
        {

            var companyUser = c.CompanyUser.Where(d => d.CompanyId == _currentProfile.Company.Id).ToList();
            companyUser.ForEach((CompanyUser companyuser) => {
                // Only users without a saved role get one, so running the backup again keeps the
                // role that was saved first.
                if (!companyuser.OldDallaNixRoleId.HasValue) companyuser.OldDallaNixRoleId = Convert.ToInt32(companyuser.RoleId);
            });
            // Saved before the raw SQL runs, because ExecuteSqlCommand does not send pending
            // tracked changes.
            c.SaveChanges();

            // The procedure runs twice for the company, first with @excuteDeleteData true and then
            // with it false.
            c.Database.ExecuteSqlCommand("exec CompanyBackupData @companyId, @excuteDeleteData", new SqlParameter { ParameterName = "@companyId", Value = currentProfile.Company.Id }, new SqlParameter { ParameterName = "@excuteDeleteData", Value = true });
            c.Database.ExecuteSqlCommand("exec CompanyBackupData @companyId, @excuteDeleteData", new SqlParameter { ParameterName = "@companyId", Value = currentProfile.Company.Id }, new SqlParameter { ParameterName = "@excuteDeleteData", Value = false });
        }

        public void RestoreData(InvoicingEntities c, ICurrentProfile currentProfile)
        {

            var companyUser = c.CompanyUser.Where(d => d.CompanyId == _currentProfile.Company.Id && d.OldDallaNixRoleId != null).ToList();
            companyUser.ForEach((CompanyUser companyuser) => {
                if (companyuser.OldDallaNixRoleId != null)
                {
                    companyuser.RoleId = companyuser.OldDallaNixRoleId;
                    companyuser.Permission = null;
                }
            });

            // If no company row matches, company is null and the next line throws
            // NullReferenceException before anything is saved.
            var company = c.Company.Where(d => d.Id == _currentProfile.Company.Id).FirstOrDefault();
            company.IsAdvance = false;

            c.SaveChanges();
            c.Database.ExecuteSqlCommand("exec CompanyRestoreData @companyId", new SqlParameter { ParameterName = "@companyId", Value = currentProfile.Company.Id });
        }

        #region CompanyMigrations
        public CompanyMigrations AddMigrationTask(MigrationTypes migrationTypes)
        {

            // The cached profile flag is checked first. Only when it is false is the active
            // company row loaded, and if that row's flag is still false it is saved as true. An
            // inactive or missing company gives null here, and the next check throws.
            if (!_currentProfile.Company.IsAdvance) {
                var company = _companyHandler.Find(c => c.Id == _currentProfile.Company.Id && c.IsActive);
                if (!company.IsAdvance)
                {                    
                    company.IsAdvance = true;
                    _companyHandler.Save(CreateUpdateMode.Modify, new Company[] { company });

                    // Also updates the profile so that later calls skip the database lookup.
                    _currentProfile.Company.IsAdvance = true;
                }
            }

            var item = _companyMigrationsHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.MigrationTypes == (int)migrationTypes && c.IsDelete == false);
            if (item == null)
            {
                var insertMigrationTask = new CompanyMigrations();
                insertMigrationTask.CompanyId = _currentProfile.Company.Id;
                insertMigrationTask.CreatedOn = insertMigrationTask.ModifiedOn = DateTime.Now;
                insertMigrationTask.UserId = _currentProfile.User.Id;
                insertMigrationTask.MigrationTypes = (int)migrationTypes;
                insertMigrationTask.Status = QueueStatus.Pending;
                insertMigrationTask.Note = migrationTypes.ToString();

                _companyMigrationsHandler.Save(CreateUpdateMode.Add, insertMigrationTask);
                item = insertMigrationTask;
            }
            else
            {
                // A task already in process is left alone and null is returned, so callers must
                // check for null.
                if (item.Status == QueueStatus.InProcess) {
                    return null;
                }

                // Any other existing task, whatever its status, is put back to Pending with a
                // fresh ModifiedOn.
                item.Status = QueueStatus.Pending;
                item.ModifiedOn = DateTime.Now;

                _companyMigrationsHandler.Save(CreateUpdateMode.Modify, item);
            }

            return item;
        }

        public bool UpdateStatusMigrationTask(MigrationTypes migrationTypes, CompanyMigrations companyMigrations, QueueStatus status)
        {
            companyMigrations.Status = status;
            companyMigrations.ModifiedOn = DateTime.Now;
            // Returns true when Save reports more than zero. Only Status and ModifiedOn are
            // changed on the given entity.
            return _companyMigrationsHandler.Save(CreateUpdateMode.Modify, companyMigrations) > 0;
        }
        #endregion

        public static string GenerateJournalDescription(DocumentTypes journalType)
        {
            var result = string.Empty;

            return result;
        }
    }
}
