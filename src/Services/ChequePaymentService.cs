/*
 * Builds the cheque payments of one company from its purchases, expense lists and credit notes
 * whose payment method is Cheque and that name a cheque. FindAll reads each of the three tables
 * without change tracking and gathers the cheque ids they use. It then loads those cheques of the
 * same company with their bank account and chart of account, and maps every document to a
 * ChequePayment. Find and FindByCheques filter that full list in memory, so each of them reads all
 * three tables. The company id given at construction scopes both the documents and the cheques.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Services
{
    /// <summary>
    /// Reads the documents of a company that were paid by cheque (purchases, expenses and credit
    /// notes with the cheque payment method) as cheque payments.
    /// </summary>
    public class ChequePaymentService
    {
        private InvoicingEntities _context;
        private long _companyId;

        public ChequePaymentService(InvoicingEntities context, long companyId)
        {
            _context = context;
            _companyId = companyId;
        }

        /// <summary>
        /// The cheque payments made by the given documents.
        /// </summary>
        public IEnumerable<ChequePayment> Find(long[] documentIds)
        {
            // An id that matches no document adds nothing, and an empty array gives an empty
            // result.
            return FindAll().Where(c => documentIds.Contains(c.NumericalId));
        }

        /// <summary>
        /// The cheque payments drawn on the given cheque accounts.
        /// </summary>
        public IEnumerable<ChequePayment> FindByCheques(long[] chequeIds)
        {
            return FindAll().Where(c => chequeIds.Contains(c.ChequeId));
        }

        public IEnumerable<ChequePayment> FindAll()
        {
            var documents = new List<IPayableChequePaidDocument>();
            documents.AddRange(_paidByCheque(_context.Purchase));
            documents.AddRange(_paidByCheque(_context.ExpenseList));
            documents.AddRange(_paidByCheque(_context.CreditNote));
            // ChequeId.Value cannot fail here, as _paidByCheque kept only documents with a cheque
            // id; Distinct lists a cheque shared by several documents only once in the query.
            var chequeIds = documents.Select(d => d.ChequeId.Value).Distinct().ToList();
            var cheques = _context.Cheque.AsNoTracking().Include(c => c.BankAccount).Include(c => c.ChartOfAccount)
                .Where(c => c.CompanyId == _companyId && chequeIds.Contains(c.Id)).ToList();
            // A document whose cheque is not among this company's cheques still yields a payment,
            // mapped with a null cheque.
            return documents.Select(d => _toChequePayment(d, cheques.FirstOrDefault(c => c.Id == d.ChequeId.Value))).ToList();
        }

        private List<TDocument> _paidByCheque<TDocument>(IQueryable<TDocument> documents) where TDocument : class, IPayableChequePaidDocument
        {
            // Deleted documents are kept here; _toChequePayment marks them Cancelled.
            return documents.AsNoTracking().Where(d => d.CompanyId == _companyId && d.MethodPayment == PaymentMethod.Cheque && d.ChequeId != null).ToList();
        }

        private static ChequePayment _toChequePayment(IPayableChequePaidDocument document, Cheque cheque)
        {
            var payment = new ChequePayment
            {
                NumericalId = document.Id,
                DocumentSerial = document.DocumentSerial,
                ChequeId = document.ChequeId.Value,
                VendorId = document.ContactId,
                DocumentDate = document.DocumentDate,
                DueDate = document.DueDate,
                Amount = document.Collected,
                BankFeeAmount = document.Charge,
                VatAmount = document.Tax,
                WhtAmount = document.PaymentWithHeld,
                OutstandingAmount = document.Outstanding,
                BankAccountId = document.BankAccountId,
                ChequeNo = document.CheckNumber,
                ChequeDate = document.CheckDatePaid,
                CreatedAt = document.CreatedOn,
                Status = document.IsDelete ? DocumentStatus.Cancelled : DocumentStatus.Normal
            };
            // Bank details come from the cheque only when its bank account was loaded; otherwise
            // BankAccountId keeps the document's own value and BankId and BankAccount are left
            // unset.
            if (cheque != null && cheque.BankAccount != null)
            {
                payment.BankId = cheque.BankAccount.BankId;
                payment.BankAccountId = cheque.BankAccountId;
                payment.BankAccount = new ChequePaymentBankAccount
                {
                    Number = cheque.BankAccount.AccountNumber,
                    Name = cheque.BankAccount.AccountName,
                    ChartOfAccount = cheque.ChartOfAccount == null ? null : new ChequePaymentChartOfAccount
                    {
                        AccountCode = cheque.ChartOfAccount.Code,
                        Name = cheque.ChartOfAccount.NameLocal
                    }
                };
            }
            return payment;
        }
    }
}
