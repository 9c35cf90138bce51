/*
 * Turns the cheque payments that ChequePaymentService builds into DocumentTransactionView rows,
 * one per document, each recorded as a withdrawal from the cheque's bank account. The three
 * finders differ only in which payments they ask the service for; all of them map those payments
 * through _toView and return a materialized list.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Services
{
    /// <summary>
    /// The money movements of documents, read from the documents paid by cheque: each such
    /// document is one withdrawal from its cheque account.
    /// </summary>
    public class DocumentTransactionRepository
    {
        private ChequePaymentService _chequePaymentService;

        public DocumentTransactionRepository(ChequePaymentService chequePaymentService)
        {
            _chequePaymentService = chequePaymentService;
        }

        /// <summary>
        /// The movements of the given documents.
        /// </summary>
        public IEnumerable<DocumentTransactionView> FindByRootDocuments(long[] rootDocumentIds)
        {
            // The ids are matched against each payment's document id, so in the result Id and
            // RootDocumentId are always the same value.
            return _chequePaymentService.Find(rootDocumentIds).Select(_toView).ToList();
        }

        /// <summary>
        /// Every movement made through a cheque account.
        /// </summary>
        public IEnumerable<DocumentTransactionView> FindChequePaymentContraViews()
        {
            return _chequePaymentService.FindAll().Select(_toView).ToList();
        }

        /// <summary>
        /// The movements made through the given cheque accounts.
        /// </summary>
        public IEnumerable<DocumentTransactionView> FindByReferenceIdAndReferenceType(long[] referenceIds, ReferenceType referenceType)
        {
            // Every view carries ReferenceType.Cheque, so any other referenceType gives an empty
            // list, while Cheque keeps all that the service returned.
            return _chequePaymentService.FindByCheques(referenceIds).Select(_toView).Where(c => c.ReferenceType == referenceType).ToList();
        }

        /// <summary>
        /// Account code, name and cycle are null unless the payment has a bank account with a chart
        /// of account, and the bank number and name are null without a bank account; DocumentStatus
        /// is "N" for Normal and "X" otherwise, which for these payments means the document is
        /// deleted.
        /// </summary>
        private static DocumentTransactionView _toView(ChequePayment cheque)
        {
            // The document's collected amount fills ReferenceAmount, PaymentAmount and
            // WithdrawalAmount alike, and DepositAmount is 0; a document that collected 500 gives
            // 500, 500, 500 and 0.
            return new DocumentTransactionView
            {
                Id = cheque.NumericalId,
                CreatedAt = cheque.CreatedAt,
                RootDocumentId = cheque.NumericalId,
                ReferenceId = ReferenceConverter.FromCheque(cheque.ChequeId),
                ReferenceDocumentNo = cheque.DocumentSerial,
                ReferenceType = ReferenceType.Cheque,
                ReferenceAmount = cheque.Amount,
                BankFeeAmount = cheque.BankFeeAmount,
                VatAmount = cheque.VatAmount,
                WhtAmount = cheque.WhtAmount,
                PaymentAmount = cheque.Amount,
                DepositAmount = 0,
                WithdrawalAmount = cheque.Amount,
                DocumentDate = cheque.DocumentDate,
                EvenType = (int)EvenType.WithdrawOut,
                AccountCode = cheque.BankAccount != null && cheque.BankAccount.ChartOfAccount != null ? cheque.BankAccount.ChartOfAccount.AccountCode : null,
                AccountName = cheque.BankAccount != null && cheque.BankAccount.ChartOfAccount != null ? cheque.BankAccount.ChartOfAccount.Name : null,
                AccountCycle = cheque.BankAccount != null && cheque.BankAccount.ChartOfAccount != null ? cheque.BankAccount.ChartOfAccount.Cycle : null,
                BankId = cheque.BankId,
                BankAccountId = cheque.BankAccountId,
                BankAccountNumber = cheque.BankAccount != null ? cheque.BankAccount.Number : null,
                BankAccountName = cheque.BankAccount != null ? cheque.BankAccount.Name : null,
                ChequeNo = cheque.ChequeNo,
                ChequeDate = cheque.ChequeDate,
                OutstandingAmount = cheque.OutstandingAmount,
                DocumentStatus = cheque.Status == Dallanix.Data.DocumentStatus.Normal ? "N" : "X",
                DueDate = cheque.DueDate
            };
        }
    }
}
