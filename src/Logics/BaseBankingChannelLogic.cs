/*
 * Manages a company's chart of accounts, stored as a nested-set tree where each account's Left and
 * Right bounds enclose the bounds of all its descendants. Create, update and remove first check
 * codes and usage, using posted book-of-account entries in MongoDB to decide whether an account is
 * in use. They then write the change, run an abstract banking-channel hook that a subclass
 * supplies, and drop the company's Redis caches. getChartOfAccounts derives flat tree rows with
 * depths from the bounds, and GetList with GetNode nests those rows into Children lists. Each
 * query is scoped to the current profile's company id.
 */
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dallanix.Logic.Logics
{
    public abstract class BaseBankingChannelLogic
    {
        /// <summary>
        /// Supplies the company id that scopes every query and the user id stamped on new accounts.
        /// </summary>
        protected ICurrentProfile _currentProfile;
        protected IDataHandler<ChartOfAccount> _chartOfAccountHandler;
        protected IDataHandler<SystemChartOfAccount> _systemChartOfAccountHandler;
        /// <summary>
        /// MongoDB store of book-of-account entries, read here only to tell whether an account has
        /// been used.
        /// </summary>
        protected BookOfAccountMongoHandler _bookOfAccountMongoHandler;

        /// <summary>
        /// Company-keyed Redis caches; this class only removes their entries, after each change to
        /// the chart.
        /// </summary>
        protected IRedisBankingChannelsService _redisBankingChannelsService;
        protected IRedisExpenseCategoriesService _redisExpenseCategoriesService;
        protected IRedisChartOfAccountProductService _redisChartOfAccountProductService;
        /// <summary>
        /// Decides whether the expense-category and chart-of-account product caches are also
        /// cleared after a change.
        /// </summary>
        private IFeatureToggle _featureToggle;
        public BaseBankingChannelLogic(ICurrentProfile currentProfile, IDataHandler<ChartOfAccount> chartOfAccountHandler, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler, IRedisBankingChannelsService redisBankingChannelsService, IRedisExpenseCategoriesService redisExpenseCategoriesService,
            IRedisChartOfAccountProductService redisChartOfAccountProductService, IFeatureToggle featureToggle)
        {
            _currentProfile = currentProfile;
            _chartOfAccountHandler = chartOfAccountHandler;
            _systemChartOfAccountHandler = systemChartOfAccountHandler;
            _bookOfAccountMongoHandler = bookOfAccountMongoHandler;
            _redisBankingChannelsService = redisBankingChannelsService;
            _redisExpenseCategoriesService = redisExpenseCategoriesService;
            _redisChartOfAccountProductService = redisChartOfAccountProductService;
            _featureToggle = featureToggle;
        }

        /// <summary>
        /// Looks at the codes of all non-deleted descendants inside the parent's Left/Right bounds,
        /// not only direct children, and proposes the next code after the highest one.
        /// </summary>
        public string GetAvailableChartOfAccountCode(long parentId)
        {
            var coaParent = _chartOfAccountHandler.Find(c => c.Id == parentId);
            var result = _chartOfAccountHandler.FindList(c => c.Left > coaParent.Left && c.Right < coaParent.Right && !c.IsDelete && c.CompanyId == _currentProfile.Company.Id).ToList();
            string availableCode;
            ///ไม่ให้แสดงเลข 99 เพราะ bug 9427
            var systemChart = result.Where(c => c.Code != null && c.Code.Split('.').Count() > 1 && c.Code.Split('.')[1] == "99")
                    .FirstOrDefault();
            // Only the first match is removed, so a second code whose second segment is 99 still
            // takes part in the numbering.
            if(systemChart != null)
            {
                result.Remove(systemChart);
            }
            
            if (result.Count >= 1)
            {
                // Codes are compared as text, so the numbering relies on the two-digit padding:
                // 1100.09 sorts before 1100.10, but an unpadded 1100.9 would sort after 1100.10.
                result = result.Where(c => c.Code.Contains(".")).OrderBy(c => c.Code).ToList();
                if (result.Count >= 1)
                {
                    if (result.Last().Code.IndexOf('.') >= 0)
                    {
                        var textFirst = result.Last().Code.Split('.');
                        // Example: a last code of 1100.09 splits into 1100 and 09, and 9 + 1
                        // padded to two digits gives 1100.10.
                        availableCode = textFirst[0] + "." + (int.Parse(textFirst[1]) + 1).ToString().PadLeft(2, '0');
                    }
                    else if (result.Last().Code.IndexOf('-') >= 0)
                    {
                        var textFirst = result.Last().Code.Split('-');
                        availableCode = textFirst[0] + "-" + (int.Parse(textFirst[1]) + 1).ToString().PadLeft(2, '0');
                    }
                    else
                    {
                        //Case code without dot
                        if(int.TryParse(result.Last().Code, out int resultCodeNumber))
                        {
                            availableCode = (resultCodeNumber + 1).ToString();
                        }
                        else
                        {
                            availableCode = coaParent.Code + ".01";
                        }
                    }
                }
                else
                {
                    availableCode = coaParent.Code + ".01";
                }
            }
            else
            {
                // With no descendants left, parent code 1100 yields 1100.01.
                availableCode = coaParent.Code + ".01";
            }
            return availableCode;
        }


        /// <summary>
        /// Inserts the account as the first child of coa.ParentId inside one database transaction,
        /// then clears caches and returns the new account as a tree row.
        /// </summary>
        public ChartOfAccountTreeResult CreateChartOfAccount(ChartOfAccount coa)
        {
            using (var context = (InvoicingEntities)_chartOfAccountHandler.Context())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        // This check runs before any bounds move, so a duplicate code leaves the
                        // tree untouched.
                        var duplicateCoa = _chartOfAccountHandler.Find(c => c.Code == coa.Code && !c.IsDelete && c.CompanyId == _currentProfile.Company.Id);
                        if (duplicateCoa != null)
                        {
                            throw new Exception("ERROR.COA_CODE_DUPLICATE");
                        }

                        // Every enclosing row, including the node itself, satisfies BETWEEN;
                        // ordering by Parent.Left descending and taking the top row therefore
                        // selects the row for coa.ParentId itself.
                        string Query = @"SELECT TOP 1 * 
                                FROM [gl].ChartOfAccount AS Node
                                    , [gl].ChartOfAccount AS Parent 
                                WHERE 
                                Node.[Left] BETWEEN Parent.[Left] AND Parent.[Right]
                                AND Node.Id = {0} and Node.CompanyId = {1} and Parent.CompanyId = {1}
                                ORDER BY Parent.[Left] DESC";
                        var ParentCoa = context.Database.SqlQuery<ChartOfAccount>(Query, new object[] { coa.ParentId, _currentProfile.Company.Id }).FirstOrDefault();

                        // Opens a two-slot gap just after the parent's Left bound. Example: parent
                        // 10..15 with child 11..12 becomes parent 10..17 with child 13..14, and
                        // the new account takes 11..12.
                        string QueryUpdate = @"UPDATE [gl].[ChartOfAccount] SET [Left] = [Left] + {0} WHERE [CompanyId] = {1} AND  [Left] > {2}"
                            + ";UPDATE [gl].[ChartOfAccount] SET [Right] = [Right] + {0} WHERE [CompanyId] = {1} AND [Right] > {2}";

                        context.Database.ExecuteSqlCommand(QueryUpdate, new object[] { 2, _currentProfile.Company.Id, ParentCoa.Left });

                        coa.Left = ParentCoa.Left + 1;
                        coa.Right = ParentCoa.Left + 2;
                        coa.CompanyId = _currentProfile.Company.Id;
                        coa.Modifiedby = _currentProfile.User.Id;
                        // Category and IsBank are inherited from the parent rather than taken from
                        // the request.
                        coa.Category = ParentCoa.Category;
                        coa.IsDelete = false;
                        coa.Modifiedon = DateTime.Now;
                        coa.Createdon = coa.Modifiedon;
                        coa.IsReceivable = false;
                        coa.IsLock = false;
                        coa.IsBank = ParentCoa.IsBank;
                        coa.IsDefault = false;
                        // The subclass hook runs while the channel objects are still attached and
                        // gets this context. They are cleared afterwards so that Add does not also
                        // track them as new rows with the account.
                        HandleCreateBankChannel(coa, context);
                        coa.BankAccount = null;
                        coa.PettyCash = null;
                        coa.Cheque = null;
                        coa.CreditCard = null;
                        coa.OtherChannels = null;

                        context.ChartOfAccount.Add(coa);
                        context.SaveChanges();
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolling back undoes the bound shift together with any work done through
                        // this context before the failure.
                        transaction.Rollback();
                        throw ex;
                    }
                    // Reached only after a commit, because the catch rethrows. Dropping the
                    // company's cached lists makes later reads rebuild them from the database.
                    _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
                    if (_featureToggle.IsExpenseCategoryCaching)
                    {
                        _redisExpenseCategoriesService.Remove(_currentProfile.Company.Id);
                    }
                    if (_featureToggle.IsChartOfAccountProductCaching)
                    {
                        _redisChartOfAccountProductService.Remove(_currentProfile.Company.Id, ChartOfAccountKeys.Products);
                    }
                    // Only this one account is loaded, so the returned row always has Depth 0.
                    return getChartOfAccounts(coa.Id).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Changing IsFolder is refused once the account has a book-of-account entry with status
        /// beyond New. The code must also stay unique among the company's non-deleted accounts, the
        /// account itself excluded.
        /// </summary>
        public ChartOfAccountTreeResult UpdateChartOfAccount(long coaId, ChartOfAccount coa)
        {
            if (FindCharOfAccountById(coaId).IsFolder != coa.IsFolder)
            {
                var bookOfAccountFilter = Builders<BookOfAccount>.Filter;
                var bookOfAccountFilterDefinition = bookOfAccountFilter.Eq(c => c.CompanyId, _currentProfile.Company.Id) &
                                          bookOfAccountFilter.Eq(c => c.ChartOfAccountId, coaId) &
                                          bookOfAccountFilter.Gt(c => c.BookOfAccountStatus, BookOfAccountStatus.New);

                var bookOfAccounts = _bookOfAccountMongoHandler.FindList(bookOfAccountFilterDefinition, 1);
                if (bookOfAccounts.Count() > 0) throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAnEntry, MessageTypes.alert, "This account can't update isFolder, since it has already been used in an entry.");
            }

            var charts = _chartOfAccountHandler.Find(c => c.Id != coaId && c.Code == coa.Code && !c.IsDelete && c.CompanyId == _currentProfile.Company.Id);
            if (charts != null)
            {
                throw new Exception("ERROR.COA_CODE_DUPLICATE");
            }
            // The subclass hook sees the incoming coa before it is saved.
            HandleUpdateBankChannel(coa);
            _chartOfAccountHandler.Save(CreateUpdateMode.Edit, coa);
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            if (_featureToggle.IsExpenseCategoryCaching)
            {
                _redisExpenseCategoriesService.Remove(_currentProfile.Company.Id);
            }
            if (_featureToggle.IsChartOfAccountProductCaching)
            {
                _redisChartOfAccountProductService.Remove(_currentProfile.Company.Id, ChartOfAccountKeys.Products);
            }
            return getChartOfAccounts(coaId).FirstOrDefault();
        }

        /// <summary>
        /// Soft-deletes the account and its whole subtree. Only the account itself is checked for
        /// entries before any row is changed.
        /// </summary>
        public bool RemoveChartOfAccount(long coaId)
        {
            if (validateChart(coaId)) throw new FlowAdvanceException(ExceptionCode.CoaAlreadyUsedInAnEntry, MessageTypes.alert, "This account can't be deleted, since it has already been used in an entry.");
            var id = coaId;
            var charts = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id).ToList();
            var coa = charts.Where(c => c.Id == id).FirstOrDefault();
            // The subtree is every row whose Left falls within the account's bounds and that
            // shares its Category, the account included. Example: an account at 4..9 takes every
            // row with Left from 4 to 9.
            var chart = charts.Where(c => c.Left >= coa.Left && c.Left <= coa.Right && c.Category == coa.Category).ToList();

            List<long> ChartIds = chart.Select(s => s.Id).ToList();

            chart.ForEach(c => c.IsDelete = true);
            // The hook receives the ids of every account being removed, before the save.
            HandleRemoveBankChannel(coa, ChartIds);
            var result = _chartOfAccountHandler.Save(CreateUpdateMode.Edit, chart.ToArray());
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            if (_featureToggle.IsExpenseCategoryCaching)
            {
                _redisExpenseCategoriesService.Remove(_currentProfile.Company.Id);
            }
            if (_featureToggle.IsChartOfAccountProductCaching)
            {
                _redisChartOfAccountProductService.Remove(_currentProfile.Company.Id, ChartOfAccountKeys.Products);
            }
            // True when the handler's save reports at least one affected row.
            return result > 0;
        }

        /// <summary>
        /// True when the company has a book-of-account entry for this account with status greater
        /// than New; both update and remove treat that as the account being in use.
        /// </summary>
        protected bool validateChart(long chartId)
        {
            var bookOfAccountFilter = Builders<BookOfAccount>.Filter;
            var bookOfAccountFilterDefinition = bookOfAccountFilter.Eq(c => c.CompanyId, _currentProfile.Company.Id) &
                                              bookOfAccountFilter.Eq(c => c.ChartOfAccountId, chartId) &
                                              bookOfAccountFilter.Gt(c => c.BookOfAccountStatus, BookOfAccountStatus.New);

            var bookOfAccounts = _bookOfAccountMongoHandler.FindList(bookOfAccountFilterDefinition, 1);
            return bookOfAccounts.Count() > 0;
        }

        /// <summary>
        /// An id of 0 loads all of the company's accounts; any other id loads only that account.
        /// </summary>
        protected List<ChartOfAccountTreeResult> getChartOfAccounts(long id = 0)
        {
            var systemCharts = _systemChartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id).ToList();
            List<ChartOfAccount> chartOfAccounts = null;
            if (id == 0)
            {
                chartOfAccounts = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id)
                    .ToList();
            }
            else
            {
                chartOfAccounts = _chartOfAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.Id == id)
                    .ToList();
            }

            List<long> chartIds = chartOfAccounts.Select(x => x.Id).ToList();

            // Folder accounts tied to a banking system code take their channel type from this map;
            // every other account gets Branch.
            Dictionary<long, BankingChannelType> _chartFolder = IsBankingChannelsTypeFolder(chartIds);

            // The self-join pairs every two accounts, and each node's group holds one entry per
            // account whose bounds contain its Left, itself included, so Depth is that count minus
            // one. Example: A 1..6, B 2..5 and C 3..4 give C a group of three, so C has Depth 2.
            // Deleted accounts still count as ancestors at this point.
            var newChartOfAccounts = (from parent in chartOfAccounts
                                      join node in chartOfAccounts on 1 equals 1
                                      where (node.Left >= parent.Left) && !(node.Left > parent.Right)
                                      group node by node.Id into nodeGroup

                                      orderby nodeGroup.FirstOrDefault().Left
                                      select new ChartOfAccountTreeResult
                                      {
                                          Id = nodeGroup.First().Id,
                                          Category = nodeGroup.First().Category,
                                          Code = nodeGroup.First().Code,
                                          DisplayName = nodeGroup.First().Code + " - " + (CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "th" ? nodeGroup.First().NameLocal : nodeGroup.First().NameForeign),
                                          NameLocal = nodeGroup.First().NameLocal,
                                          NameForeign = nodeGroup.First().NameForeign,
                                          DescriptionLocal = nodeGroup.First().DescriptionLocal,
                                          DescriptionForeign = nodeGroup.First().DescriptionForeign,
                                          Depth = nodeGroup.Count() - 1,
                                          IsControlAccount = nodeGroup.First().IsFolder,
                                          IsDelete = nodeGroup.First().IsDelete,
                                          IsDefault = nodeGroup.First().IsDefault,
                                          IsBank = nodeGroup.FirstOrDefault().IsBank,
                                          BankingChannelType = nodeGroup.First().IsFolder ? _chartFolder.ContainsKey(nodeGroup.First().Id) ? _chartFolder[nodeGroup.First().Id] : BankingChannelType.Branch : BankingChannelType.Branch
                                      }).ToList();

            newChartOfAccounts.ForEach(node =>
            {
                // The projection does not set Left and Right, so they are copied from the loaded
                // row; GetNode depends on them.
                node.Left = chartOfAccounts.Where(c => c.Id == node.Id).Select(s => s.Left).FirstOrDefault();
                node.Right = chartOfAccounts.Where(c => c.Id == node.Id).Select(s => s.Right).FirstOrDefault();
                // Only bank accounts are passed to the subclass hook, together with every loaded
                // id.
                if (node.IsBank)
                {
                    HandleBankChannel(node, chartIds);
                }
                // IsSystem marks any account that a system chart row refers to.
                if (systemCharts.Where(c => c.ChartOfAccountId == node.Id).FirstOrDefault() != null)
                {
                    node.IsSystem = true;
                }
            });

            // Deleted rows are dropped only now, after depths were counted, and the rest are
            // sorted by Code as text.
            newChartOfAccounts = (from coa in newChartOfAccounts
                                  where !coa.IsDelete
                                  orderby coa.Code
                                  select coa).ToList();
            return newChartOfAccounts;
        }

        /// <summary>
        /// Maps each given account that a system chart row ties to a banking system code onto its
        /// channel type. Bank, FixedDepositAccount and SavingAccount map to BankAccount, and
        /// OtherChannels and OtherMediaLinks map to OtherChannels. ToDictionary raises
        /// ArgumentException if two matching rows share one ChartOfAccountId.
        /// </summary>
        private Dictionary<long, BankingChannelType> IsBankingChannelsTypeFolder(List<long> coaIds)
        {
            List<int> bankAccountIds = new List<int> { (int)ChartOfAccountId.Bank, (int)ChartOfAccountId.FixedDepositAccount, (int)ChartOfAccountId.SavingAccount };
            List<int> pettyCashIds = new List<int> { (int)ChartOfAccountId.PettyCash };
            List<int> chequeIds = new List<int> { (int)ChartOfAccountId.Cheque };
            List<int> creditCardIds = new List<int> { (int)ChartOfAccountId.CreditCard };
            List<int> otherChannelsIds = new List<int> { (int)ChartOfAccountId.OtherChannels, (int)ChartOfAccountId.OtherMediaLinks };
            var result = _systemChartOfAccountHandler.FindList(c => coaIds.Contains(c.ChartOfAccountId) && (bankAccountIds.Contains(c.SystemCode) || pettyCashIds.Contains(c.SystemCode) || chequeIds.Contains(c.SystemCode) || creditCardIds.Contains(c.SystemCode) || otherChannelsIds.Contains(c.SystemCode)))
                                               .Select(x => new KeyValuePair<long, BankingChannelType>(x.ChartOfAccountId, bankAccountIds.Contains(x.SystemCode) ? BankingChannelType.BankAccount : pettyCashIds.Contains(x.SystemCode) ? BankingChannelType.PettyCash : chequeIds.Contains(x.SystemCode) ? BankingChannelType.Cheque : creditCardIds.Contains(x.SystemCode) ? BankingChannelType.CreditCard : otherChannelsIds.Contains(x.SystemCode) ? BankingChannelType.OtherChannels : BankingChannelType.Branch)).ToDictionary(x => x.Key, x => x.Value);
            return result;
        }

        public ChartOfAccount FindCharOfAccountById(long id)
        {
            // The company filter means an id that belongs to another company is not found.
            var coa = _chartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == id);
            return coa;
        }
        protected List<ChartOfAccountTreeResult> GetList(object parameters)
        {
            // Builds the full forest: the depth-0 rows are the roots, and GetNode fills their
            // Children recursively.
            List<ChartOfAccountTreeResult> allNodes = getChartOfAccounts();

            int depth = 0;
            List<ChartOfAccountTreeResult> nodes = allNodes.Where(c => c.Depth == depth).ToList();

            GetNode(nodes, allNodes, depth);
            return nodes;
        }
        protected List<ChartOfAccountSystemCode> GetSystemChartOfAccounts(object parameters)
        {
            // Returns each ChartOfAccountId member as its name and numeric value, in the order
            // Enum.GetNames gives them.
            List<string> enumNames = Enum.GetNames(typeof(ChartOfAccountId)).ToList();
            var systemCodes = new List<ChartOfAccountSystemCode>();
            enumNames.ForEach(name =>
            {
                var code = (ChartOfAccountId)Enum.Parse(typeof(ChartOfAccountId), name, true);
                var systemCode = new ChartOfAccountSystemCode();
                systemCode.Code = (int)code;
                systemCode.Name = name;
                systemCodes.Add(systemCode);
            });
            return systemCodes;
        }


        /// <summary>
        /// Subclass hooks. The create hook runs inside the create transaction with its context, the
        /// update and remove hooks run before their saves, and the node hook runs only for bank
        /// rows while the tree is built.
        /// </summary>
        protected abstract void HandleCreateBankChannel(ChartOfAccount coa, InvoicingEntities context);
        protected abstract void HandleUpdateBankChannel(ChartOfAccount coa);
        protected abstract int HandleRemoveBankChannel(ChartOfAccount coa, List<long> ChartIds);

        protected abstract void HandleBankChannel(ChartOfAccountTreeResult node, List<long> ChartIds);
        protected abstract long HandleFindCharOfAccountFolder(ChartOfAccount coa);
        protected abstract object HandleFindCharOfAccountById(long coaId);
        protected abstract object HandleOwnChannelFindById(long id);

        /// <summary>
        /// The first call passes the roots together with depth 0, so each root first matches
        /// itself. The recursive call with depth 1 then overwrites that Children with the real
        /// depth-1 rows, and from there each level looks one depth further down.
        /// </summary>
        protected List<ChartOfAccountTreeResult> GetNode(List<ChartOfAccountTreeResult> nodes, List<ChartOfAccountTreeResult> allNodes, int depth)
        {
            nodes.ForEach((ChartOfAccountTreeResult node) =>
            {
                // Children are the rows at the given depth whose Left lies within the node's
                // bounds, ordered by code.
                List<ChartOfAccountTreeResult> childrenNodes = allNodes.Where(c => c.Depth == depth && c.Left >= node.Left && !(c.Left > node.Right)).OrderBy(o => o.Code).ToList();
                if (childrenNodes.Count() >= 1)
                {
                    node.Children = childrenNodes;
                    GetNode(node.Children, allNodes, depth + 1);
                }
                else
                {
                    // A folder with no children gets an empty list; a non-folder leaf gets null.
                    node.Children = node.IsControlAccount ? new List<ChartOfAccountTreeResult>() : null;
                }

            });
            return nodes;
        }

        /// <summary>
        /// Builds a logo path under the profile's media folder. Types without a case, such as
        /// BankAccount and Branch, return the folder path with no file name.
        /// </summary>
        public string GetLogoUrl(BankingChannelType channelType)
        {
            string baseUrl = $"{_currentProfile.MediaFolder}share/logo-bank/";
            switch (channelType)
            {
                case BankingChannelType.PettyCash:
                    baseUrl += "petty-cash.png";
                    break;
                case BankingChannelType.Cheque:
                    baseUrl += "cheque.png";
                    break;
                case BankingChannelType.CreditCard:
                    baseUrl += "credit-card.png";
                    break;
                case BankingChannelType.OtherBank:
                    baseUrl += "other-bank.png";
                    break;
                case BankingChannelType.OtherChannels:
                    baseUrl += "other-channel.png";
                    break;
            }
            return baseUrl;
        }
    }
}
