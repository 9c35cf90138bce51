/*
 * Manages petty cash funds that sit beside chart-of-account entries for the current company,
 * acting as the petty cash variant of the banking channels handled by BaseBankingChannel. Public
 * reads list or fetch live funds and attach a cash holder display name built from the linked user.
 * The overridden hooks keep a fund in step with its account: they attach fund details to tree
 * nodes, add or update a fund when an account is created or edited, and soft-delete funds when
 * accounts are removed. Every query is scoped to the company in the current profile except the
 * lookups by chart id in HandleUpdateBankChannel and HandleFindCharOfAccountById.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Models.BankingChannel;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using static Dallanix.Logic.Models.BankingChannel.BankingResult;
using static Dallanix.Logic.Models.BankingReconciliation.ReconcileViewModelSummary;

namespace Dallanix.Logic.Logics.BankingChannel
{
    public class PettyCashLogic : BaseBankingChannel
    {
        #region Variable
        private IDataHandler<PettyCash> _pettyCashHandler;
        private IDataHandler<User> _userHandler;
        #endregion

        #region Constructor
        public PettyCashLogic(IDataHandler<PettyCash> pettyCashHandler
            , IDataHandler<User> userHandler
            , ICurrentProfile currentProfile
            , IDataHandler<ChartOfAccount> chartOfAccountHandler
            , IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler
            , BookOfAccountMongoHandler bookOfAccountMongoHandler
            , IWebSocket webSocket
            , IProductService productService)
            : base(currentProfile, chartOfAccountHandler, systemChartOfAccountHandler, bookOfAccountMongoHandler, webSocket, productService)
        {
            _pettyCashHandler = pettyCashHandler;
            _userHandler = userHandler;
        }
        #endregion

        #region Method
        public IList<PettyCashResult> GetPettyCashList()
        {
            // Live funds of the current company are loaded with their cash holder and chart loaded
            // eagerly, since each row reads CashHolder for its name, then sorted by CashHolderId
            // from highest to lowest.
            var pettyCashList = _pettyCashHandler.FindList(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete,
                b => b.CashHolder, b=> b.ChartOfAccount)
                .Select(b => new PettyCashResult
                {
                    Id = b.Id,
                    Name = b.Name,
                    CashHolderId = b.CashHolderId,
                    Description = b.Description,
                    CashLimit = b.CashLimit,
                    ChartOfAccountId = b.ChartOfAccountId,
                    CashHolderName = _getUserName(b.CashHolder),
                    Url = GetLogoUrl(BankingChannelType.PettyCash)
                }).OrderByDescending(o => o.CashHolderId).ToList();

            return pettyCashList;
        }

        public PettyCashResult GetPettyCash(long id)
        {
            // Find returns null for a missing, deleted or foreign id, and null is then returned.
            var pettyCash = _pettyCashHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete && b.Id == id, b => b.ChartOfAccount);
            if (pettyCash == null)
                return null;
            // The fund query above does not load CashHolder, so the holder is fetched by id before
            // the name is built.
            var user = _userHandler.Find(u => u.Id == pettyCash.CashHolderId);
            var pettyCashResult = MappingEntitiesHelper.MappingData(pettyCash, new PettyCashResult());
            pettyCashResult.CashHolderName = _getUserName(user);

            return pettyCashResult;
        }

        /// <summary>
        /// Uses the full name when either part is set, else the email; with Firstname "Ana" and
        /// Lastname null the result is "Ana " because concatenating null adds nothing but the space
        /// stays.
        /// </summary>
        private string _getUserName(User user)
        {
            if (user.Firstname != null || user.Lastname != null)
                return user.Firstname + " " + user.Lastname;
            return user.Email;
        }
        #endregion

        #region Override Method
        protected override void HandleBankChannel(ChartOfAccountTreeResult node, List<long> ChartIds)
        {
            // All live funds for the given chart ids are loaded, but only the one linked to this
            // node is used; a node without a fund is left unchanged.
            var banks = _pettyCashHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.ChartOfAccountId.HasValue && ChartIds.Contains(c.ChartOfAccountId.Value), c => c.CashHolder).ToList();
            var bank = banks.Where(c => c.ChartOfAccountId == node.Id).FirstOrDefault();

            if (bank != null)
            {
                node.PettyCash = new PettyCashModel
                {
                    Id = bank.Id,
                    Name = bank.Name,
                    CashHolderId = bank.CashHolderId,
                    Description = bank.Description,
                    CashLimit = bank.CashLimit
                };
            }
        }

        /// <summary>
        /// Has no effect when the account carries no fund.
        /// </summary>
        protected override void HandleCreateBankChannel(ChartOfAccount coa, InvoicingEntities context)
        {
            if (coa.PettyCash != null)
            {
                var pettyCash = coa.PettyCash;
                var cloned = new PettyCash();
                // From here on the fund object carried on coa is the one being changed, so
                // coa.PettyCash sees the same reset fields.
                cloned = pettyCash;
                // Id is reset to 0 so the context inserts the fund as a new row; it is only added
                // to the context here and is written when the caller saves that context.
                cloned.Id = 0;
                cloned.CompanyId = _currentProfile.Company.Id;
                cloned.IsDelete = false;
                cloned.ModifiedOn = DateTime.Now;
                cloned.CreatedOn = DateTime.Now;
                cloned.ChartOfAccountId = coa.Id;
                context.PettyCash.Add(cloned);

                // The account takes the fund's name in both languages and is marked as a bank, so
                // it is treated as a banking channel.
                coa.NameLocal = coa.PettyCash.Name;
                coa.NameForeign = coa.PettyCash.Name;
                coa.IsBank = true;
            }

        }

        protected override int HandleRemoveBankChannel(ChartOfAccount coa, List<long> ChartIds)
        {
            // Throws when no fund is linked to this account, so removal stops before any payroll
            // check or save.
            var pettyCash = (PettyCash)HandleFindCharOfAccountById(coa.Id);
            // Deletion is blocked only when payroll preferences exist and hold a nonzero
            // PayrollBankAccountId equal to this fund's Id; a missing or zero setting skips the
            // check.
            if (_currentProfile.Company.PayrollPreferences != null)
            {
                if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.HasValue)
                {
                    if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value != 0)
                    {
                        if (pettyCash != null)
                        {
                            if (pettyCash.Id == _currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value)
                                throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAPayroll, Dallanix.Data.Exceptions.MessageTypes.Show, "This account can't be deleted, since it has already been used in a payroll setting.");
                        }
                    }
                }
            }

            // Funds are soft-deleted by setting IsDelete rather than removed, for every live fund
            // of the company whose account is in ChartIds, and the save result is returned to the
            // caller.
            var pettyCashs = _pettyCashHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ChartOfAccountId.HasValue && ChartIds.Contains(c.ChartOfAccountId.Value) && !c.IsDelete).ToList();
            pettyCashs.ForEach(c => c.IsDelete = true);
            return _pettyCashHandler.Save(CreateUpdateMode.Modified, pettyCashs.ToArray());

        }

        protected override void HandleUpdateBankChannel(ChartOfAccount coa)
        {
            // A new fund is added only when this account has no live fund yet.
            var existing = _pettyCashHandler.Find(b => b.ChartOfAccountId == coa.Id && !b.IsDelete);

            // An Id of 0 means a new fund; a nonzero Id means an edit, and a null fund means
            // neither so nothing happens.
            var isAdd = coa.PettyCash != null && coa.PettyCash.Id == 0 && existing == null;
            var isUpdate = coa.PettyCash != null && coa.PettyCash.Id != 0;

            if (isAdd)
            {
                var pettyCash = coa.PettyCash;
                var cloned = new PettyCash();
                cloned = pettyCash;
                cloned.Id = 0;
                cloned.CompanyId = _currentProfile.Company.Id;
                cloned.IsDelete = false;
                cloned.ModifiedOn = DateTime.Now;
                cloned.CreatedOn = DateTime.Now;
                cloned.ChartOfAccountId = coa.Id;
                // Unlike the create hook, the fund is saved at once through the handler rather
                // than added to a context.
                _pettyCashHandler.Save(CreateUpdateMode.Added, cloned);

                coa.NameLocal = coa.PettyCash.Name;
                coa.NameForeign = coa.PettyCash.Name;
                coa.IsBank = true;
            }
            else if (isUpdate)
            {
                var pettyCashId = coa.PettyCash.Id;
                // The fund must belong to the current company; otherwise the update stops with
                // DocumentCannotBeSaved.
                var pettyCash = _pettyCashHandler.Find(c => c.Id == pettyCashId && c.CompanyId == _currentProfile.Company.Id);
                if (pettyCash == null)
                    throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, Data.Exceptions.MessageTypes.Show, ExceptionCode.DocumentCannotBeSaved.ToString());
                // Only name, holder, description and limit are copied from the request; the
                // company, the chart link and the delete flag keep their stored values.
                pettyCash.Name = coa.PettyCash.Name;
                pettyCash.CashHolderId = coa.PettyCash.CashHolderId;
                pettyCash.Description = coa.PettyCash.Description;
                pettyCash.CashLimit = coa.PettyCash.CashLimit;
                pettyCash.ModifiedOn = DateTime.Now;
                _pettyCashHandler.Save(CreateUpdateMode.Modified, pettyCash);

                coa.NameLocal = coa.PettyCash.Name;
                coa.NameForeign = coa.PettyCash.Name;
                coa.IsBank = true;
            }
        }

        /// <summary>
        /// Public entry point to the protected folder lookup below.
        /// </summary>
        public long FindCharOfAccountFolder(ChartOfAccount coa)
        {
            var chartOfAccounts = HandleFindCharOfAccountFolder(coa);
            return chartOfAccounts;
        }

        protected override long HandleFindCharOfAccountFolder(ChartOfAccount coa)
        {
            // Returns the chart id of the company's system account with SystemCode 111, or 0 when
            // the company has none.
            return _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode == 111).Select(s => s.ChartOfAccountId).FirstOrDefault();

        }

        protected override object HandleFindCharOfAccountById(long coaId)
        {
            // Matches on the chart id alone, with no company or deletion filter, and throws
            // DocumentCannotBeSaved when nothing is found.
            var obj = _pettyCashHandler.Find(b => b.ChartOfAccountId == coaId);
            if (obj == null)
                throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, Data.Exceptions.MessageTypes.Show, ExceptionCode.DocumentCannotBeSaved.ToString());
            return obj;
        }
        #endregion
    }
}
