/*
 * Debits a completed receipt paid by Transfer to the ledger account tied to the receiving bank
 * account. Compile converts BankAccountId to a long and looks up that BankAccount with its
 * ChartOfAccount through the handler. It uses the linked account id, or chart key 111 when no bank
 * or no linked account is found. The rounded Collected amount is debited there, followed by a
 * debit of the rounded PaymentWithHeld to key 106 when that value is positive.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace  Dallanix.Logic.GeneralLedger
{
    public class ReceiptCreditReceivePaymentByTransfereRules : IRuleEngine<Receipt, MongoDocument>
    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        /// <summary>
        /// Source of the bank record, queried once per Compile that passes both rules.
        /// </summary>
        IDataHandler<BankAccount> _bankAccountHandler;
        private List<Rule> rules;

        public ReceiptCreditReceivePaymentByTransfereRules(IBookOfAccountService<Receipt, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;

            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Complete).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodPayment.Transfer).ToString()),
            };

        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {

            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                var TransferBankId = System.Convert.ToInt64(document.Current.BankAccountId);
                // Matches on Id equal to the converted value; the second lambda names
                // ChartOfAccount so it can be read from the returned bank.
                var bank = _bankAccountHandler.Find(b => b.Id == TransferBankId,
                c => c.ChartOfAccount);
                long typeId;
                if (bank != null)
                {
                    // For example, a bank whose ChartOfAccount id is 5001 gets its debits on 5001.
                    // A bank with no ChartOfAccount, or no matching bank, gets key 111.
                    typeId = bank.ChartOfAccount != null ? bank.ChartOfAccount.Id : _systemChartOfAccounts[111];
                }
                else
                {
                    typeId = _systemChartOfAccounts[111];
                }

                // A zero PaymentWithHeld posts only the Collected debit.
                if (document.Current.PaymentWithHeld > 0)
                {
                    _bookService.AddDebit(document, typeId, document.Current.Collected.ToRounding());
                    _bookService.AddDebit(document, _systemChartOfAccounts[106], document.Current.PaymentWithHeld.ToRounding());
                }
                else
                {
                    _bookService.AddDebit(document, typeId, document.Current.Collected.ToRounding());
                }
            }

        }
    }
}
