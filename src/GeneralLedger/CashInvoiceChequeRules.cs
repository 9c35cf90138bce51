/*
 * Debits a paid cheque invoice into one of two system accounts, depending on the cheque date. Its
 * conditions mirror the cash rule, with MethodPayment set to Cheque. The account is chosen as a
 * ChartOfAccountEnum value, converted to int and used as the key into the system chart dictionary.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceChequeRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService = null;
        private List<Rule> rules = null;

        public CashInvoiceChequeRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CashInvoiceStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodOfPayment.Cheque).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {

                int chartofAccountId = 0;
                // A cheque paid after the payment date goes to SuspenseCheck. One paid on or
                // before it, or with no cheque date, goes to Check. Only the cheque date is
                // truncated to midnight. Example: payment on the 1st and cheque on the 10th gives
                // SuspenseCheck; cheque and payment both on the 1st gives Check.
                if (document.Current.CheckDatePaid.HasValue)
                {
                    chartofAccountId = (document.Current.CheckDatePaid.Value.Date > document.Current.DatePayment.Value  ? Convert.ToInt32(ChartOfAccountEnum.SuspenseCheck) : Convert.ToInt32(ChartOfAccountEnum.Check));

                }
                else
                {
                    chartofAccountId = Convert.ToInt32(ChartOfAccountEnum.Check);
                }
                

                _bookService.GLdocumentType = DocumentTypes.CashSales;
                // As in the cash rule, DatePayment must have a value or this line throws.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                // The enum-derived key must exist in the system chart dictionary, otherwise the
                // indexer throws.
                _bookService.AddDebit(document, _systemChartOfAccounts[chartofAccountId], document.Current.Collected.ToRounding(2));
            }
        }

    }
}
