/*
 * Manages the current company's credit cards, which act as a banking channel linked to
 * chart-of-account entries. The public methods list or fetch cards as result models, resolving the
 * bank name and logo, and change a card's status. The protected overrides are hooks for the base
 * banking channel logic: they attach card details to tree nodes, add or edit the card tied to an
 * account and soft-delete cards when accounts are removed. Creating or editing a card also renames
 * its account from a localized label plus the card name. Status changes drop the company's cached
 * banking channel entry.
 */
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Data.Resources;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Linq.Expressions;

namespace Dallanix.Logic.Logics
{
    public class CreditCardLogic : BaseBankingChannelLogic
    {
        private IDataHandler<CreditCard> _creditCardHandler;
        private IDataHandler<Bank> _bankHandler;
        /// <summary>
        /// Used to tell custom banks from listed ones, to read a bank's stored name and to build
        /// bank logo URLs.
        /// </summary>
        private BankLogic _bankLogic;

        public CreditCardLogic(IDataHandler<CreditCard> creditCardHandler,
            IDataHandler<Bank> bankHandler,
             BankLogic bankLogic,
             ICurrentProfile currentProfile,
             IDataHandler<ChartOfAccount> chartOfAccountHandler,
             IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
             BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IRedisBankingChannelsService redisBankingChannelsService,
            IRedisExpenseCategoriesService redisExpenseCategoriesService,
            IRedisChartOfAccountProductService redisChartOfAccountProductService,
            IFeatureToggle featureToggle)
            : base(currentProfile, chartOfAccountHandler, systemChartOfAccountHandler, bookOfAccountMongoHandler, redisBankingChannelsService, redisExpenseCategoriesService, redisChartOfAccountProductService, featureToggle)
        {
            _creditCardHandler = creditCardHandler;
            _bankHandler = bankHandler;
            _bankLogic = bankLogic;
        }

        /// <summary>
        /// Returns the company's non-deleted cards, highest Id first, with Bank and ChartOfAccount
        /// passed as includes so the mapping can read b.Bank.
        /// </summary>
        public IList<CreditCardResult> GetCreditCardList(BankingChannelsStatus? bankingChannelsStatus = null)
        {
            var query = _creditCardHandler.GetQuery(b => b.CompanyId == _currentProfile.Company.Id && b.IsDelete == false, b => b.Bank,
                       b => b.ChartOfAccount);

            // The status predicate is paired with a HasValue guard on the optional argument.
            var query2 = query.AddCondition(() => bankingChannelsStatus.HasValue,x => x.Status == bankingChannelsStatus);
            
            // The query is materialized before Select because the mapping calls logo helpers,
            // which a LINQ provider can't translate. Custom banks show the name typed on the card,
            // and other banks show the bank record's name.
            return query2.ToList().Select(b => new CreditCardResult()
            {
                Id = b.Id,
                BankId = b.BankId,
                BankName = b.Bank.IsCustomBank ? b.BankName : b.Bank.Name,
                DueDate = b.DueDate,
                StatementDate = b.StatementDate,
                CashLimit = b.CashLimit,
                CardName = b.CardName,
                CardHolderName = b.CardHolderName,
                CardNumber = b.CardNumber,
                Type = b.Type,
                IsCustomBank = b.Bank.IsCustomBank,
                ChartOfAccountId = b.ChartOfAccountId,
                BankUrl = _bankLogic.GetLogoUrl(b.Bank),
                Url = GetLogoUrl(BankingChannelType.CreditCard),
                Status = b.Status,
                StatusString = b.Status.ToString()
            }).OrderByDescending(o => o.Id).ToList();
        }
        /// <summary>
        /// Throws a plain Exception when the Id is unknown, belongs to another company or is
        /// soft-deleted. After the generic MappingData copy, the bank-derived fields, status and
        /// type are set explicitly from the entity.
        /// </summary>
        public CreditCardResult GetCreditCard(int id)
        {
            var data = _creditCardHandler.Find(b => b.CompanyId == _currentProfile.Company.Id
            && b.IsDelete == false
            && b.Id == id, b => b.ChartOfAccount, b => b.Bank);
            if (data == null)
                throw new Exception("Document does not exists.");
            var model = data.MappingData(new CreditCardResult());
            model.BankUrl = _bankLogic.GetLogoUrl(data.Bank);
            model.Url = _bankLogic.GetLogoUrl(data.Bank);
            model.StatusString = model.Status.ToString();
            // For a custom bank this keeps whatever BankName the mapping copied from the card.
            model.BankName = data.Bank.IsCustomBank ? model.BankName : data.Bank.Name;
            model.IsCustomBank = data.Bank.IsCustomBank;
            // Status and StatusString are set again from the entity, so the string set a few lines
            // above is replaced by this value.
            model.Status = data.Status;
            model.StatusString = data.Status.ToString();
            model.Type = data.Type;
            return model;
        }
        /// <summary>
        /// Takes the card's own Id, not a chart-of-account Id, and returns true only when Save
        /// reports at least one affected row.
        /// </summary>
        public bool ChangeStatus(long Id, BankingChannelsStatus newStatus)
        {
            var data = (CreditCard)this.HandleOwnChannelFindById(Id);
            if (data == null)
            {
                throw new Exception("Document does not exists.");
            }

            var old = data.Status;
            data.Status = newStatus;

            var result = _creditCardHandler.Save(CreateUpdateMode.Update, data);

            // Runs after the save whatever its count, so the cached channel list for this company
            // is dropped and can't keep serving the previous status.
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            return result > 0;
        }

