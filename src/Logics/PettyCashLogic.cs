/*
 * Manages petty cash funds for the current company, where each fund is tied to a chart-of-account
 * entry and held by one user. It plugs into BaseBankingChannelLogic by overriding the Handle*
 * hooks, so the base class drives chart-of-account create, update, remove and tree building while
 * this class reads and writes the PettyCash rows. Every query is scoped through _currentProfile to
 * the company, and the public reads also skip soft-deleted rows. Status changes clear the
 * company's banking-channel cache in Redis, and holder names come from the User table, falling
 * back to the name stored on the fund.
 */
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Resources;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Transactions;

namespace Dallanix.Logic.Logics
{
    public class PettyCashLogic : BaseBankingChannelLogic
    {
        /// <summary>
        /// Reads and writes PettyCash rows; the deleting paths set IsDelete instead of removing
        /// rows.
        /// </summary>
        private IDataHandler<PettyCash> _pettyCashHandler;
        /// <summary>
        /// Used only to resolve the cash holder's display name in _getUserName.
        /// </summary>
        private IDataHandler<User> _userHandler;

        public PettyCashLogic(
            IDataHandler<PettyCash> pettyCashHandler,
            IDataHandler<User> userHandler,
            ICurrentProfile currentProfile,
            IDataHandler<ChartOfAccount> chartOfAccountHandler, 
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, 
            Data.Handlers.BookOfAccountMongoHandler bookOfAccountMongoHandler, 
            IRedisBankingChannelsService redisBankingChannelsService,
            IRedisExpenseCategoriesService redisExpenseCategoriesService,
            IRedisChartOfAccountProductService redisChartOfAccountProductService,
            IFeatureToggle featureToggle):base(
                currentProfile,
                chartOfAccountHandler,
                systemChartOfAccountHandler,
                bookOfAccountMongoHandler,
                redisBankingChannelsService,
                redisExpenseCategoriesService,
                redisChartOfAccountProductService,
                featureToggle
            )
        {
            _pettyCashHandler = pettyCashHandler;
            _userHandler = userHandler;
        }

        public IList<PettyCashResult> GetPettyCashList(
            BankingChannelsStatus? bankingChannelsStatus = null)
        {
            // Users without BankAndCreditCardManage see only the funds they hold themselves.
            var hasViewPermission = _currentProfile.HasPermission(ModulePermissionAdvance.BankAndCreditCardManage);

            var mainQuery = _pettyCashHandler.GetQuery(b =>
                b.CompanyId == _currentProfile.Company.Id && !b.IsDelete && (
                    hasViewPermission || _currentProfile.User.Id == b.CashHolderId),
                b => b.CashHolder,
                b => b.ChartOfAccount);

            // bankingChannelsStatus.HasValue is the condition given to AddCondition for the status
            // filter. ToList materializes before Select, so _getUserName runs in memory and makes
            // one user lookup per row. Sorting by Id descending puts the newest funds first.
            var result = mainQuery
                .AddCondition(() => bankingChannelsStatus.HasValue,
                b => b.Status == bankingChannelsStatus)
                .ToList()
                .Select(b => new PettyCashResult()
                {
                    Id = b.Id,
                    Name = b.Name,
                    CashHolderId = b.CashHolderId,
                    Description = b.Description,
                    CashLimit = b.CashLimit,
                    ChartOfAccountId = b.ChartOfAccountId,
                    CashHolderName = _getUserName(b),
                    Url = GetLogoUrl(BankingChannelType.PettyCash),
                    Status = b.Status,
                    StatusString = b.Status.ToString(),
                    RemainingBalance = b.RemainingBalance
                })
                .OrderByDescending(o => o.Id)
                .ToList();

            return result;
        }

        public PettyCashResult GetPettyCash(long id)
        {
            // The lookup is scoped to the company and excludes soft-deleted rows, so a deleted
            // fund is reported as missing.
            var model = _pettyCashHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete && b.Id == id, b => b.ChartOfAccount);
            if (model == null)
                throw new Exception("Document does not exists.");
            // The mapping helper fills the common fields. Holder name and status are then set
            // explicitly on the result.
            var result = MappingEntitiesHelper.MappingData(model, new  PettyCashResult());
            result.CashHolderName = _getUserName(model);
            result.Status = model.Status;
            result.StatusString = model.Status.ToString();
            return result;
        }

        public bool ChangeStatus(long Id, BankingChannelsStatus newStatus)
        {
            // The lookup is scoped to the company through HandleOwnChannelFindById.
            var model = (PettyCash)HandleOwnChannelFindById(Id);

            if(model == null)
            {
                throw new Exception("Document does not exists.");
            }

            model.Status = newStatus;

            var result = _pettyCashHandler.Save(CreateUpdateMode.Update, model);

            // The cached banking-channel list for the company is dropped so the next read sees the
            // new status.
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);


