/*
 * For one product type, groups the buy and sell chart-of-account choices as lists of Node objects
 * from the general ledger logic.
 */
using Dallanix.Data;
using Dallanix.Logic.GeneralLedger.Logics;
using Dallanix.Logic.GeneralLedger.Logics.AccountingReportLogics;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class ProductChartOfAccount
    {
        public ProductTypes ProductType { get; set; }
        public List<Node> BuyChartOfAccounts { get; set; }
        public List<Node> SellChartOfAccounts { get; set; }
    }
}