        /// <summary>
        /// Loads the company's non-deleted cards linked to any of ChartIds, then keeps the first
        /// whose account equals node.Id. For example, ChartIds [10, 11] and node.Id 11 yield the
        /// card on account 11. With no match, the node is left untouched.
        /// </summary>
        protected override void HandleBankChannel(ChartOfAccountTreeResult node, List<long> ChartIds)
        {
            var creditCard = _creditCardHandler.FindList(
                                        c =>
                                            c.CompanyId == _currentProfile.Company.Id
                                            && c.IsDelete == false
                                            && c.ChartOfAccountId.HasValue && ChartIds.Contains(c.ChartOfAccountId.Value),
                                            c => c.Bank
                                            ).ToList().Where(c => c.ChartOfAccountId == node.Id).FirstOrDefault();

            if (creditCard != null)
            {

                node.CreditCard = creditCard.MappingData(new CreditCardModel());
                node.CreditCard.IsCustomBank = creditCard.Bank.IsCustomBank;
                node.CreditCard.BankName = creditCard.Bank.IsCustomBank ? creditCard.BankName : creditCard.Bank.Name;
                node.CreditCard.Type = creditCard.Type;
                // Tags the node so callers can tell this account is backed by a credit card.
                node.BankingChannelType = BankingChannelType.CreditCard;
            }
        }
        /// <summary>
        /// Only adds the card to the supplied context. Nothing is saved here, so the card is stored
        /// when the context's owner saves. A null coa.CreditCard means nothing happens.
        /// </summary>
        protected override void HandleCreateBankChannel(ChartOfAccount coa, InvoicingEntities context)
        {
            if (coa.CreditCard != null)
            {
                var card = new CreditCard();
                card = coa.CreditCard.MappingData(new CreditCard());
                // Id is forced to 0 so the copied model is always inserted as a new row, which
                // starts Enabled and is linked to coa.Id.
                card.Id = 0;
                card.CompanyId = _currentProfile.Company.Id;
                card.IsDelete = false;
                card.ModifiedOn = DateTime.Now;
                card.CreatedOn = DateTime.Now;
                card.ChartOfAccountId = coa.Id;
                card.Status = BankingChannelsStatus.Enabled;
                card.Type = coa.CreditCard.Type;
                card.BankId = coa.CreditCard.BankId;
                // A custom bank keeps the user-entered name, and a listed bank takes its name from
                // the bank record via GetBank.
                card.BankName = _bankLogic.CheckCustomBank(coa.CreditCard.BankId) ? coa.CreditCard.BankName : _bankLogic.GetBank(coa.CreditCard.BankId).Name;
                context.CreditCard.Add(card);

                var cultureTh = new CultureInfo("th-TH");
                var cultureEn = new CultureInfo("en-US");

                // Both names follow "<label> - <CardName>", with the label read from the shared
                // resource in the Thai and US English cultures. A card named Gold gives "<label> -
                // Gold" in each language.
                coa.NameLocal = LblAccountingHubShared.ResourceManager.GetString("CreditCard", cultureTh) + " - " + coa.CreditCard.CardName;
                coa.NameForeign = LblAccountingHubShared.ResourceManager.GetString("CreditCard", cultureEn) + " - " + coa.CreditCard.CardName;
                coa.IsBank = true;
            }
        }

        /// <summary>
        /// Returns 0 when no card is linked to coa.Id. Otherwise it blocks the removal with
        /// CoaAlreadyUsedInAPayroll when that card's Id equals the payroll bank account Id, and
        /// returns Save's count for the soft-deleted cards.
        /// </summary>
        protected override int HandleRemoveBankChannel(ChartOfAccount coa, List<long> ChartIds)
        {
            var data = (CreditCard)this.HandleFindCharOfAccountById(coa.Id);
            if (data != null)
            {
                if (_currentProfile.Company.PayrollPreferences != null)
                {
                    if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.HasValue)
                    {
                        // A payroll bank account Id of 0 or null skips the check, so removal
                        // proceeds.
                        if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value != 0 && data != null)
                        {
                            if (data.Id == _currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value)
                            {
                                // throw exception
                                throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAPayroll,
                                                    MessageTypes.ERROR,
                                                    "This account can't be deleted, since it has already been used in a payroll setting.");
                            }
                        }
                    }
                }

