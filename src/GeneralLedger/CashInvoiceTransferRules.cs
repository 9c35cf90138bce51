/*
 * Debits the bank account that received a transfer payment on a paid cash invoice. Its conditions
 * match the cash rule, with MethodPayment set to Transfer. The invoice's BankAccountId is looked
 * up with its chart of account loaded. The collected amount is then debited to that account under
 * the CashSales journal type, dated with the payment date.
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
    public class CashInvoiceTransferRules : IRuleEngine<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument>
    {
        IBookOfAccountService<Data.Models.CashInvoice, MongoDocument> _bookService = null;
        private List<Rule> rules = null;
        /// <summary>
        /// This handler resolves the invoice's bank account to its linked chart of account.
        /// </summary>
        IDataHandler<BankAccount> _bankAccountHandler;

        public CashInvoiceTransferRules(IBookOfAccountService<Data.Models.CashInvoice, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler)
        {
            _bankAccountHandler = bankAccountHandler;
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CashInvoiceStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodOfPayment.Transfer).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Convert.ToInt64 turns the stored id into the long key that BankAccount.Id is
                // compared against.
                var bankAccountId = Convert.ToInt64(document.Current.BankAccountId);
                var ba = _bankAccountHandler.Find(
                      b => b.Id == bankAccountId, c => c.ChartOfAccount
                );
                // This is the same fallback as BankTransferBankAccountRule: system key 111 is used
                // when the account is missing or has no chart of account linked.
                long chartOfAccountId = (ba != null ? (ba.ChartOfAccount!= null ? ba.ChartOfAccount.Id : _systemChartOfAccounts[111]) : _systemChartOfAccounts[111]);
                _bookService.GLdocumentType = DocumentTypes.CashSales;
                // DatePayment must have a value, or this line throws before the debit is added.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                // The debit is the Collected amount passed through ToRounding(2), the same figure
                // the cash and cheque rules post.
                _bookService.AddDebit(document, chartOfAccountId, document.Current.Collected.ToRounding(2));
            }
        }
    }
}
