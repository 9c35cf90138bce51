/*
 * Manages a company's bank accounts that are tied to chart-of-account entries, as the bank side of
 * the banking-channel base logic. Public methods list, read and patch the current company's
 * accounts. The protected overrides are the hooks the base calls when a chart entry is created,
 * updated, removed, shown in the tree or placed in a folder. BankLogic supplies logo URLs and the
 * custom-bank test that picks between an account's own bank name and the bank record's name.
 * Status and QR code writes drop the company's banking-channel Redis entry, and removals prune the
 * company's transfer-bank payment settings in Mongo.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data.Resources;
using System.Globalization;
using F = System.Linq.Expressions.Expression<System.Func<Dallanix.Data.BankAccount, bool>>;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data.Models;
using System.Text;
using Dallanix.Data;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Models;
using Dallanix.Logic.Helpers;
using Dallanix.Data.Model;
using Dallanix.Logic.Interfaces;
using System.Linq.Expressions;
using Dallanix.Data.Handlers;
using Dallanix.WebSocket;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Bank Account Class
    /// </summary>
    public class BankAccountLogic : BaseBankingChannelLogic
    {
        IDataHandler<BankAccount> _bankAcctHandler;
        IDataHandler<Bank> _bankHandler;
        BankLogic _bankLogic;
        /// <summary>
        /// System chart-of-account codes for the current, saving and fixed-deposit parent accounts;
        /// HandleFindCharOfAccountFolder filters system entries by this list.
        /// </summary>
        List<int> _bankAccountSystemCodes;
        ChequeLogic _chequeLogic;
        CompanyService _companyService;
        SettingMongoDataHandler _settingMongoDataHandler;
        public BankAccountLogic(IDataHandler<BankAccount> bankAcctHandler,
        IDataHandler<Bank> bankHandler,
        BankLogic bankLogic,
        ChequeLogic chequeLogic,
        ICurrentProfile currentProfile,
        IDataHandler<ChartOfAccount> chartOfAccountHandler,
        IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
        BookOfAccountMongoHandler bookOfAccountMongoHandler,
        IRedisBankingChannelsService redisBankingChannelsService,
        IRedisExpenseCategoriesService redisExpenseCategoriesService,
        IRedisChartOfAccountProductService redisChartOfAccountProductService,
        IFeatureToggle featureToggle,
        CompanyService companyService,
        SettingMongoDataHandler settingMongoDataHandler)
            : base(currentProfile,
                 chartOfAccountHandler,
                 systemChartOfAccountHandler,
                 bookOfAccountMongoHandler,
                 redisBankingChannelsService,
                 redisExpenseCategoriesService,
                 redisChartOfAccountProductService,
                 featureToggle)
        {
            _bankAcctHandler = bankAcctHandler;
            _bankHandler = bankHandler;
            _bankLogic = bankLogic;
            _chequeLogic = chequeLogic;
            _companyService = companyService;
            _settingMongoDataHandler = settingMongoDataHandler;

            // ChangeStatus and SaveQRCode use this service to drop the company's banking-channel
            // entry.
            this._redisBankingChannelsService = redisBankingChannelsService;
            _bankAccountSystemCodes = new List<int>()
            {
                (int)Data.ConfigSystemCoa.BankAccountCurrent,
                (int)Data.ConfigSystemCoa.BankAccountSaving,
                (int)Data.ConfigSystemCoa.BankAccountFixed,

            };


        }


        /// <summary>
        /// Lists the current company's non-deleted accounts, optionally only those with one status,
        /// projected to results with logo URLs and a display bank name.
        /// </summary>
        public IList<BankAccountResult> GetBankList(BankingChannelsStatus? bankingChannelsStatus = null)
        {
            var queryConditions = _bankAcctHandler.GetQuery(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete, b => b.Bank, b => b.ChartOfAccount);
            // The status predicate is attached together with a check on whether a status was
            // passed, so a null argument keeps all statuses. ToList runs the query before Select,
            // so the projection, which calls BankLogic for logos and does a custom-bank lookup per
            // row, runs in memory.
            return queryConditions.AddCondition(() => bankingChannelsStatus.HasValue, b => b.Status == bankingChannelsStatus).ToList().Select(b => new BankAccountResult
            {
                Id = b.Id,
                AccountName = b.AccountName,
                AccountType = b.AccountType,
                AccountNumber = b.AccountNumber,
                BankCode = b.Bank.BankCode,
                BankUrl = _bankLogic.GetLogoUrl(b.Bank),
                Url = _bankLogic.GetLogoUrl(b.Bank),
                QRCodeUrl = b.QRCode,
                BankAccountId = b.Id,
                BankId = b.BankId,
                Branch = b.Branch,
                IsDefault = b.IsDefault,
                ChartOfAccountId = b.ChartOfAccountId,
                Status = b.Status,
                StatusString = b.Status.ToString(),
                BankName = _bankLogic.CheckCustomBank(b.BankId) ? b.BankName : b.Bank.Name,
                IsCustomBank = _bankLogic.CheckCustomBank(b.BankId)
            }).OrderBy(x =>
            {
                // Sort key puts AccountType 3 first, then 1, then 7, then all others, with ties by
                // descending id; ids 10 to 13 with types 1, 7, 3, 5 come out as ids 12, 10, 11,
                // 13.
                return x.AccountType == 3 ? 0 :
                x.AccountType == 1 ? 1 :
                x.AccountType == 7 ? 2 :
                3;
            }).ThenByDescending(o => o.BankAccountId).ToList();
        }

        /// <summary>
        /// Looks up the account only within the current company. If no account matches, it throws
        /// before any mapping happens.
        /// </summary>
        public BankAccountResult GetBank(int id)
        {
            var bankAcct = _bankAcctHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.Id == id);
            if (bankAcct == null)
                throw new Exception("Document does not exists.");
            // The bank record is found by id alone, without a company filter.
            var bank = _bankHandler.Find(b => b.Id == bankAcct.BankId);

            // Matching fields are copied first, then the ids, logo URLs, status text and display
            // name are overwritten from the account and its bank record.
            var bankData = MappingEntitiesHelper.MappingData<BankAccount, BankAccountResult>(bankAcct, new BankAccountResult());
            bankData.Id = bankAcct.Id;
            bankData.BankCode = bank.BankCode;
            bankData.BankAccountId = bankAcct.Id;
            bankData.BankUrl = _bankLogic.GetLogoUrl(bank);
            bankData.Url = _bankLogic.GetLogoUrl(bank);
            bankData.QRCodeUrl = bankAcct.QRCode;
            bankData.Status = bankAcct.Status;
            bankData.StatusString = bankAcct.Status.ToString();
            // Custom banks keep the name typed on the account; others use the bank record's name.
            bankData.BankName = _bankLogic.CheckCustomBank(bankAcct.BankId) ? bankAcct.BankName : bank.Name;
            bankData.IsCustomBank = _bankLogic.CheckCustomBank(bankAcct.BankId);

            return bankData;
        }

        /// <summary>
        /// Sets a new status on one of the current company's accounts; throws when the id is not
        /// found there, and returns whether the patch saved at least one row.
        /// </summary>
        public bool ChangeStatus(long Id, BankingChannelsStatus newStatus)
        {
            var bankAcct = (BankAccount)HandleOwnChannelFindById(Id);
            if (bankAcct == null)
            {
                throw new Exception("Document does not exists.");
            }

            bankAcct.Status = newStatus;
            var result = _bankAcctHandler.Save(CreateUpdateMode.Patch, bankAcct);

            // Removes the company's banking-channel Redis entry after the save, whether or not the
            // save reported changed rows.
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            return result > 0;
        }

        /// <summary>
        /// Stores a QR code path on one of the company's accounts, with the same not-found check,
        /// save and Redis removal as ChangeStatus.
        /// </summary>
        public bool SaveQRCode(long Id, string qrcodePath)
        {
            var bankAcct = (BankAccount)HandleOwnChannelFindById(Id);
            if (bankAcct == null)
            {
                throw new Exception("Bank account does not exists.");
            }

            bankAcct.QRCode = qrcodePath;
            var result = _bankAcctHandler.Save(CreateUpdateMode.Patch, bankAcct);

            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            return result > 0;
        }

        /// <summary>
        /// Returns the QR code path stored by SaveQRCode for an account of the current company.
        /// </summary>
        public string GetCurrentQRCode(long Id)
        {
            var bankAcct = (BankAccount)HandleOwnChannelFindById(Id);

            return bankAcct.QRCode;
        }

        public BankAccount FindById(long Id)
        {
            var bankAcct = (BankAccount)HandleOwnChannelFindById(Id);
            return bankAcct;
        }

        /// <summary>
        /// Gets a database context, so the new account is added to that context rather than saved
        /// here; nothing happens when the chart entry has no bank account or its BankId is 0.
        /// </summary>
        protected override void HandleCreateBankChannel(ChartOfAccount coa, InvoicingEntities context)
        {
            if (coa.BankAccount != null && coa.BankAccount.BankId != 0)
            {
                var newBankAcct = coa.BankAccount;
                var bankAcct = new BankAccount();

                // The fresh instance is replaced by the incoming object, so coa.BankAccount itself
                // is reset to a new, undeleted, WaitApprove row of this company linked to coa.Id.
                bankAcct = newBankAcct;
                bankAcct.Id = 0;
                bankAcct.CompanyId = _currentProfile.Company.Id;
                bankAcct.IsDelete = false;
                bankAcct.ModifiedOn = DateTime.Now;
                bankAcct.CreatedOn = DateTime.Now;
                bankAcct.ChartOfAccountId = coa.Id;
                bankAcct.Status = BankingChannelsStatus.WaitApprove;

                if (_bankLogic.CheckCustomBank(bankAcct.BankId))
                {
                    bankAcct.BankName = coa.BankAccount.BankName;
                }

                context.BankAccount.Add(bankAcct);

                // The chart entry is renamed from the bank and account number and flagged as a
                // bank entry.
                var coaName = _getBankName(bankAcct);

                coa.NameLocal = coaName.Item1;
                coa.NameForeign = coaName.Item2;
                coa.IsBank = true;
            }
        }

        /// <summary>
        /// Chooses by the incoming account: Id 0 with a BankId means a new account, a non-zero Id
        /// with a BankId means an edit, and a missing account or BankId 0 changes nothing.
        /// </summary>
        protected override void HandleUpdateBankChannel(ChartOfAccount coa)
        {
            var isCreateNewBank = coa.BankAccount != null && coa.BankAccount.Id == 0 && coa.BankAccount.BankId != 0;
            var isEditBank = coa.BankAccount != null && coa.BankAccount.Id != 0 && coa.BankAccount.BankId != 0;

            if (isCreateNewBank)
            {
                var newBankAcct = coa.BankAccount;
                var bankAcct = new BankAccount();

                bankAcct = newBankAcct;
                bankAcct.Id = 0;
                bankAcct.CompanyId = _currentProfile.Company.Id;
                bankAcct.IsDelete = false;
                bankAcct.ModifiedOn = DateTime.Now;
                bankAcct.CreatedOn = DateTime.Now;
                bankAcct.ChartOfAccountId = coa.Id;
                bankAcct.Status = BankingChannelsStatus.WaitApprove;

                if (_bankLogic.CheckCustomBank(bankAcct.BankId))
                {
                    bankAcct.BankName = coa.BankAccount.BankName;
                }

                // Unlike HandleCreateBankChannel, the new account is saved at once through the
                // handler.
                _bankAcctHandler.Save(CreateUpdateMode.Add, bankAcct);

                var coaName = _getBankName(bankAcct);
                coa.NameLocal = coaName.Item1;
                coa.NameForeign = coaName.Item2;
                coa.IsBank = true;
            }
            else if (isEditBank)
            {//แก้ไขธนาคาร
                var bankAcctId = coa.BankAccount.Id;
                // The edit looks the account up within the current company and copies only bank,
                // name, number, type and branch; status, QR code and default flag stay as stored.
                var bankAcct = _bankAcctHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == bankAcctId);

                bankAcct.BankId = coa.BankAccount.BankId;
                bankAcct.AccountName = coa.BankAccount.AccountName;
                bankAcct.AccountNumber = coa.BankAccount.AccountNumber;
                bankAcct.AccountType = coa.BankAccount.AccountType;
                bankAcct.Branch = coa.BankAccount.Branch;
                bankAcct.ModifiedOn = DateTime.Now;

                if (_bankLogic.CheckCustomBank(bankAcct.BankId))
                {
                    bankAcct.BankName = coa.BankAccount.BankName;
                }

                // Transfer-bank settings are pruned only when the patch saved rows and the stored
                // status is Cancel.
                if (_bankAcctHandler.Save(CreateUpdateMode.Patch, bankAcct) > 0)
                {
                    //cancel approve then remove bank payment info setting.
                    if (bankAcct.Status == BankingChannelsStatus.Cancel)
                    {
                        RemoveBankPaymentInfoSetting(new List<long>() { bankAcct.Id });
                    }

                }

                var coaName = _getBankName(bankAcct);
                coa.NameLocal = coaName.Item1;
                coa.NameForeign = coaName.Item2;
                coa.IsBank = true;

            }
        }

        /// <summary>
        /// Refuses to delete when the account linked to the chart entry is used by a cheque or is
        /// the company's payroll account; otherwise soft-deletes accounts and returns the saved row
        /// count, or 0 when no account is linked.
        /// </summary>
        protected override int HandleRemoveBankChannel(ChartOfAccount coa, List<long> ChartIds)
        {
            // The link is looked up by chart id alone, not by company.
            var checkIfCOAAssortedToBankAccount = (BankAccount)HandleFindCharOfAccountById(coa.Id);
            if (checkIfCOAAssortedToBankAccount != null)
            {
                var chq = _chequeLogic.FindUsedBankAccount(checkIfCOAAssortedToBankAccount.Id);
                if (chq != null)
                {
                    throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInACheque, Data.Exceptions.MessageTypes.Danger,
                   "This account can't be deleted, since it has already been used in a cheque setting.");
                }

                // Each level is checked before the next is read, so missing preferences, a null
                // payroll id or a payroll id of 0 never block the delete.
                if (_currentProfile.Company.PayrollPreferences != null)
                {

                    if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.HasValue)
                    {
                        if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value != 0)
                        {
                            if (checkIfCOAAssortedToBankAccount.Id == _currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value)
                            {
                                throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAPayroll, Data.Exceptions.MessageTypes.Danger,
                                "This account can't be deleted, since it has already been used in a payroll setting.");
                            }
                        }
                    }
                }



                // Soft-deletes every non-deleted account of the company whose chart id is in
                // ChartIds, not just the one found above.
                var bAcct = _bankAcctHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ChartOfAccountId != null && ChartIds.Contains(c.ChartOfAccountId.Value) && !c.IsDelete).ToList();
                bAcct.ForEach(c => c.IsDelete = true);

                var result = _bankAcctHandler.Save(CreateUpdateMode.Patch, bAcct.ToArray());

                if (result > 0)
                {
                    var bankAccountIds = bAcct.Select(s => s.Id).ToList();

                    // Only after a save that changed rows are the deleted ids removed from the
                    // transfer-bank settings.
                    RemoveBankPaymentInfoSetting(bankAccountIds);

                }

                return result;
            }

            return 0;
        }
        /// <summary>
        /// Fills a tree node's bank details when a non-deleted company account is linked to the
        /// node's chart id, and marks the node as a bank channel.
        /// </summary>
        protected override void HandleBankChannel(ChartOfAccountTreeResult node, List<long> ChartIds)
        {
            // Loads accounts for all ChartIds with their bank, then picks the one for this node in
            // memory; any further match is ignored.
            var bankAcct = _bankAcctHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.ChartOfAccountId != null && ChartIds.Contains(c.ChartOfAccountId.Value), c => c.Bank).ToList()
            .Where(c => c.ChartOfAccountId == node.Id).FirstOrDefault();

            if (bankAcct != null)
            {
                node.BankAccount = new BankAccountModel
                {
                    Id = bankAcct.Id,
                    BankAccountId = bankAcct.Id,
                    BankId = bankAcct.Bank.Id,
                    BankName = _bankLogic.CheckCustomBank(bankAcct.BankId) ? bankAcct.BankName : bankAcct.Bank.Name,
                    AccountName = bankAcct.AccountName,
                    AccountNumber = bankAcct.AccountNumber,
                    Branch = bankAcct.Branch,
                    AccountType = (BankAccountType)bankAcct.AccountType,
                    IsCustomBank = _bankLogic.CheckCustomBank(bankAcct.BankId)
                };
                node.BankingChannelType = BankingChannelType.Bank;
            }
        }

        /// <summary>
        /// Builds the chart entry names as (local, foreign), each ending with the account number.
        /// </summary>
        private Tuple<string, string> _getBankName(BankAccount bank)
        {
            var thaiCulture = new CultureInfo("th-TH");
            var englishCulture = new CultureInfo("en-US");


            string thaiName = "";
            string englishName = "";

            var bankTemp = _bankHandler.Find(c => c.Id == bank.BankId);

            // A custom bank uses the account's own BankName; otherwise the bank record's Name is
            // the resource key for the th-TH text.
            thaiName = bankTemp.IsCustomBank ? bank.BankName :
            Data.Resources.LblBank.ResourceManager.GetString(bankTemp.Name, thaiCulture);

            //clean สำหรับบัญชี Dallanix
            thaiName = thaiName.Replace("ธนาคาร", string.Empty).Replace("จำกัด", string.Empty).Replace("(ไทย)", string.Empty).Replace("(มหาชน)", string.Empty);


            // For a custom bank the foreign name reuses the local name after the stripping above;
            // otherwise it comes from the en-US resource. Example: custom name ABC with account
            // 123 gives ("ABC 123", "ABC 123").
            englishName = bankTemp.IsCustomBank ? thaiName :
            Data.Resources.LblBank.ResourceManager.GetString(bankTemp.Name, englishCulture);
            thaiName = string.Format("{0} {1}", thaiName, bank.AccountNumber);
            englishName = string.Format("{0} {1}", englishName, bank.AccountNumber);

            // Only the local name is trimmed, so spaces left by the stripping can remain in the
            // foreign one.
            return Tuple.Create(thaiName.Trim(), englishName);
        }

        public long FindCharOfAccountFolder(ChartOfAccount coa)
        {
            return HandleFindCharOfAccountFolder(coa);
        }
        /// <summary>
        /// Returns the chart id of the system parent for the account's type; a code with no system
        /// entry for the company yields the default 0.
        /// </summary>
        protected override long HandleFindCharOfAccountFolder(ChartOfAccount coa)
        {
            var systemCOAs = _systemChartOfAccountHandler.FindList(c => _bankAccountSystemCodes.Contains(c.SystemCode) && c.CompanyId == _currentProfile.Company.Id).ToList();

            var baseCurrent = systemCOAs.Where(c => c.SystemCode == (int)ConfigSystemCoa.BankAccountCurrent).Select(s => s.ChartOfAccountId).FirstOrDefault();
            var baseSaving = systemCOAs.Where(c => c.SystemCode == (int)ConfigSystemCoa.BankAccountSaving).Select(s => s.ChartOfAccountId).FirstOrDefault();
            var baseFixed = systemCOAs.Where(c => c.SystemCode == (int)ConfigSystemCoa.BankAccountFixed).Select(s => s.ChartOfAccountId).FirstOrDefault();


            // Types other than current, saving and fixed deposit fall back to the current-account
            // parent.
            switch ((BankAccountType)coa.BankAccount.AccountType)
            {
                case BankAccountType.Current:
                    return baseCurrent;
                case BankAccountType.Saving:
                    return baseSaving;
                case BankAccountType.FixedDeposit:
                    return baseFixed;
            }

            return baseCurrent;
        }

        /// <summary>
        /// Finds an account by linked chart id only, with no company or delete filter.
        /// </summary>
        protected override object HandleFindCharOfAccountById(long coaId)
        {
            var bank = _bankAcctHandler.Find(b => b.ChartOfAccountId == coaId);

            return bank;
        }

        /// <summary>
        /// Finds an account by id within the current company; the status, QR code and lookup
        /// methods go through it.
        /// </summary>
        protected override object HandleOwnChannelFindById(long id)
        {
            var bank = _bankAcctHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.Id == id);

            return bank;
        }

        /// <summary>
        /// Removes the given account ids from the company's transfer-bank payment settings.
        /// </summary>
        protected bool RemoveBankPaymentInfoSetting(List<long> bankAccountIds)
        {
            var paymentInfo = _settingMongoDataHandler.FindSettings(_currentProfile.Company.Id);

            // Any missing link in the settings chain leaves removeCount null, and null > 0 is
            // false, so the method returns true without writing.
            var removeCount = paymentInfo?.PaymentInfoSettings?.TransferBanks?
                .RemoveAll(c => bankAccountIds.Contains(c));

            if (removeCount > 0)
            {
                // Settings are replaced only when at least one id was removed; a successful
                // replace is followed by DeleteCompany on the company service for the same company
                // id, and the replace result is returned.
                var result = _settingMongoDataHandler.ReplaceSettings(_currentProfile.Company.Id, paymentInfo);

                if (result == true)
                    _companyService.DeleteCompany(_currentProfile.Company.Id);

                return result;
            }
            return true;
        }
    }

}