                // delete bank
                var res = _creditCardHandler
                                        .FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ChartOfAccountId.HasValue && ChartIds.Contains(c.ChartOfAccountId.Value) && !c.IsDelete)
                                        .ToList();
                // Flagging rather than deleting rows hides them from every read here that filters
                // on IsDelete == false. All matching cards for ChartIds are flagged, not just the
                // one found above.
                res.ForEach(c => c.IsDelete = true);
                return _creditCardHandler.Save(CreateUpdateMode.Update, res.ToArray());
            }

            return 0;
        }

        /// <summary>
        /// The incoming card's Id chooses the path: 0 inserts a new card and non-zero edits the
        /// stored one. A null CreditCard changes nothing, including the account names.
        /// </summary>
        protected override void HandleUpdateBankChannel(ChartOfAccount coa)
        {
            var isFirstCreate = coa.CreditCard != null && coa.CreditCard.Id == 0;
            var hasDataOnBankingChannel = coa.CreditCard != null && coa.CreditCard.Id != 0;

            if (isFirstCreate)
            {
                var card = new CreditCard();
                card = coa.CreditCard.MappingData(new CreditCard());
                card.Id = 0;
                card.CompanyId = _currentProfile.Company.Id;
                card.IsDelete = false;
                card.ModifiedOn = DateTime.Now;
                card.CreatedOn = DateTime.Now;
                card.ChartOfAccountId = coa.Id;
                card.Status = BankingChannelsStatus.Enabled;
                card.Type = coa.CreditCard.Type;
                card.BankId = coa.CreditCard.BankId;
                card.BankName = _bankLogic.CheckCustomBank(coa.CreditCard.BankId) ? coa.CreditCard.BankName : _bankLogic.GetBank(coa.CreditCard.BankId).Name;
                // Unlike the create hook, this path saves at once through the handler instead of
                // deferring to a shared context.
                _creditCardHandler.Save(CreateUpdateMode.Add, card);

                var cultureTh = new CultureInfo("th-TH");
                var cultureEn = new CultureInfo("en-US");

                coa.NameLocal = LblAccountingHubShared.ResourceManager.GetString("CreditCard", cultureTh) + " - " + coa.CreditCard.CardName;
                coa.NameForeign = LblAccountingHubShared.ResourceManager.GetString("CreditCard", cultureEn) + " - " + coa.CreditCard.CardName;
                coa.IsBank = true;
            }
            else if (hasDataOnBankingChannel)
            {
                // The lookup matches company and card Id only. Status, ChartOfAccountId and
                // CompanyId are not copied below, so an edit keeps the card's current status and
                // account link.
                var card = _creditCardHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == coa.CreditCard.Id);
                if (card == null)
                {
                    throw new Exception("Document does not exists.");
                }
                card.DueDate = coa.CreditCard.DueDate;
                card.StatementDate = coa.CreditCard.StatementDate;
                card.CashLimit = coa.CreditCard.CashLimit;
                card.CardName = coa.CreditCard.CardName;
                card.CardHolderName = coa.CreditCard.CardHolderName;
                card.CardNumber = coa.CreditCard.CardNumber;
                card.Type = coa.CreditCard.Type;
                card.ModifiedOn = DateTime.Now;
                card.BankId = coa.CreditCard.BankId;
                card.BankName = _bankLogic.CheckCustomBank(coa.CreditCard.BankId) ? coa.CreditCard.BankName : _bankLogic.GetBank(coa.CreditCard.BankId).Name;
                _creditCardHandler.Save(CreateUpdateMode.Update, card);

                var cultureTh = new CultureInfo("th-TH");
                var cultureEn = new CultureInfo("en-US");

                coa.NameLocal = LblAccountingHubShared.ResourceManager.GetString("CreditCard", cultureTh) + " - " + coa.CreditCard.CardName;
                coa.NameForeign = LblAccountingHubShared.ResourceManager.GetString("CreditCard", cultureEn) + " - " + coa.CreditCard.CardName;
                coa.IsBank = true;
            }

            return;
        }

        /// <summary>
        /// Public entry point to the protected folder lookup, so callers outside the class
        /// hierarchy can get the folder account Id.
        /// </summary>
        public long FindCharOfAccountFolder(ChartOfAccount coa)
        {
            return HandleFindCharOfAccountFolder(coa);
        }

        /// <summary>
        /// Returns the ChartOfAccountId of the company's system account with SystemCode 157.
        /// FirstOrDefault yields 0 when the company has no such entry.
        /// </summary>
        protected override long HandleFindCharOfAccountFolder(ChartOfAccount coa)
        {
            var systemCoa = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id).ToList();
            return _systemChartOfAccountHandler
                        .FindList(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode == 157)
                        .Select(s => s.ChartOfAccountId).FirstOrDefault();
        }

        /// <summary>
        /// Matches on chart-of-account Id alone and returns object, so base-class code can treat
        /// all channel types alike and callers cast to CreditCard.
        /// </summary>
        protected override object HandleFindCharOfAccountById(long coaId)
        {
            return _creditCardHandler.Find(b => b.ChartOfAccountId == coaId);
        }

        /// <summary>
        /// Looks a card up by its own Id within the current company. ChangeStatus uses it and
        /// throws when it returns null.
        /// </summary>
        protected override object HandleOwnChannelFindById(long id)
        {
            return _creditCardHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.Id == id);
        }
    }
}
