/*
 * Manages the current company's "other channels" payment records, each linked to a
 * chart-of-account node. It lists and reads them as results, changes their status, and handles
 * create, update, soft-delete and lookup when the base banking-channel logic calls the protected
 * hooks. For bank-transfer channels the bank id and name are kept, with the name taken from the
 * channel for custom banks and from the bank catalogue otherwise; other channel kinds get their
 * bank id and name cleared. Creating or updating a channel also rewrites the linked chart
 * account's local and foreign names and flags it as a bank account.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Supplies the other-channel versions of the BaseBankingChannelLogic hooks; _currentProfile,
    /// _systemChartOfAccountHandler and _redisBankingChannelsService used below come from the base
    /// class.
    /// </summary>
    public class OtherChannelsLogic : BaseBankingChannelLogic
    {
        /// <summary>
        /// Data access for channel rows; _bankLogic resolves bank names, custom-bank checks and
        /// logo URLs.
        /// </summary>
        IDataHandler<Data.Models.OtherChannels> _otherChannelsHandler;
        IDataHandler<Bank> _bankHandler;
        BankLogic _bankLogic;

        /// <summary>
        /// The channel, bank and bank-logic dependencies are kept here; everything else is passed
        /// to the base constructor.
        /// </summary>
        public OtherChannelsLogic(IDataHandler<Data.Models.OtherChannels> otherChannelsHandler,
            IDataHandler<Bank> bankHandler, BankLogic bankLogic,
            ICurrentProfile currentProfile, IDataHandler<ChartOfAccount> chartOfAccountHandler, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler, IRedisBankingChannelsService redisBankingChannelsService, IRedisExpenseCategoriesService redisExpenseCategoriesService, IRedisChartOfAccountProductService redisChartOfAccountProductService, IFeatureToggle featureToggle)
            : base(currentProfile, chartOfAccountHandler, systemChartOfAccountHandler, bookOfAccountMongoHandler, redisBankingChannelsService, redisExpenseCategoriesService, redisChartOfAccountProductService, featureToggle)
        {
            _otherChannelsHandler = otherChannelsHandler;
            _bankHandler = bankHandler;
            _bankLogic = bankLogic;
        }

        /// <summary>
        /// Passing no status returns channels of every status; passing one filters to it.
        /// </summary>
        public IList<OtherChannelsResult> GetOtherChannelsList(BankingChannelsStatus? bankingChannelsStatus = null)
        {
            // Bank and ChartOfAccount are loaded with each row so the mapping below can read
            // b.Bank without further queries; AddCondition only applies the status filter when its
            // first predicate is true.
            var model = _otherChannelsHandler.GetQuery(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete,b=>b.Bank,b=>b.ChartOfAccount)
                .AddCondition(() => bankingChannelsStatus != null, b => b.Status == bankingChannelsStatus)
                .ToList();

            // Bank fields are filled only for bank-transfer channels with a loaded bank. Sorting
            // puts BankTransfer first, then BurRN, BurTP and BurCMR, then all other kinds, newest
            // id first within each group; for example ids 5 (BurTP), 7 and 9 (BankTransfer) come
            // out as 9, 7, 5.
            return model.Select(b => new OtherChannelsResult()
            {
                Id = b.Id,
                Name = b.Name,
                Description = b.Description,
                BankId = b.Channel == PaymentChannelsType.BankTransfer ? b.BankId : (int?)null,
                BankUrl = b.Channel == PaymentChannelsType.BankTransfer && b.Bank != null ? _bankLogic.GetLogoUrl(b.Bank) : "",
                BankName = b.Channel == PaymentChannelsType.BankTransfer && b.Bank != null ? (b.Bank.IsCustomBank ? b.BankName : b.Bank.Name) : string.Empty,
                IsCustomBank = b.Channel == PaymentChannelsType.BankTransfer && b.Bank != null ? b.Bank.IsCustomBank : false,
                Channel = b.Channel,
                Type = b.Type,
                ChartOfAccountId = b.ChartOfAccountId,
                Url = GetLogoUrl(BankingChannelType.OtherChannels),
                Status = b.Status,
                StatusString = b.Status.ToString()

            }).OrderBy(o => o.Channel== PaymentChannelsType.BankTransfer ? 0 : (o.Channel == PaymentChannelsType.BurRN ? 1 : (o.Channel == PaymentChannelsType.BurTP ? 2 : (o.Channel == PaymentChannelsType.BurCMR ? 3 : 4)))).ThenByDescending(o => o.Id).ToList();

        }

        public OtherChannelsResult GetOtherChannels(int id)
        {
            // Find may return null for an unknown or deleted id; that case throws before model is
            // used.
            var model = _otherChannelsHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && !b.IsDelete && b.Id == id, b => b.ChartOfAccount, b => b.Bank);
            if (model == null)
                throw new Exception("Document does not exists.");
            // MappingData copies the matching fields, and the lines below then override the bank,
            // type, channel and status values.
            var item = MappingEntitiesHelper.MappingData(model, new OtherChannelsResult());
            item.Url = _bankLogic.GetLogoUrl(model.Bank);
            item.StatusString = item.Status.ToString();

            // A bank-transfer channel whose BankId is null keeps whatever bank values the mapping
            // copied.
            if (model.Channel == PaymentChannelsType.BankTransfer)
            {
                if (model.BankId != null && model.BankId != null)
                {
                    item.BankId = (long?)model.BankId;
                    // Custom banks keep the name stored on the channel; catalogue banks take the
                    // name from the bank record.
                    item.BankName = _bankLogic.CheckCustomBank((int)model.BankId) ? model.BankName : _bankLogic.GetBank((int)model.BankId).Name;
                    item.IsCustomBank = model.Bank.IsCustomBank;
                }
            }
            else
            {
                // Non-transfer channels always report no bank, even if a bank id is stored on the
                // row.
                item.BankId = (long?)null;
                item.BankName = string.Empty;
            }
            item.Type = model.Type;
            item.Channel = model.Channel;
            item.Status = model.Status;
            item.StatusString = model.Status.ToString();

            item.Type = model.Type;

            return item;
        }

        /// <summary>
        /// Returns true when the save reports at least one changed row.
        /// </summary>
        public bool ChangeStatus(long Id, BankingChannelsStatus newStatus)
        {
            // The lookup is scoped to the current company, so an id from another company gives
            // null and the exception below.
            var model = (Data.Models.OtherChannels)HandleOwnChannelFindById(Id);
            if (model == null)
                throw new Exception("Document does not exists.");
            model.Status = newStatus;
            var count = _otherChannelsHandler.Save(CreateUpdateMode.UpdateOnly, model);
            // The company's cached banking-channel entry is removed after the save, so later reads
            // rebuild it with the new status.
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            return count > 0;

        }

        /// <summary>
        /// Attaches channel details to a chart-of-account tree node when one of the company's live
        /// channels points at that node; otherwise the node is left unchanged.
        /// </summary>
        protected override void HandleBankChannel(ChartOfAccountTreeResult node, List<long> ChartIds)
        {
            // Loads every live company channel linked to any id in ChartIds, then picks in memory
            // the first whose chart id equals node.Id; the database query runs again on every
            // call.
            var item = _otherChannelsHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.ChartOfAccountId != null && ChartIds.Contains(c.ChartOfAccountId.Value),c=>c.Bank).ToList().Where(c =>c.ChartOfAccountId == node.Id).FirstOrDefault();
            if (item != null)
            {
                node.OtherChannels = MappingEntitiesHelper.MappingData(item, new OtherChannelsModel());
                node.OtherChannels.Name = item.Name;
                node.OtherChannels.Description = item.Description;
                // Bank fields follow the same transfer-only rule as GetOtherChannels.
                if (item.Channel == PaymentChannelsType.BankTransfer)
                {
                    if (item.BankId != null && item.BankId != null)
                    {
                        node.OtherChannels.BankId = item.BankId;
                        node.OtherChannels.BankName = _bankLogic.CheckCustomBank((int)item.BankId) ? item.BankName : _bankLogic.GetBank((int)item.BankId).Name;
                        node.OtherChannels.IsCustomBank = item.Bank.IsCustomBank;
                    }
                }
                else
                {
                    node.OtherChannels.BankId = null;
                    node.OtherChannels.BankName = string.Empty;
                }


                node.OtherChannels.Type = item.Type;
                node.OtherChannels.Channel = item.Channel;
                // Setting the type tells callers that this node carries an other-channel record.
                node.BankingChannelType = BankingChannelType.OtherChannels;
            }
        }

        /// <summary>
        /// Only adds the new channel to the given context when the chart account carries channel
        /// data; nothing is saved here, so the row is stored whenever that context is saved.
        /// </summary>
        protected override void HandleCreateBankChannel(ChartOfAccount coa, InvoicingEntities context)
        {
            if (coa.OtherChannels != null)
            {
                Data.Models.OtherChannels tmpOtherChannel = new Data.Models.OtherChannels();
                tmpOtherChannel = MappingEntitiesHelper.MappingData(coa.OtherChannels, new Data.Models.OtherChannels());
                // Id is reset to zero so the mapped entity is inserted as a new row, with company,
                // chart link and Enabled status forced regardless of the incoming values.
                tmpOtherChannel.Id = 0;
                tmpOtherChannel.CompanyId = _currentProfile.Company.Id;
                tmpOtherChannel.IsDelete = false;
                tmpOtherChannel.ModifiedOn = DateTime.Now;
                tmpOtherChannel.CreatedOn = DateTime.Now;
                tmpOtherChannel.ChartOfAccountId = coa.Id;
                tmpOtherChannel.Status = BankingChannelsStatus.Enabled;


                tmpOtherChannel.Type = coa.OtherChannels.Type;
                tmpOtherChannel.Channel = coa.OtherChannels.Channel;


                // For bank transfers the stored bank name is resolved the same way as on reads; a
                // null BankId leaves the mapped bank values as they are.
                if (coa.OtherChannels.Channel == PaymentChannelsType.BankTransfer)
                {
                    if (coa.OtherChannels.BankId != null && coa.OtherChannels.BankId != null)
                    {
                        tmpOtherChannel.BankId = coa.OtherChannels.BankId;
                        tmpOtherChannel.BankName = _bankLogic.CheckCustomBank((int)coa.OtherChannels.BankId) ? coa.OtherChannels.BankName : _bankLogic.GetBank((int)coa.OtherChannels.BankId).Name;

                    }
                }
                else
                {
                    tmpOtherChannel.BankId = null;
                    tmpOtherChannel.BankName = string.Empty;
                }

                context.OtherChannels.Add(tmpOtherChannel);

                CultureInfo cultureInfoLcl = new CultureInfo("th-TH");
                CultureInfo cultureInfoForg = new CultureInfo("en-US");
                // Both account names are built from the resource "OtherChannel" plus the channel's
                // hash code, looked up in th-TH and en-US, followed by " - " and the channel name;
                // a missing resource yields just " - " and the name.
                coa.NameLocal = Dallanix.Data.Resources.LblAccountingHubShared.ResourceManager.GetString("OtherChannel" + coa.OtherChannels.Channel.GetHashCode().ToString(), cultureInfoLcl) + " - " + coa.OtherChannels.Name;
                coa.NameForeign = Dallanix.Data.Resources.LblAccountingHubShared.ResourceManager.GetString("OtherChannel" + coa.OtherChannels.Channel.GetHashCode().ToString(), cultureInfoForg) + " - " + coa.OtherChannels.Name;
                coa.IsBank = true;
            }
        }

        /// <summary>
        /// Returns the number of channel rows soft-deleted, or 0 when no channel is linked to coa.
        /// </summary>
        protected override int HandleRemoveBankChannel(ChartOfAccount coa, List<long> ChartIds)
        {
            // The channel is found by chart-of-account id alone, without a company or deletion
            // filter.
            Data.Models.OtherChannels remove = (Data.Models.OtherChannels)HandleFindCharOfAccountById(coa.Id);


            if (remove != null)
            {
                if (_currentProfile.Company.PayrollPreferences != null && _currentProfile.Company.PayrollPreferences.PayrollBankAccountId != null)
                {
                    if (_currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value != default && remove != null)
                    {
                        // Deletion is refused with a FlowAdvanceException when this channel's id
                        // equals the company's payroll bank account id.
                        if (remove.Id == _currentProfile.Company.PayrollPreferences.PayrollBankAccountId.Value)
                        {
                            throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAPayroll, MessageTypes.Error, "This account can't be deleted, since it has already been used in a payroll setting.");
                        }
                    }
                }

                // Every live company channel linked to any id in ChartIds is soft-deleted, not
                // only the one found for coa.
                var tempOtherChannels = _otherChannelsHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ChartOfAccountId != null && ChartIds.Contains(c.ChartOfAccountId.Value) && !c.IsDelete).ToList();
                tempOtherChannels.ForEach(c => c.IsDelete = true);
                return _otherChannelsHandler.Save(CreateUpdateMode.UpdateOnly, tempOtherChannels.ToArray());
            }
            return 0;
        }
        /// <summary>
        /// Inserts the channel when its Id is 0, updates it when non-zero, and does nothing when
        /// coa carries no channel data; the chart names are rewritten only in the first two cases.
        /// </summary>
        protected override void HandleUpdateBankChannel(ChartOfAccount coa)
        {
            CultureInfo cultureInfoLcl = new CultureInfo("th-TH");
            CultureInfo cultureInfoForg = new CultureInfo("en-US");
            var isNew = coa.OtherChannels != null && coa.OtherChannels.Id == 0;
            var isUpdate = coa.OtherChannels != null && coa.OtherChannels.Id != 0;

            if (isNew)
            {
                Data.Models.OtherChannels tmpOtherChannel = new Data.Models.OtherChannels();
                tmpOtherChannel = MappingEntitiesHelper.MappingData(coa.OtherChannels, new Data.Models.OtherChannels());
                tmpOtherChannel.Id = 0;
                tmpOtherChannel.CompanyId = _currentProfile.Company.Id;
                tmpOtherChannel.IsDelete = false;
                tmpOtherChannel.ModifiedOn = DateTime.Now;
                tmpOtherChannel.CreatedOn = DateTime.Now;
                tmpOtherChannel.ChartOfAccountId = coa.Id;
                tmpOtherChannel.Status = BankingChannelsStatus.Enabled;
                tmpOtherChannel.Type = coa.OtherChannels.Type;
                tmpOtherChannel.Channel = coa.OtherChannels.Channel;
                if (coa.OtherChannels.Channel == PaymentChannelsType.BankTransfer)
                {
                    if (coa.OtherChannels.BankId != null && coa.OtherChannels.BankId != null)
                    {
                        tmpOtherChannel.BankId = coa.OtherChannels.BankId;
                        tmpOtherChannel.BankName = _bankLogic.CheckCustomBank((int)coa.OtherChannels.BankId) ? coa.OtherChannels.BankName : _bankLogic.GetBank((int)coa.OtherChannels.BankId).Name;

                    }
                }
                else
                {
                    tmpOtherChannel.BankId = null;
                    tmpOtherChannel.BankName = string.Empty;
                }


                // Unlike HandleCreateBankChannel, the new channel is saved here straight away as
                // an add-only write.
                _otherChannelsHandler.Save(CreateUpdateMode.AddOnly, tmpOtherChannel);
                coa.NameLocal = Dallanix.Data.Resources.LblAccountingHubShared.ResourceManager.GetString("OtherChannel" + coa.OtherChannels.Channel.GetHashCode().ToString(), cultureInfoLcl) + " - " + coa.OtherChannels.Name;
                coa.NameForeign = Dallanix.Data.Resources.LblAccountingHubShared.ResourceManager.GetString("OtherChannel" + coa.OtherChannels.Channel.GetHashCode().ToString(), cultureInfoForg) + " - " + coa.OtherChannels.Name;
                coa.IsBank = true;
            }
            else if (isUpdate)
            {
                // The existing row is looked up by company and id, so an id from another company
                // throws below.
                Data.Models.OtherChannels tmpOtherChannel = _otherChannelsHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == coa.OtherChannels.Id);
                if (tmpOtherChannel == null)
                    throw new Exception("Document does not exists.");
                // Only name, description, type, channel, bank fields and ModifiedOn change;
                // status, CreatedOn and the chart link keep their stored values.
                tmpOtherChannel.Name = coa.OtherChannels.Name;
                tmpOtherChannel.Description = coa.OtherChannels.Description;
                tmpOtherChannel.Type = coa.OtherChannels.Type;
                tmpOtherChannel.Channel = coa.OtherChannels.Channel;
                tmpOtherChannel.ModifiedOn = DateTime.Now;

                if (coa.OtherChannels.Channel == PaymentChannelsType.BankTransfer)
                {
                    if (coa.OtherChannels.BankId != null && coa.OtherChannels.BankId != null)
                    {
                        tmpOtherChannel.BankId = coa.OtherChannels.BankId;
                        tmpOtherChannel.BankName = _bankLogic.CheckCustomBank((int)coa.OtherChannels.BankId) ? coa.OtherChannels.BankName : _bankLogic.GetBank((int)coa.OtherChannels.BankId).Name;
                    }
                }
                else
                {
                    tmpOtherChannel.BankId = null;
                    tmpOtherChannel.BankName = string.Empty;
                }
                _otherChannelsHandler.Save(CreateUpdateMode.UpdateOnly, tmpOtherChannel);
                // Names are rebuilt with the same resource key scheme as on insert, so renaming
                // the channel also renames the account.
                coa.NameLocal = Dallanix.Data.Resources.LblAccountingHubShared.ResourceManager.GetString("OtherChannel" + coa.OtherChannels.Channel.GetHashCode().ToString(), cultureInfoLcl) + " - " + coa.OtherChannels.Name;
                coa.NameForeign = Dallanix.Data.Resources.LblAccountingHubShared.ResourceManager.GetString("OtherChannel" + coa.OtherChannels.Channel.GetHashCode().ToString(), cultureInfoForg) + " - " + coa.OtherChannels.Name;
                coa.IsBank = true;
            }


        }
        /// <summary>
        /// Public entry point that exposes the protected folder lookup to callers outside the class
        /// hierarchy.
        /// </summary>
        public Int64 FindCharOfAccountFolder(ChartOfAccount coa)
        {
            return HandleFindCharOfAccountFolder(coa);
        }

        protected override Int64 HandleFindCharOfAccountFolder(ChartOfAccount coa)
        {
            // Reads the chart ids of the company's system accounts with codes 160 and 159; when
            // none is found FirstOrDefault gives 0.
            Int64 otherChannelsFolderIdBur = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode == 160).Select(s => s.ChartOfAccountId).FirstOrDefault();
            Int64 otherChannelsFolderIdPayChannel = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.SystemCode == 159).Select(s => s.ChartOfAccountId).FirstOrDefault();

            // BurRN channels go under the folder from code 159, every other channel kind under the
            // one from code 160; coa.OtherChannels must not be null here.
            if (coa.OtherChannels.Channel == PaymentChannelsType.BurRN)
            {
                return otherChannelsFolderIdPayChannel;
            }
            return otherChannelsFolderIdBur;
        }

        protected override Object HandleFindCharOfAccountById(Int64 coaId)
        {
            return _otherChannelsHandler.Find(b => b.ChartOfAccountId == coaId);
        }

        /// <summary>
        /// Scoped to the current company but, unlike the list queries, it also finds soft-deleted
        /// rows.
        /// </summary>
        protected override Object HandleOwnChannelFindById(Int64 id)
        {
            return _otherChannelsHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.Id == id);
        }
    }
}
