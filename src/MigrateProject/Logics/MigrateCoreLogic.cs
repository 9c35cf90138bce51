/*
 * Runs migration steps for the company of the current profile, mostly by calling stored procedures
 * that take the company id and an execute flag. The settings step also recomputes the company's
 * VAT flag through the data context and derives the exclusive-VAT setting in the global settings.
 * The role step remaps each company user's role and rebuilds their permission value. When the
 * company has no per-user permission rows yet, it seeds them through a further stored procedure.
 * The data context and handlers all come from the base class.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.MigrateProject.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Dallanix.Logic.MigrateProject.Logics
{
    public class MigrateCoreLogic : BaseMigrateLogic
    {
        /// <summary>
        /// Forwards every handler unchanged to the base class and passes null as the base's final
        /// argument.
        /// </summary>
        public MigrateCoreLogic(
            ICurrentProfile currentProfile,
            IDataHandler<ChartOfAccount> coaHandler,
            IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler,
            IMongoDataHandler<TaxDocument, Core.Interface.IMongoDBContext> taxMongoHandler,
            IMongoDataHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext> inventoryMongoHandler,
            IMongoDataHandler<BookOfAccount, Core.Interface.IGLMongoDBContext> bookOfAccountHandler,
            IDataHandler<ProductInventory> productInventoryHandler,
            IDataHandler<User> userHandler,
            IDataHandler<JournalEntry> journalHandler,
            IDataHandler<Receipt> receiptHandler,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<CreditNote> creditNoteHandler,
            IDataHandler<DebitNote> debitNoteHandler,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<DocumentSerialTicket> docSerialTicketHandler,
            IBookOfAccountService<Invoice, MongoDocument> invoiceBoaService,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IDataHandler<CompanyMigrations> companyMigrationsHandler,
            IDataHandler<ProductList> productHandler,
            IDataHandler<CompanyProduct> companyProductHandler,
            SettingMongoDataHandler settingGlobalHandler,
            IDataHandler<CompanySubscription> companySubscriptionHandler
            )
            : base(currentProfile,
                coaHandler,
                mongoHandler,
                taxMongoHandler,
                inventoryMongoHandler,
                bookOfAccountHandler,
                productInventoryHandler,
                userHandler,
                journalHandler,
                receiptHandler,
                invoiceHandler,
                creditNoteHandler,
                debitNoteHandler,
                documentReferenceHandler,
                docSerialTicketHandler,
                invoiceBoaService,
                systemChartOfAccountHandler,
                bookOfAccountMongoHandler,
                companyMigrationsHandler,
                productHandler,
                companyProductHandler,
                settingGlobalHandler,
                companySubscriptionHandler,
                null)
        {

        }

        /// <summary>
        /// Migrates the company's products through a stored procedure; executeSql is always sent as
        /// true.
        /// </summary>
        public void MigrateProducts()
        {
            var query = "MigrateDallaNixProduct @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true },
                };

            // Database.SqlQuery only runs when it is enumerated, so ToList is what makes the
            // stored procedure execute.
            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
        }

        /// <summary>
        /// Uses the same stored-procedure pattern as MigrateProducts, for brought-forward product
        /// data.
        /// </summary>
        public void MigrateProductBroughtForward()
        {
            var query = "MigrateDallaNixProductBroughtForward @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
        }

        /// <summary>
        /// Uses the same stored-procedure pattern, for contacts.
        /// </summary>
        public void MigrateContacts()
        {
            var query = "MigrateDallaNixContact @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();
        }

        /// <summary>
        /// Besides its stored procedure, this method recomputes IsVat and UseVatExclusive. It needs
        /// the company row and its global settings to already exist, because neither lookup result
        /// is null-checked.
        /// </summary>
        public void MigrateSettings()
        {
            var query = "MigrateDallaNixSetting @companyId, @executeSql";

            object[] parameters =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = this._currentProfile.Company.Id },
                    new SqlParameter { ParameterName = "@executeSql", Value = true }
                };

            var results = _context.Database.SqlQuery<ResultMigrate>(query, parameters).ToList();

            //Update IsVAT
            var company = _context.Company.Where(c => c.Id == this._currentProfile.Company.Id).FirstOrDefault();
            // Only the company types 10, 40 and 50 make IsVat true; every other type sets it to
            // false.
            var companyVAT = new List<int> { 10, 40, 50 };
            company.IsVat = companyVAT.Contains((int)company.CompanyType);
            _context.SaveChanges();

            //Update Excluse vat
            var settingGlobal = _settingGlobalHandler.FindSettings(_currentProfile.Company.Id);
            // UseVatExclusive is the inverse of InclusiveVatDocument, and null stays null. For
            // example, true gives false, false gives true, and null gives null.
            settingGlobal.UseVatExclusive = settingGlobal.InclusiveVatDocument == null ? (bool?)null : !settingGlobal.InclusiveVatDocument.GetValueOrDefault();
            // Writes the whole settings object back for the company, so every field read above is
            // stored again with the new flag.
            _settingGlobalHandler.ReplaceSettings(_currentProfile.Company.Id, settingGlobal);
        }

        public void MigrateRolePermission()
        {
            // Shared roles are loaded without tracking because they are only read, as targets for
            // remapping.
            var roles = _context.Role.AsNoTracking().Where(c => c.IsShare).ToList();

            // Role is included so that cu.Role.Permission below is loaded along with each company
            // user.
            var companyUsers = _context.CompanyUser.Include("Role").Where(c => c.CompanyId == this._currentProfile.Company.Id).ToList();
            var migratePermission = new Extensions.MigratePermissionExtension(_context);
            companyUsers.ForEach(cu =>
            {
                // Model permissions are taken from the user's original role, before RoleId is
                // changed below. RoleId must be non-null here, or .Value throws.
                var modelPermission = migratePermission.getModelPermissions(cu.RoleId.Value);

                //Owner
                if (cu.RoleId == 11 || cu.RoleId == 13)
                {
                    // Roles 11 and 13 both map to role 4, and skip the shared-role match.
                    cu.RoleId = 4; //Admin
                }
                else
                {
                    // A candidate is a shared role with the same Permission as the user's current
                    // role and a PermissionAdvance other than "0". When there is no candidate,
                    // RoleId is left unchanged.
                    var roleSameModel = roles.Where(c => c.Permission == cu.Role.Permission && c.PermissionAdvance != "0");
                    if (roleSameModel != null && roleSameModel.Count() > 0)
                    {
                        var role = roleSameModel.FirstOrDefault();
                        cu.RoleId = role.Id;
                    }
                }

                // The permission value is built from the possibly new RoleId together with the
                // permissions captured from the old role.
                cu.Permission = migratePermission.PermissionGroupToAdvance(cu.RoleId.Value, modelPermission);
            });

            // One save commits all the role and permission changes for the company's users
            // together.
            _context.SaveChanges();

            // The seeding procedure runs only when the company has no CompanyUserPermission rows,
            // so repeated runs do not seed again.
            if (_context.CompanyUserPermission.AsNoTracking().Where(c => c.CompanyId == this._currentProfile.Company.Id).Count() == 0)
            {
                object[] parameterCompany =
                {
                    new SqlParameter { ParameterName = "@companyId", Value = _currentProfile.Company.Id },
                };

                _context.Database.ExecuteSqlCommand("exec MigrateCompanyUserPermission @companyId", parameterCompany);
            }
        }
    }
}