            // True when Save reports at least one affected row.
            return result > 0;
        }

        public string _getUserName(PettyCash pettyCash)
        {
            // When no user matches, the name stored on the fund is returned unchanged.
            User cashier = _userHandler.Find(u => u.Id == pettyCash.CashHolderId);
            string userName = pettyCash.CashHolderName;
            if (cashier != null)
            {
                // Email is used only when both name parts are null. If just one is null, C#
                // concatenates it as empty, so Firstname "Ann" with Lastname null gives "Ann ".
                userName = (cashier.Firstname == null && cashier.Lastname == null) ? cashier.Email : cashier.Firstname + " " + cashier.Lastname;
            }

            return userName;

        }
        public PettyCash FindById(long id)
        {
            return (PettyCash)HandleOwnChannelFindById(id);          
        }

        protected override void HandleBankChannel(ChartOfAccountTreeResult node, List<long> ChartIds)
        {
            // All of the company's live funds whose chart id is in ChartIds are loaded, and then
            // the one on this node is picked in memory. The node is left untouched when there is
            // no match.
            var item = _pettyCashHandler
                .FindList(c => c.CompanyId == _currentProfile.Company.Id 
                && !c.IsDelete 
                && c.ChartOfAccountId != null 
                && ChartIds.Contains(c.ChartOfAccountId.Value),
                c => c.CashHolder)
                .ToList()
                .Where(c => c.ChartOfAccountId == node.Id)
                .FirstOrDefault();
            if (item != null)
            {
                node.PettyCash = new PettyCashModel()
                {
                    Id = item.Id,
                    Name = item.Name,
                    CashHolderId = item.CashHolderId,
                    Description = item.Description,
                    CashLimit = item.CashLimit,
                    CashHolderName = _getUserName(item)
                };
                node.BankingChannelType = BankingChannelType.PettyCash;
            }
        }

        /// <summary>
        /// Runs inside the caller's InvoicingEntities context, so the new fund is added there and
        /// persisted when that context saves.
        /// </summary>
        protected override void HandleCreateBankChannel(ChartOfAccount coa, InvoicingEntities context)
        {
            if (coa.PettyCash != null)
            {
                // The assignment makes pettyCash the same instance as coa.PettyCash, so the
                // incoming object itself is reset and added with a fresh Id, company, Active
                // status and zero balance.
                var original = coa.PettyCash;
                var pettyCash = new PettyCash();
                pettyCash = original;
                pettyCash.Id = 0;
                pettyCash.CompanyId = _currentProfile.Company.Id;
                pettyCash.IsDelete = false;
                pettyCash.ModifiedOn = DateTime.Now;
                pettyCash.CreatedOn = DateTime.Now;
                // coa.Id is read here, so the chart-of-account row is expected to have its Id
                // already.
                pettyCash.ChartOfAccountId = coa.Id;
                pettyCash.Status = BankingChannelsStatus.Active;
                pettyCash.RemainingBalance = 0m;
                context.PettyCash.Add(pettyCash);               
                var cultureTH = new System.Globalization.CultureInfo("th-TH");
                var cultureEN = new System.Globalization.CultureInfo("en-US");
                // Both chart names are the localized PettyCash label plus " - " plus the fund
                // name, once for th-TH and once for en-US. For a fund named "Front Desk" this
                // gives "<label> - Front Desk".
                coa.NameLocal = LblAccountingHubShared.ResourceManager.GetString(BankingChannelType.PettyCash.ToString(), cultureTH)
                    + " - " + coa.PettyCash.Name;
                coa.NameForeign = LblAccountingHubShared.ResourceManager.GetString(BankingChannelType.PettyCash.ToString(), cultureEN)
                    + " - " + coa.PettyCash.Name;
                coa.IsBank = true;
            }
        }

        protected override int HandleRemoveBankChannel(ChartOfAccount coa, List<long> ChartIds)
        {
            // The fund is matched on chart id alone.
            var pettyCash = (PettyCash)HandleFindCharOfAccountById(coa.Id);

            // A fund used as the payroll account cannot be removed. Its Id is compared with
            // PayrollBankAccountId, and the check is skipped when the preference is missing, null
            // or 0.
            if (pettyCash != null && _currentProfile.Company.PayrollPreferences != null)
            {
                if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.HasValue)
                {
                    if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value != 0 && pettyCash != null)
                    {
                        if (pettyCash.Id == _currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value)
                        {
                            throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAPayroll, MessageTypes.Error, "This account can't be deleted, since it has already been used in a payroll setting.");
                        }
                    }
                }
            }

            if (pettyCash != null)
            {
                // Every live fund of the company whose chart id is in ChartIds is soft-deleted,
                // not only the one found for coa.
                var list = _pettyCashHandler
                    .FindList(c => c.CompanyId == _currentProfile.Company.Id
                    && c.ChartOfAccountId != null
                    && ChartIds.Contains(c.ChartOfAccountId.Value)
                    && !c.IsDelete)
                    .ToList();
                list.ForEach(c => { c.IsDelete = true; });
                // Returns the count from Save. The method returns 0 when coa has no fund.
                return _pettyCashHandler.Save(CreateUpdateMode.Update, list.ToArray());
            }
            return 0;
        }

        protected override void HandleUpdateBankChannel(ChartOfAccount coa)
        {
            // A fund with Id 0 is treated as new and any other Id as an edit. A null PettyCash
            // changes nothing.
            var isCreate = (coa.PettyCash != null && coa.PettyCash.Id == 0);
            var isEdit = (coa.PettyCash != null && coa.PettyCash.Id != 0);
            
            if (isCreate)
            {
                var original = coa.PettyCash;
                var pettyCash = new PettyCash();
                pettyCash = original;
                pettyCash.Id = 0;
                pettyCash.CompanyId = _currentProfile.Company.Id;
                pettyCash.IsDelete = false;
                pettyCash.ModifiedOn = DateTime.Now;
                pettyCash.CreatedOn = DateTime.Now;
                pettyCash.ChartOfAccountId = coa.Id;
                pettyCash.Description = coa.PettyCash.Description;
                pettyCash.CashHolderName = coa.PettyCash.CashHolderName;
                pettyCash.Status = BankingChannelsStatus.Active;
                // Unlike HandleCreateBankChannel, this path saves immediately through the handler
                // instead of a shared context.
                _pettyCashHandler.Save(CreateUpdateMode.Add, pettyCash);
                var cultureTH = new System.Globalization.CultureInfo("th-TH");
                var cultureEN = new System.Globalization.CultureInfo("en-US");
                coa.NameLocal = LblAccountingHubShared.ResourceManager.GetString(BankingChannelType.PettyCash.ToString(), cultureTH)
                    + " - " + coa.PettyCash.Name;
                coa.NameForeign = LblAccountingHubShared.ResourceManager.GetString(BankingChannelType.PettyCash.ToString(), cultureEN)
                    + " - " + coa.PettyCash.Name;
                coa.IsBank = true;
            }
            else if (isEdit)
            {
                // Scoped to the company, but soft-deleted rows can still match here.
                var pettyCash = _pettyCashHandler.Find(c =>
                    c.CompanyId == _currentProfile.Company.Id
                    && c.Id == coa.PettyCash.Id);
                if (pettyCash == null)
                {
                    throw new Exception("Document does not exists.");
                }
                // Only the editable fields are copied. Status, RemainingBalance and CreatedOn stay
                // as stored.
                pettyCash.Name = coa.PettyCash.Name;
                pettyCash.CashHolderId = coa.PettyCash.CashHolderId;
                pettyCash.Description = coa.PettyCash.Description;
                pettyCash.CashLimit = coa.PettyCash.CashLimit;
                pettyCash.ModifiedOn = DateTime.Now;
                pettyCash.CashHolderName = coa.PettyCash.CashHolderName;
                _pettyCashHandler.Save(CreateUpdateMode.Update, pettyCash);
                var cultureTH = new System.Globalization.CultureInfo("th-TH");
                var cultureEN = new System.Globalization.CultureInfo("en-US");
                coa.NameLocal = LblAccountingHubShared.ResourceManager.GetString(BankingChannelType.PettyCash.ToString(), cultureTH)
                    + " - " + coa.PettyCash.Name;
                coa.NameForeign = LblAccountingHubShared.ResourceManager.GetString(BankingChannelType.PettyCash.ToString(), cultureEN)
                    + " - " + coa.PettyCash.Name;
                coa.IsBank = true;
            }
        }

        public long FindCharOfAccountFolder(ChartOfAccount coa)
        {
            return HandleFindCharOfAccountFolder(coa);
        }

        /// <summary>
        /// Returns the chart id of the company's system chart entry coded SystemCOA.PettyCash,
        /// which is the folder that petty cash accounts sit under. It returns 0 when no such entry
        /// exists.
        /// </summary>
        protected override long HandleFindCharOfAccountFolder(ChartOfAccount coa)
        {
            return _systemChartOfAccountHandler
                .FindList(c => c.CompanyId == _currentProfile.Company.Id &&
                c.SystemCode == (int)SystemCOA.PettyCash)
                .Select(s => s.ChartOfAccountId)
                .FirstOrDefault();
        }
        protected override object HandleFindCharOfAccountById(long coaId)
        {
            return _pettyCashHandler.Find(b => b.ChartOfAccountId == coaId);
        }
        protected override object HandleOwnChannelFindById(long id)
        {
            // Not filtered on IsDelete, so ChangeStatus and FindById can return soft-deleted
            // funds.
            return _pettyCashHandler.Find(b => b.CompanyId == _currentProfile.Company.Id
                && b.Id == id);
        }
    }
}
