/*
 * Builds chart-of-account views for the company of the current profile: a filtered, paged grid of
 * leaf accounts with balances, hierarchical account trees, per-product account choices and a
 * per-channel banking summary. Accounts form a nested-set tree. Ancestry is found by testing
 * whether one account's Left falls inside another's Left..Right span, and an account's depth is
 * the number of accounts enclosing it. Account rows come from the relational handlers, while
 * balances come from a MongoDB collection through FindBalance, which takes the latest active entry
 * per account up to a cut-off date. GetGridData chains GetNodeFromChart,
 * GetChartOfAccountWithTypeParent, HandlerFilter, paging, FindBalance and _prepareGrid in that
 * order. GetProductChartOfAccount can read and refill a per-company cache when a feature toggle is
 * on.
 */
using Dallanix.Data;
using Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Models.BankMenu;
using Dallanix.Logic.Models.Grids;
using Dallanix.Logic.Services;
using Core.Interface;
using MongoDB.Driver;
using Newtonsoft.Json;
using PagedList;
using Dallanix.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix.Logic.GeneralLedger
{
    public class ChartOfAccountLogic
    {
        /// <summary>
        /// The company id read from this profile scopes the account, bank account and
        /// system-account queries below; it is read again at each call rather than stored.
        /// </summary>
        ICurrentProfile _currentProfile;
        IDataHandler<BankAccount> _bankAccountHandler;
        /// <summary>
        /// Supplies the MongoDB context whose BookOfAccount collection FindBalance reads balances
        /// from.
        /// </summary>
        Data.Handlers.BookOfAccountMongoHandler _bookOfAccountMongoHandler;
        ISimpleDataHandler<ChartOfAccount> _chartOfAccountHandler;
        IDataHandler<SystemChartOfAccount> _systemChartOfAccountHandler;
        FiscalYearLogic _fiscalYearLogic;
        /// <summary>
        /// Cache service holding the serialized product account lists per company; only
        /// GetProductChartOfAccount reads or writes it.
        /// </summary>
        private IRedisChartOfAccountProductService _redisChartOfAccountProductService;
        /// <summary>
        /// Decides whether GetProductChartOfAccount consults and refills the cache or always
        /// rebuilds from the database.
        /// </summary>
        private readonly IFeatureToggle _featureToggle;
        BankingChannelsService _bankingChannelsService;

        public ChartOfAccountLogic(
              ICurrentProfile currentProfile,
              ISimpleDataHandler<ChartOfAccount> chartOfAccountHandler,
              IDataHandler<BankAccount> bankAccountHandler,
              Data.Handlers.BookOfAccountMongoHandler bookOfAccountMongoHandler,
              FiscalYearLogic fiscalYearLogic,
              IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
              IRedisChartOfAccountProductService redisChartOfAccountProductService,
              IFeatureToggle featureToggle,
              BankingChannelsService BankingChannelsService)
        {
            // The constructor only stores its collaborators; no query runs until a method is
            // called.
            _currentProfile = currentProfile;
            _chartOfAccountHandler = chartOfAccountHandler;
            _bookOfAccountMongoHandler = bookOfAccountMongoHandler;
            _bankAccountHandler = bankAccountHandler;
            _fiscalYearLogic = fiscalYearLogic;
            _systemChartOfAccountHandler = systemChartOfAccountHandler;
            _redisChartOfAccountProductService = redisChartOfAccountProductService;
            _featureToggle = featureToggle;
            _bankingChannelsService = BankingChannelsService;
        }

        /// <summary>
        /// Loads one account by id and attaches the bank account whose ChartOfAccountId points at
        /// it. Both lookups are limited to the current company and to rows not marked deleted.
        /// </summary>
        public ChartOfAccount GetChartOfAccount(long id)
        {
            var chartOfAccount = _chartOfAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.Id == id);
            chartOfAccount.BankAccount = _bankAccountHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.ChartOfAccountId == id);
            return chartOfAccount;
        }

        /// <summary>
        /// Returns one page of leaf accounts with their ancestor names and balances. Total counts
        /// the rows left after filtering but before paging, so a pager can be sized from it.
        /// CurrentPage in the result falls back to 1 when the query gives none.
        /// </summary>
        public SimpleListResult<ChartOfAccountGrid> GetGridData(string culture, SimpleQuery _searchQuery)
        {
            // Accounts mapped to system code 142 are dropped before the tree is built. They
            // therefore stop counting as ancestors, which lowers the depth of anything they
            // enclose.
            var ignoreChart = _systemChartOfAccountHandler.FindList(s => s.CompanyId == _currentProfile.Company.Id && s.SystemCode == 142).Select(a => a.ChartOfAccountId);
            var bankAccounts = _bankAccountHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false).ToList();
            var chartOfAccounts = _chartOfAccountHandler.FindList(c => c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id && !ignoreChart.Contains(c.Id)).ToList();

            // Nodes carry each account's depth and culture-dependent name; _prepareGrid later
            // inner-joins on them by id.
            var nodes = GetNodeFromChart(culture, chartOfAccounts);
            var chartOfAccountWithTypeGrids = GetChartOfAccountWithTypeParent(chartOfAccounts, nodes);
            // Filtering and sorting run on the full list before paging, so each page is a slice of
            // the already sorted result.
            chartOfAccountWithTypeGrids = HandlerFilter(_searchQuery, chartOfAccountWithTypeGrids);

            List<ChartOfAccountWithType> chartOfAccountWithTypeGridList = chartOfAccountWithTypeGrids;
            // Paging applies only when both CurrentPage and PageSize are set; otherwise every
            // filtered row goes on. ToPagedList takes a 1-based page number, so page 2 with size
            // 20 yields rows 21 to 40.
            if (_searchQuery.CurrentPage != null)
            {
                if (_searchQuery.PageSize != null)
                {
                    chartOfAccountWithTypeGridList = chartOfAccountWithTypeGrids.ToPagedList(_searchQuery.CurrentPage.Value, _searchQuery.PageSize.Value).ToList();
                }
            }
            // Balances are looked up only for the rows on the current page, which keeps the
            // per-account Mongo queries to one page. Without a page every row is taken.
            var endOfPeriodDate = GetEndOfPeriodDate(_searchQuery);
            var chartOfAccountIdList = chartOfAccountWithTypeGridList.Select(c => c.Id).ToList();
            var bookOfAccountList = FindBalance(_currentProfile.Company.Id, endOfPeriodDate, chartOfAccountIdList);
            var gridData = _prepareGrid(bankAccounts, nodes, chartOfAccountWithTypeGridList, bookOfAccountList);
            return new SimpleListResult<ChartOfAccountGrid>
            {
                List = gridData,
                Total = chartOfAccountWithTypeGrids.Count(),
                CurrentPage = _searchQuery.CurrentPage ?? 1
            };
        }

        /// <summary>
        /// Merges account rows, nodes, balances and bank accounts into grid rows. The join on nodes
        /// is inner, so an account without a node is left out. The join on balances is a left join,
        /// so an account with no book entry still appears with a balance of 0.
        /// </summary>
        private List<ChartOfAccountGrid> _prepareGrid(List<BankAccount> bankAccounts, List<Node> nodes, List<ChartOfAccountWithType> chartOfAccountWithTypeGrids, List<BookOfAccount> bookOfAccountList)
        {
            var results = (from chart in chartOfAccountWithTypeGrids
                           join node in nodes on chart.Id equals node.Id
                           join book in bookOfAccountList on chart.Id equals book.ChartOfAccountId into bookGroup
                           from book in bookGroup.DefaultIfEmpty()
                           select new ChartOfAccountGrid
                           {
                               // Balance keeps the stored sign for Asset and Expense accounts and
                               // flips it for every other category: a stored 300 shows as -300 and
                               // a stored -500 shows as 500. Empty foreign names and descriptions
                               // fall back to the local text, Tax is fixed at zero, and
                               // IsControlAccount copies IsFolder.
                               Id = chart.Id,
                               Code = chart.Code,
                               Category = chart.Category,
                               NameLocal = chart.NameLocal,
                               NameForeign = string.IsNullOrEmpty(chart.NameForeign)?chart.NameLocal:chart.NameForeign,
                               DescriptionLocal = chart.DescriptionLocal,
                               DescriptionForeign = string.IsNullOrEmpty(chart.DescriptionForeign)?chart.DescriptionLocal:chart.DescriptionForeign,
                               Tax = (decimal)0,
                               Balance = book != null ? chart.Category == ChartOfAccountCategory.Asset || chart.Category == ChartOfAccountCategory.Expense ? book.Balance : book.Balance > 0 ? book.Balance * -1 : Math.Abs(book.Balance) : 0,
                               IsBank = chart.IsBank,
                               IsReceivable = chart.IsReceivable,
                               ParentId = chart.ParentId,
                               BankAccount = bankAccounts.Where(c => c.ChartOfAccountId == chart.Id).FirstOrDefault(),
                               IsControlAccount = chart.IsFolder,
                               Types = chart.Types
                           }
            ).ToList();
            return results;
        }

        /// <summary>
        /// Turns cumulative revenue and expense balances into movement within the period. It
        /// subtracts each account's balance at the end of the preceding period, as chosen by
        /// GetPreviousPeriodDate.
        /// </summary>
        private List<BookOfAccount> _handlerRevenueExpense(SimpleQuery _searchQuery, List<ChartOfAccountWithType> chartOfAccountWithTypeGrids, List<BookOfAccount> bookOfAccountList)
        {
            var revenueExpenses = new List<ChartOfAccountCategory> { ChartOfAccountCategory.Revenue, ChartOfAccountCategory.Expense };
            var revenueExpenseChartOfAccountIdList = chartOfAccountWithTypeGrids
                                                .Where(c => revenueExpenses.Contains(c.Category))
                                                .Select(c => c.Id)
                                                .ToList();

            // With no revenue or expense rows, the second MongoDB pass is skipped and the list
            // comes back as given.
            if (revenueExpenseChartOfAccountIdList.Any())
            {
                var previousEndDate = GetPreviousPeriodDate(_searchQuery);
                var previousBookOfAccountList = FindBalance(_currentProfile.Company.Id, previousEndDate, revenueExpenseChartOfAccountIdList);

                // Only revenue and expense ids were queried for previous balances, so rows of
                // other categories find no match in the left join and keep their balance.
                bookOfAccountList = (from c in bookOfAccountList
                                     join p in previousBookOfAccountList on c.ChartOfAccountId equals p.ChartOfAccountId into ps
                                     from p in ps.DefaultIfEmpty()
                                     select new
                                     {
                                         Book = c,
                                         Draft = p
                                     }
                        ).Select(combinedBoook =>
                        {
                            // The BookOfAccount objects of the incoming list are changed in place,
                            // not copied, so any holder of that list sees the reduced figures. For
                            // example, a current 1200 with a previous 800 becomes 400.
                            var result = combinedBoook.Book;
                            if (combinedBoook.Draft != null)
                            {
                                result.Balance -= combinedBoook.Draft.Balance;
                            }
                            return result;
                        }).ToList();
            }

            return bookOfAccountList;
        }

        /// <summary>
        /// Pairs every node with every node whose Left..Right span contains its Left, the node
        /// itself included, and orders the pairs outermost ancestor first. Example: root [1,10],
        /// child [2,5], leaf [3,4] gives the leaf three pairs, in the order root, child, leaf.
        /// </summary>
        private List<ChartOfAccountWithType> GetChartOfAccountWithTypeParent(List<ChartOfAccount> chartOfAccounts, List<Node> nodes)
        {
            var joinResult = (from n1 in nodes
                              join n2 in nodes on 1 equals 1
                              where (n1.Left >= n2.Left) && (n1.Left <= n2.Right)
                              select new
                              {
                                  NodeId = n1.Id,
                                  NodeLeft = n1.Left,
                                  ParentId = n2.Id,
                                  ParentName = n2.Name,
                                  ParentLeft = n2.Left
                              }).OrderBy(o => o.ParentLeft).ToList();

            // Collects ids of accounts that enclose other accounts. It is filled as a side effect
            // inside the Select below, so the ToList must run before the final filter reads it.
            var ids = new List<long>();

            var chartOfAccountWithTypeGrids = chartOfAccounts.Select(row =>
                                              {
                                                  var chartOfAccountWithTypeGrid = new ChartOfAccountWithType
                                                  {
                                                      Id = row.Id,
                                                      Code = row.Code,
                                                      Category = row.Category,
                                                      NameLocal = row.NameLocal,
                                                      NameForeign = row.NameForeign,
                                                      DescriptionLocal = row.DescriptionLocal,
                                                      DescriptionForeign = row.DescriptionForeign,
                                                      IsDefault = row.IsDefault,
                                                      IsBank = row.IsBank,
                                                      IsReceivable = row.IsReceivable,
                                                      Right = row.Right,
                                                      Left = row.Left,
                                                      Value = row.Value,
                                                      IsFolder = row.IsFolder,
                                                  };
                                                  // Types lists the names of all enclosing accounts,
                                                  // outermost first and excluding the account itself.
                                                  // For the leaf in the example that is the root name,
                                                  // then the child name.
                                                  chartOfAccountWithTypeGrid.Types = joinResult
                                                     .Where(c => c.NodeId == row.Id && c.ParentId != row.Id)
                                                     .Select(s => s.ParentName)
                                                     .ToArray();
                                                  // The last enclosing pair after ordering by
                                                  // ParentLeft is the nearest parent, the child in the
                                                  // example. A root has no such pair, so LastOrDefault
                                                  // gives 0.
                                                  chartOfAccountWithTypeGrid.ParentId = joinResult
                                                     .Where(c => c.NodeId == row.Id && c.ParentId != row.Id)
                                                     .Select(s => s.ParentId)
                                                     .LastOrDefault();
                                                  // Every account encloses itself once, so any other
                                                  // count means the account contains further accounts.
                                                  // Such accounts go into ids.
                                                  if (joinResult.Where(c => c.ParentId == row.Id).Count() != 1)
                                                  {
                                                      ids.Add(row.Id);
                                                  }
                                                  return chartOfAccountWithTypeGrid;
                                              })
                                              .ToList();
            // Only accounts that enclose nothing and are not flagged as folders reach the grid.
            var allChartOfAccountWithTypeGrids = chartOfAccountWithTypeGrids.Where(row => !ids.Contains(row.Id) && row.IsFolder == false).ToList();
            return allChartOfAccountWithTypeGrids;
        }

        /// <summary>
        /// Groups, for each account, the accounts whose span contains it, the account itself
        /// included. Depth is the group size minus one, so root, child and leaf in the example get
        /// 0, 1 and 2. The result is ordered by Left, which is a pre-order walk of the tree. Name
        /// uses the local text when the culture is "th" or the foreign name is empty.
        /// </summary>
        public List<Node> GetNodeFromChart(string culture, List<ChartOfAccount> chartOfAccounts)
        {
            var joinResult = (from nodeParent in chartOfAccounts
                              join node in chartOfAccounts on 1 equals 1
                              where (node.Left >= nodeParent.Left) && (node.Left <= nodeParent.Right)
                              select new
                              {
                                  Parent = nodeParent,
                                  Node = node
                              }).ToList();

            var nodeGroups = from a in joinResult
                             group a.Node by a.Node.Id into nodeGroup
                             orderby nodeGroup.FirstOrDefault().Left
                             select nodeGroup;

            var results = nodeGroups.Select(nodeGroup => new Node
            {
                Id = nodeGroup.FirstOrDefault().Id,
                Name = culture == "th" || string.IsNullOrEmpty(nodeGroup.FirstOrDefault().NameForeign) ? nodeGroup.FirstOrDefault().NameLocal : nodeGroup.FirstOrDefault().NameForeign,
                Depth = nodeGroup.Count() - 1,
                Left = chartOfAccounts.Where(c => c.Id == nodeGroup.FirstOrDefault().Id).Select(s => s.Left).FirstOrDefault(),
                Right = chartOfAccounts.Where(c => c.Id == nodeGroup.FirstOrDefault().Id).Select(s => s.Right).FirstOrDefault()
            }).ToList();
            return results;
        }

        /// <summary>
        /// Applies the category and keyword filters from the query and then sorts by Code. The
        /// filter collection on the query must be non-null, because both lookups enumerate it.
        /// </summary>
        public List<ChartOfAccountWithType> HandlerFilter(SimpleQuery _searchQuery, List<ChartOfAccountWithType> chartOfAccountWithTypes)
        {
            //Search
            //Category
            var _searchCategory = _searchQuery.Filter.Where(c => c.ColumnName == "chartOfAccountCatagory").FirstOrDefault();
            if (_searchCategory != null && !string.IsNullOrEmpty(_searchCategory.ColumnValue))
            {
                chartOfAccountWithTypes = chartOfAccountWithTypes.Where(row => (int)row.Category == int.Parse(_searchCategory.ColumnValue)).ToList();
            }
            //Keyword
            var _searchString = _searchQuery.Filter.Where(c => c.ColumnName == "coaFilter").FirstOrDefault();
            if (_searchString != null && !string.IsNullOrEmpty(_searchString.ColumnValue))
            {
                chartOfAccountWithTypes = chartOfAccountWithTypes.Where(
                  row => 
                  (!string.IsNullOrEmpty(row.NameLocal) && row.NameLocal.ToLower().Contains(_searchString.ColumnValue.ToLower())) ||
                  (!string.IsNullOrEmpty(row.DescriptionLocal) && row.DescriptionLocal.ToLower().Contains(_searchString.ColumnValue.ToLower())) ||
                  row.Types.Where(type => type.ToLower().Contains(_searchString.ColumnValue.ToLower())).Any() ||
                  (!string.IsNullOrEmpty(row.NameForeign) && row.NameForeign.ToLower().Contains(_searchString.ColumnValue.ToLower())) ||
                  (!string.IsNullOrEmpty(row.DescriptionForeign) && row.DescriptionForeign.ToLower().Contains(_searchString.ColumnValue.ToLower())) ||
                  (!string.IsNullOrEmpty(row.Code) && row.Code.ToLower().Contains(_searchString.ColumnValue.ToLower()))).ToList();
            }
            //SORT
            if (_searchQuery.SortBy != null && _searchQuery.SortBy.FirstOrDefault().name == "code" && _searchQuery.SortBy.FirstOrDefault().sortOrder == OrderBy.Desc)
            {
                // Descending order is used only when the first sort entry asks for code
                // descending. Any other sort request, or none, gives ascending order by Code.
                chartOfAccountWithTypes = chartOfAccountWithTypes.OrderByDescending(c => c.Code).ToList();
            }
            else
            {
                chartOfAccountWithTypes = chartOfAccountWithTypes.OrderBy(c => c.Code).ToList();
            }

            return chartOfAccountWithTypes;
        }

        /// <summary>
        /// When editing, pass the account's own id so its current code is not counted as a clash;
        /// the default 0 suits a new account. Deleted accounts and other companies' accounts are
        /// ignored.
        /// </summary>
        public bool IsDuplicateCode(string code, long id = 0)
        {
            if (_chartOfAccountHandler.Find(c => c.Id != id && c.Code == code && c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id) != null)
                return true;
            return false;
        }

        /// <summary>
        /// Runs one MongoDB query per id and keeps the latest active entry posted on or before the
        /// cut-off. Ties are broken by ApprovedOn, then JournalEntryId, then RowNumber, all
        /// descending, and that entry's Balance serves as the account's balance. Accounts with no
        /// entry are dropped, so the list can be shorter than the ids given. Callers therefore
        /// match results by ChartOfAccountId rather than by position.
        /// </summary>
        public List<BookOfAccount> FindBalance(long companyId, DateTime fiscalYearEnd, List<long> chartOfAccountIds)
        {
            var context = _bookOfAccountMongoHandler.Context();
            var _collection = context.Database.GetCollection<BookOfAccount>(MongoDBCollection.BookOfAccount.ToString());
            var bookofAccountList = chartOfAccountIds.Select(chartOfAccountId =>
            {
                var filter = Builders<BookOfAccount>.Filter.Eq(eq => eq.CompanyId, companyId);
                filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.ChartOfAccountId, chartOfAccountId);
                filter &= Builders<BookOfAccount>.Filter.Eq(eq => eq.BookOfAccountStatus, BookOfAccountStatus.Activate);
                // The cut-off is inclusive, so an entry whose PostedDate equals fiscalYearEnd is
                // counted.
                filter &= Builders<BookOfAccount>.Filter.Lte(eq => eq.PostedDate, fiscalYearEnd);
                var sort = Builders<BookOfAccount>.Sort.Descending(s => s.PostedDate).Descending(s => s.ApprovedOn).Descending(s => s.JournalEntryId).Descending(s => s.RowNumber);
                // Limit(1) with the sort means only the single newest matching document is
                // transferred per account.
                var item = _collection.Find(filter).Sort(sort).Limit(1).FirstOrDefault();
                return item;
            }).Where(c => c != null).ToList();
            return bookofAccountList;
        }


        /// <summary>
        /// Returns the root accounts of the current company, each carrying its descendant tree in
        /// Children, optionally limited to one category. The category filter and the system code
        /// 142 exclusion run before depths are counted. An account whose ancestors are of another
        /// category, or excluded, therefore gets a smaller depth and can surface as a root.
        /// </summary>
        public List<Node> GetGroupOfAccount(string culture, ChartOfAccountCategory? chartOfAccountCategory = null)
        {
            var chartOfAccounts = ((InvoicingEntities)_chartOfAccountHandler.Context()).ChartOfAccount.Where(c => c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id && (!chartOfAccountCategory.HasValue || (chartOfAccountCategory.HasValue && (int)c.Category == (int?)chartOfAccountCategory))).ToList();
            var ignoreChart = _systemChartOfAccountHandler.FindList(s => s.CompanyId == _currentProfile.Company.Id && s.SystemCode == 142).Select(a => a.ChartOfAccountId);
            chartOfAccounts = chartOfAccounts.Where(c => !ignoreChart.Contains(c.Id)).ToList();
            // Depth is the number of enclosing accounts minus one, as in GetNodeFromChart. Here
            // the node also keeps Code, Category and folder status, and the final OrderBy Code
            // fixes sibling order within every Children list.
            var nodes = (from nodeParent in chartOfAccounts
                         join node in chartOfAccounts on 1 equals 1
                         where (node.Left >= nodeParent.Left) && (node.Left <= nodeParent.Right)
                         group node by node.Id into nodeGroup
                         orderby nodeGroup.FirstOrDefault().Left
                         select nodeGroup)
                         .Select(nodeGroup => new Node
                         {
                             Id = nodeGroup.FirstOrDefault().Id,
                             Code = nodeGroup.FirstOrDefault().Code,
                             Name = culture == "th" || string.IsNullOrEmpty(nodeGroup.FirstOrDefault().NameForeign) ? nodeGroup.FirstOrDefault().NameLocal : nodeGroup.FirstOrDefault().NameForeign,
                             Category = nodeGroup.FirstOrDefault().Category,
                             Depth = nodeGroup.Count() - 1,
                             IsControlAccount = nodeGroup.FirstOrDefault().IsFolder,
                             Left = nodeGroup.FirstOrDefault().Left,
                             Right = nodeGroup.FirstOrDefault().Right,
                         }).OrderBy(o => o.Code).ToList();
            // GetNode fills Children on the same Node objects held in parentNodes, so returning
            // parentNodes returns the whole tree.
            var depth = 0;
            var parentNodes = nodes.Where(c => c.Depth == depth).ToList();
            GetNode(parentNodes, nodes, depth);

            return parentNodes;
        }
        /// <summary>
        /// Returns non-folder, non-deleted accounts of the current company sorted by Code, without
        /// those mapped to system code 142.
        /// </summary>
        public List<ChartOfAccount> GetLeafNodes()
        {
            var chartOfAccounts = ((InvoicingEntities)_chartOfAccountHandler.Context()).ChartOfAccount
            .Where(c => c.IsDelete == false && c.CompanyId == _currentProfile.Company.Id && c.IsFolder == false).OrderBy(c => c.Code).ToList();
            var ignoreChart = _systemChartOfAccountHandler.FindList(s => s.CompanyId == _currentProfile.Company.Id && s.SystemCode == 142).Select(a => a.ChartOfAccountId);
            chartOfAccounts = chartOfAccounts.Where(c => !ignoreChart.Contains(c.Id)).ToList();
            return chartOfAccounts;
        }
        /// <summary>
        /// Walks one depth level at a time. In the first call each root finds only itself at depth
        /// 0, so its Children briefly holds itself. The recursion at depth+1 then replaces that
        /// with the depth-1 accounts inside its span, and so on downward. Accounts with nothing at
        /// the next depth keep Children unset. It returns the same list it was given.
        /// </summary>
        public static List<Node> GetNode(List<Node> nodes, List<Node> allNodes, int depth)
        {
            nodes.ForEach(node =>
            {
                var childrens = allNodes.Where(c => c.Depth == depth && (c.Left >= node.Left && c.Left <= node.Right)).ToList();
                if (childrens.Count() >= 1)
                {
                    node.Children = childrens;
                    GetNode(node.Children, allNodes, depth + 1);
                }
            });
            return nodes;
        }

        /// <summary>
        /// Same selection as GetLeafNodes but unsorted and without the system code 142 exclusion.
        /// </summary>
        public IList<ChartOfAccount> GetChildNode()
        {
            return _chartOfAccountHandler.FindList(
                          coa => coa.CompanyId == _currentProfile.Company.Id &&
                          coa.IsDelete == false && coa.IsFolder == false);
        }

        /// <summary>
        /// Builds three account lists, for products, services and EDSA, each with accounts offered
        /// for selling and buying. When caching is on, a non-blank cached JSON value for the
        /// company is returned as is. Otherwise the lists are rebuilt and written back to the
        /// cache.
        /// </summary>
        public List<ProductChartOfAccount> GetProductChartOfAccount(string culture)
        {
            if (_featureToggle.IsChartOfAccountProductCaching)
            {
                var redisResult = this._redisChartOfAccountProductService.GetValue(_currentProfile.Company.Id, ChartOfAccountKeys.Products);
                if (!string.IsNullOrWhiteSpace(redisResult))
                {
                    return JsonConvert.DeserializeObject<List<ProductChartOfAccount>>(redisResult);
                }
            }

            var list = new List<ProductChartOfAccount>();
            // All system codes needed below are loaded in one query; each section then filters
            // this single in-memory list by code.
            var systemChartOfAccountId = new List<int> { 2102,
            2101,
            103,
            2100,
            1008,
            116,
            102,
           };
            // The second argument names the linked ChartOfAccount, which every projection below
            // reads through s.ChartOfAccount.
            var systemCharts = _systemChartOfAccountHandler.FindList(a => (a.CompanyId == _currentProfile.Company.Id) && systemChartOfAccountId.Contains(a.SystemCode), c => c.ChartOfAccount);
            var service = new ProductChartOfAccount();
            service.ProductType = ProductTypes.Service;
            // For services, the lowest-code account mapped to 2101 is the root. Its descendants
            // become the selling accounts, with the one matching code 103 flagged as default.
            // Extra accounts mapped to 2101 are ignored.
            var sellChartOfAccounts = systemCharts.Where(s => s.SystemCode == 2101).Select(s => new Node
            {
                Id = s.ChartOfAccountId,
                Code = s.ChartOfAccount.Code,
                Name = culture == "th" || string.IsNullOrEmpty(s.ChartOfAccount.NameForeign) ? s.ChartOfAccount.NameLocal : s.ChartOfAccount.NameForeign,
                Category = s.ChartOfAccount.Category,
                Depth = 0,
                IsControlAccount = false,
                Left = 0,
                Right = 0,
                IsDefalut = false,
            }).ToList().OrderBy(o => o.Code).ToList();
            if (sellChartOfAccounts.FirstOrDefault() != null)
            {
                service.SellChartOfAccounts = GetChildByParentNode(sellChartOfAccounts.FirstOrDefault(), culture, 103, systemCharts);
            }
            // Services get no buying accounts; the value is set to null explicitly.
            service.BuyChartOfAccounts = null;
            var product = new ProductChartOfAccount();
            product.ProductType = ProductTypes.Product;
            // For products, the root mapped to 2100 supplies selling accounts with the 102 account
            // as default. The root mapped to 2102 supplies buying accounts with the 1008 account
            // as default.
            var productChart = systemCharts.Where(s => s.SystemCode == 2100).Select(s => new Node
            {
                Id = s.ChartOfAccountId,
                Code = s.ChartOfAccount.Code,
                Name = culture == "th" || string.IsNullOrEmpty(s.ChartOfAccount.NameForeign) ? s.ChartOfAccount.NameLocal : s.ChartOfAccount.NameForeign,
                Category = s.ChartOfAccount.Category,
                Depth = 0,
                IsControlAccount = false,
                Left = 0,
                Right = 0,
                IsDefalut = false,
            }).ToList().OrderBy(o => o.Code).ToList();
            if (productChart.FirstOrDefault() != null)
            {
                product.SellChartOfAccounts = GetChildByParentNode(productChart.FirstOrDefault(), culture, 102, systemCharts);
            }

            var remainingProduct = systemCharts.Where(s => s.SystemCode == 2102).Select(s => new Node
            {
                Id = s.ChartOfAccountId,
                Code = s.ChartOfAccount.Code,
                Name = culture == "th" || string.IsNullOrEmpty(s.ChartOfAccount.NameForeign) ? s.ChartOfAccount.NameLocal : s.ChartOfAccount.NameForeign,
                Category = s.ChartOfAccount.Category,
                Depth = 0,
                IsControlAccount = false,
                Left = 0,
                Right = 0,
                IsDefalut = false,
            }).ToList().OrderBy(o => o.Code).ToList();
            if (remainingProduct.FirstOrDefault() != null)
            {
                product.BuyChartOfAccounts = GetChildByParentNode(remainingProduct.FirstOrDefault(), culture, 1008, systemCharts);
            }

            // EDSA selling accounts are a new list holding the product selling accounts followed
            // by the accounts mapped to 116, flat and none flagged default. EDSA buying accounts
            // are the full Expense tree from GetGroupOfAccount.
            var edsaProduct = new ProductChartOfAccount();
            edsaProduct.ProductType = ProductTypes.EDSA;
            edsaProduct.SellChartOfAccounts = new List<Node>();
            edsaProduct.SellChartOfAccounts.AddRange(product.SellChartOfAccounts);
            edsaProduct.SellChartOfAccounts.AddRange(systemCharts.Where(s => s.SystemCode == 116).Select(s => new Node
            {
                Id = s.ChartOfAccountId,
                Code = s.ChartOfAccount.Code,
                Name = culture == "th" || string.IsNullOrEmpty(s.ChartOfAccount.NameForeign) ? s.ChartOfAccount.NameLocal : s.ChartOfAccount.NameForeign,
                Category = s.ChartOfAccount.Category,
                Depth = 0,
                IsControlAccount = false,
                Left = 0,
                Right = 0,
                IsDefalut = false,
            }).ToList().OrderBy(o => o.Code).ToList());
            edsaProduct.BuyChartOfAccounts = GetGroupOfAccount(culture, ChartOfAccountCategory.Expense);

            // The list order is product, then service, then EDSA.
            list.Add(product);
            list.Add(service);
            list.Add(edsaProduct);

            // The freshly built lists are written under the company id, so later calls with
            // caching on skip the database work above.
            if (_featureToggle.IsChartOfAccountProductCaching)
            {
                _redisChartOfAccountProductService.SetHashData(_currentProfile.Company.Id, list, ChartOfAccountKeys.Products);
            }
            return list;
        }

        /// <summary>
        /// Returns one menu item per bank account, credit card, petty cash and other channel, each
        /// with its current balance, followed by a cash item. Balances are read with
        /// DateTime.MaxValue as the cut-off, so every posted active entry counts.
        /// </summary>
        public List<BankMenuItem> GetEachChannelSummary(DateTime fiscalYearEnd, BankingEachChannelsDTO bankingEachChannels)
        {
            var chartOfAccountIds = _getChartOfAccountIdFromBankChannel(bankingEachChannels);
            // The account mapped to system code 130 backs the cash item. It must exist, because
            // its ChartOfAccountId is read directly.
            var cashChart = _systemChartOfAccountHandler.Find(s => s.CompanyId == _currentProfile.Company.Id && s.SystemCode == 130);
            chartOfAccountIds.Add(cashChart.ChartOfAccountId);
            var bookOfAccountList = FindBalance(_currentProfile.Company.Id, DateTime.MaxValue, chartOfAccountIds);
            var channelList = _mappingChannelValue(bankingEachChannels, bookOfAccountList);
            // The cash item always has Id 0 and grouping PaymentIn. Its value and account id stay
            // 0 unless a balance row exists for the system code 130 account. It is appended after
            // all channel items.
            var firstChannel = new BankMenuItem
            {
                Id = 0,
                Name = "เงินสด",
                ChannelType = BankingChannelType.Cash,
                Value = 0,
                ChartOfAccountId = 0,
                BankMenuGrouping = BankMenuGrouping.PaymentIn,
                Order = 0,
            };
            var cashBook = bookOfAccountList.Where(b => b.ChartOfAccountId == cashChart.ChartOfAccountId).FirstOrDefault();
            if (cashBook != null)
            {
                firstChannel.Value = cashBook.Balance;
                firstChannel.ChartOfAccountId = cashBook.ChartOfAccountId;
            }

            channelList.Add(firstChannel);
            return channelList;
        }

        /// <summary>
        /// Returns every descendant of the given account, strictly inside its Left..Right span and
        /// so excluding the account itself. Folders and accounts at any depth are included, sorted
        /// by Code, with Depth, Left and Right zeroed. The account is re-read by id to get its
        /// bounds, because the node passed in carries zeros there.
        /// </summary>
        private List<Node> GetChildByParentNode(Node node, string culture, int defalutValue, IList<SystemChartOfAccount> systemChart)
        {
            var coaId = node.Id;
            var coaRoot = _chartOfAccountHandler.Find(coa => coa.Id == coaId && coa.CompanyId == _currentProfile.Company.Id && coa.IsDelete == false);
            var coaList = _chartOfAccountHandler.FindList(c => c.Left > coaRoot.Left && c.Right < coaRoot.Right && c.CompanyId == coaRoot.CompanyId && c.IsDelete == false)
                .Select(s => new Node
                {
                    Id = s.Id,
                    Code = s.Code,
                    Name = culture == "th" || string.IsNullOrEmpty(s.NameForeign) ? s.NameLocal : s.NameForeign,
                    Category = s.Category,
                    Depth = 0,
                    IsControlAccount = false,
                    Left = 0,
                    Right = 0,
                    IsDefalut = false,
                }).ToList().OrderBy(o => o.Code).ToList();

            foreach (var n in coaList)
            {
                // An account is flagged default when its Code equals the lowest code among
                // accounts mapped to the given system code. This lookup is recomputed for every
                // descendant.
                if (n.Code == systemChart.Where(s => s.SystemCode == defalutValue).Select(s => new Node { Code = s.ChartOfAccount.Code }).ToList().OrderBy(o => o.Code).ToList().FirstOrDefault().Code)
                {
                    n.IsDefalut = true;
                }
            }
            return coaList;
        }

        /// <summary>
        /// Picks the balance cut-off for the grid from the query's range. Year ranges end on Dec
        /// 31, month ranges end on the month's last day, so February in a leap year ends on day 29.
        /// Fiscal-year ranges use FiscalYearLogic, and a custom range uses EndDate. Dates built
        /// from year and month carry a midnight time of day.
        /// </summary>
        protected DateTime GetEndOfPeriodDate(SimpleQuery _searchQuery)
        {
            DateTime endDate;
            switch (_searchQuery.Range)
            {
                case DataRange.AllYear:
                    endDate = new DateTime(DateTime.Now.Year, 12, 31);
                    break;

                case DataRange.ThisMonth:
                    endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                    break;

                case DataRange.AllYearSpecific:
                    endDate = new DateTime(_searchQuery.Year, 12, 31);
                    break;

                case DataRange.SpecificMonth:
                    endDate = new DateTime(_searchQuery.Year, _searchQuery.Month, DateTime.DaysInMonth(_searchQuery.Year, _searchQuery.Month));
                    break;

                // The fiscal year for the query's year supplies the end; the default branch does
                // the same for the current calendar year.
                case DataRange.SpecificFiscalYear:
                    endDate = _fiscalYearLogic.GetFiscalYear(_searchQuery.Year).EndPeriod;
                    break;

                case DataRange.CustomDate:
                    // A custom range without an EndDate falls back to the current moment.
                    endDate = _searchQuery.EndDate ?? DateTime.Now;
                    break;

                default:
                    endDate = _fiscalYearLogic.GetFiscalYear(DateTime.Now.Year).EndPeriod;
                    break;
            }
            return endDate;
        }

        /// <summary>
        /// Gives the end of the period just before the one GetEndOfPeriodDate picks, and is used by
        /// _handlerRevenueExpense. Year ranges step back one year, month ranges take the day before
        /// the month's first day, and fiscal ranges ask for the previous fiscal year.
        /// </summary>
        protected DateTime GetPreviousPeriodDate(SimpleQuery _searchQuery)
        {
            DateTime endDate;
            switch (_searchQuery.Range)
            {
                case DataRange.AllYear:
                    endDate = new DateTime(DateTime.Now.Year - 1, 12, 31);
                    break;

                case DataRange.ThisMonth:
                    // The first of this month minus one day is the last day of the previous month,
                    // so in March this yields the last day of February.
                    endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddDays(-1);
                    break;

                case DataRange.AllYearSpecific:
                    endDate = new DateTime(_searchQuery.Year - 1, 12, 31);
                    break;

                case DataRange.SpecificMonth:
                    endDate = new DateTime(_searchQuery.Year, _searchQuery.Month, 1).AddDays(-1);
                    break;

                case DataRange.SpecificFiscalYear:
                    endDate = _fiscalYearLogic.GetFiscalYear(_searchQuery.Year - 1).EndPeriod;
                    break;

                case DataRange.CustomDate:
                    // For a custom range the previous cut-off is StartDate itself, or the current
                    // moment when no start is given.
                    endDate = _searchQuery.StartDate ?? DateTime.Now;
                    break;

                default:
                    endDate = _fiscalYearLogic.GetFiscalYear(DateTime.Now.Year - 1).EndPeriod;
                    break;
            }
            return endDate;
        }

        /// <summary>
        /// Gathers account ids in the order other channels, credit cards, bank accounts, petty
        /// cash. Channels with no account id are skipped and duplicates are kept, so FindBalance
        /// may query an account more than once.
        /// </summary>
        protected List<long> _getChartOfAccountIdFromBankChannel(BankingEachChannelsDTO bankChannels)
        {
            var chartOfAccountIds = new List<long>();
            if (bankChannels.OtherChannels.Count() > 0)
            {
                foreach (var otherChannel in bankChannels.OtherChannels)
                {
                    if (otherChannel.ChartOfAccountId != null)
                    {
                        chartOfAccountIds.Add((long)otherChannel.ChartOfAccountId);
                    }
                }
            }
            if (bankChannels.CreditCards.Count() > 0)
            {
                foreach (var creditCard in bankChannels.CreditCards)
                {
                    if (creditCard.ChartOfAccountId != null)
                    {
                        chartOfAccountIds.Add((long)creditCard.ChartOfAccountId);
                    }
                }
            }
            if (bankChannels.BankAccounts.Count() > 0)
            {
                foreach (var bankAccount in bankChannels.BankAccounts)
                {
                    if (bankAccount.ChartOfAccountId != null)
                    {
                        chartOfAccountIds.Add((long)bankAccount.ChartOfAccountId);
                    }
                }
            }
            if (bankChannels.PettyCashes.Count() > 0)
            {
                foreach (var pettyCash in bankChannels.PettyCashes)
                {
                    if (pettyCash.ChartOfAccountId != null)
                    {
                        chartOfAccountIds.Add((long)pettyCash.ChartOfAccountId);
                    }
                }
            }
            return chartOfAccountIds;
        }

        /// <summary>
        /// Builds menu items in the order bank accounts, credit cards, petty cash, other channels.
        /// Bank accounts are grouped as BankAccount, credit cards as PaymentOut, and the rest as
        /// PaymentIn. Each item starts with value 0 and account id 0, which stay unless a balance
        /// row matches the channel's account.
        /// </summary>
        protected List<BankMenuItem> _mappingChannelValue(BankingEachChannelsDTO bankChannels, List<BookOfAccount> bookOfAccountList)
        {
            var allChannel = new List<BankMenuItem>();
            if (bankChannels.BankAccounts.Count() > 0)
            {
                foreach (var bankAccount in bankChannels.BankAccounts)
                {
                    var channel = new BankMenuItem
                    {
                        Id = bankAccount.Id,
                        Name = bankAccount.AccountName,
                        BankAccountNumber = bankAccount.AccountNumber,
                        BankName = bankAccount.BankName,
                        BranchName = bankAccount.Branch,
                        AccountType = bankAccount.AccountType,
                        Icon = bankAccount.BankUrl,
                        ChannelType = BankingChannelType.BankAccount,
                        Value = 0,
                        ChartOfAccountId = 0,
                        BankMenuGrouping = BankMenuGrouping.BankAccount,
                        Order = 0,
                    };
                    // The first balance row for the account is used. A channel whose
                    // ChartOfAccountId is null matches no row and keeps its zeros.
                    var book = bookOfAccountList.Where(b => b.ChartOfAccountId == bankAccount.ChartOfAccountId).FirstOrDefault();
                    if (book != null)
                    {
                        channel.Value = book.Balance;
                        channel.ChartOfAccountId = book.ChartOfAccountId;
                    }

                    allChannel.Add(channel);
                }
            }
            if (bankChannels.CreditCards.Count() > 0)
            {
                foreach (var creditCard in bankChannels.CreditCards)
                {
                    var channel = new BankMenuItem
                    {
                        Id = creditCard.Id,
                        Name = creditCard.CardName,
                        BankAccountNumber = creditCard.BankUrl,
                        BankName = creditCard.BankName,
                        Icon = creditCard.BankUrl,
                        ChannelType = BankingChannelType.CreditCard,
                        CardNumber = creditCard.CardNumber,
                        Value = 0,
                        ChartOfAccountId = 0,
                        BankMenuGrouping = BankMenuGrouping.PaymentOut,
                        Order = 0,
                    };
                    var book = bookOfAccountList.Where(b => b.ChartOfAccountId == creditCard.ChartOfAccountId).FirstOrDefault();
                    if (book != null)
                    {
                        channel.Value = book.Balance;
                        channel.ChartOfAccountId = book.ChartOfAccountId;
                    }

                    allChannel.Add(channel);
                }
            }
            if (bankChannels.PettyCashes.Count() > 0)
            {
                foreach (var pettyCash in bankChannels.PettyCashes)
                {
                    var channel = new BankMenuItem
                    {
                        Id = pettyCash.Id,
                        Name = pettyCash.Name,
                        ChannelType = BankingChannelType.PettyCash,
                        Icon = pettyCash.Url,
                        Value = 0,
                        ChartOfAccountId = 0,
                        BankMenuGrouping = BankMenuGrouping.PaymentIn,
                        Order = 0,
                    };
                    var book = bookOfAccountList.Where(b => b.ChartOfAccountId == pettyCash.ChartOfAccountId).FirstOrDefault();
                    if (book != null)
                    {
                        channel.Value = book.Balance;
                        channel.ChartOfAccountId = book.ChartOfAccountId;
                    }

                    allChannel.Add(channel);
                }
            }
            if (bankChannels.OtherChannels.Count() > 0)
            {
                foreach (var otherChannel in bankChannels.OtherChannels)
                {
                    var channel = new BankMenuItem
                    {
                        Id = otherChannel.Id,
                        Name = otherChannel.Name,
                        BankName = otherChannel.BankName,
                        Icon = otherChannel.Url,
                        Channel = otherChannel.Channel,
                        OtherChannelsType = otherChannel.Type,
                        ChannelType = BankingChannelType.OtherChannels,
                        Value = 0,
                        ChartOfAccountId = 0,
                        BankMenuGrouping = BankMenuGrouping.PaymentIn,
                        Order = 0,
                    };
                    var book = bookOfAccountList.Where(b => b.ChartOfAccountId == otherChannel.ChartOfAccountId).FirstOrDefault();
                    if (book != null)
                    {
                        channel.Value = book.Balance;
                        channel.ChartOfAccountId = book.ChartOfAccountId;
                    }

                    allChannel.Add(channel);
                }
            }
            return allChannel;
        }
    }
}
