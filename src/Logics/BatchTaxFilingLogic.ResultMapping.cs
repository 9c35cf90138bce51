/*
 * Builds the BatchTaxFilingResult view of one filing from the stored entity and from lookup lists
 * the caller has already loaded. The purchase and sale document views become item lists, and
 * banks, bank accounts and petty cashes are searched in memory by id. Payment details are copied
 * only when a payment method is recorded. A switch on that method then fills the channel label and
 * the bank or petty cash fields. docBuys, docSells and deleteAbleIds must be non-null, and
 * pettyCashes is the only list checked for null.
 */
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using System.Linq.Expressions;
using Dallanix.Data.Models;
using PagedList;

namespace Dallanix.Logic.Logics
{
    public partial class BatchTaxFilingLogic
    {
        #region private Method MapBatchTaxFilingResult

        /// <summary>
        /// s is the stored filing and is only read; deleteAbleIds holds the filing ids the caller
        /// treats as deletable.
        /// </summary>
        private BatchTaxFilingResult MapBatchTaxFilingResult(
         BatchTaxFiling s,
         List<PurchaseTaxDocumentView> docBuys,
         List<SaleCashReportView> docSells,
         List<long> deleteAbleIds,
         List<Dallanix.Data.Bank> banks,
         List<Dallanix.Data.BankAccount> bankAccounts,
         List<Dallanix.Data.Models.PettyCash> pettyCashes)
        {
            // The header totals are copied as stored and are not recomputed from the item lists
            // built below.
            var batchTaxFilingResult = new BatchTaxFilingResult()
            {
                Id = s.Id,
                CreatedOn = s.CreatedOn,
                ModifiedOn = s.ModifiedOn,
                CompanyId = s.CompanyId,
                Status = s.Status,
                ClaimDate = s.ClaimDate,
                TotalBuyValue = s.TotalBuyValue,
                TotalBuyVatValue = s.TotalBuyVatValue,
                TotalSellValue = s.TotalSellValue,
                TotalSellVatValue = s.TotalSellVatValue,
                BroughtForward = s.BroughtForward,
                Value = s.Value,
                BuyItems = docBuys.Select(c => new BatchTaxFilingItem()
                {
                    DocumentId = c.Id,
                    DocumentType = (DocumentTypes)c.DocumentTypes,
                    DocumentSerial = c.DocumentSerial,
                    VatValue = c.IsInlineVat ? c.InlineVatValue : c.VATValue.Value
                }).ToList(),
                SellItems = docSells.Select(c => new BatchTaxFilingItem()
                {
                    DocumentId = c.Id,
                    DocumentType = (DocumentTypes)c.DocumentTypes,
                    DocumentSerial = c.DocumentSerial
                }).ToList(),
                AllowDelete = (s.Status != BatchTaxFilingStatus.Completed && deleteAbleIds.Contains(s.Id)),
                No = s.No,
                PettyCashId = s.PettyCashId,
                PettyCashName = s.PettyCashName
            };

            // Without a payment method every payment field below keeps its default, including
            // PaymentChannel and the bank fields.
            if (s.MethodPayment != null)
            {
                batchTaxFilingResult.PaymentMethod = (PaymentMethod)s.MethodPayment;
                if (s.DatePayment != null)
                {
                    batchTaxFilingResult.PaymentDate = s.DatePayment.Value;
                    batchTaxFilingResult.DatePayment = s.DatePayment;
                }

                // A null charge becomes 0, while Collected and Tax stay nullable as stored.
                batchTaxFilingResult.Charge = s.Charge ?? 0;
                batchTaxFilingResult.Collected = s.Collected;
                batchTaxFilingResult.PaymentWithHeld = s.PaymentWithHeld;
                batchTaxFilingResult.ChequeNumber = s.CheckNumber;
                batchTaxFilingResult.CheckDatePaid = s.CheckDatePaid;
                batchTaxFilingResult.Tax = s.Tax;
                batchTaxFilingResult.Remarks = s.Remarks;
                batchTaxFilingResult.PaymentRemarks = s.Remarks;
                batchTaxFilingResult.CheckDatePaid = s.CheckDatePaid;
                batchTaxFilingResult.DeductionAmount = s.DeductionAmount ?? 0;
                batchTaxFilingResult.PaymentDeductionType = s.PaymentDeductionType ?? DeductionType.None;
                batchTaxFilingResult.RemainingCollected = s.RemainingCollected ?? 0;
                batchTaxFilingResult.RemainingCollectedType = s.RemainingCollectedType;

                var bankId = 0;
                var bankName = string.Empty;
                // A method with no case here leaves PaymentChannel and the bank fields unset.
                switch (s.MethodPayment)
                {
                    case PaymentMethod.Cash:
                        batchTaxFilingResult.PaymentChannel = "เงินสด";
                        break;
                    case PaymentMethod.Cheque:
                        batchTaxFilingResult.PaymentChannel = "เช็ค";
                        // CheckBankId is stored as text; a null or non-numeric value fails the
                        // parse and leaves BankName and the account fields unset.
                        if (int.TryParse(s.CheckBankId, out bankId))
                        {
                            // BankName becomes null when no bank has that id.
                            batchTaxFilingResult.BankName = banks.Where(c => c.Id == bankId).Select(bank => bank.Name).FirstOrDefault();

                            var bankAccount = bankAccounts.Where(c => c.Id == s.BankAccountId).FirstOrDefault();
                            // A missing account exits the switch after BankName is already set, so
                            // the result can carry a bank name without an account type or number.
                            if (bankAccount == null) break;
                            batchTaxFilingResult.BankAccountType = bankAccount.AccountType;
                            batchTaxFilingResult.BankAccountNumber = bankAccount.AccountNumber;
                        }
                        break;
                    case PaymentMethod.Credit:
                    case PaymentMethod.TransferMoney:
                        // Both methods share this branch; only the channel label depends on which
                        // one it is.
                        batchTaxFilingResult.PaymentChannel = s.MethodPayment == PaymentMethod.TransferMoney ? "โอนเงิน" : "บัตรเครดิต";
                        // A null TransferBankId leaves BankName and the account fields unset.
                        if (s.TransferBankId == null)
                        {
                            bankName = string.Empty;
                            break;
                        }
                        if (int.TryParse(s.TransferBankId, out bankId))
                        {
                            // A numeric id is looked up in banks and yields null when no bank
                            // matches.
                            bankName = banks.Where(c => c.Id == bankId).Select(bank => bank.Name).FirstOrDefault();

                            var bankAccount = bankAccounts.Where(c => c.Id == s.BankAccountId).FirstOrDefault();
                            if (bankAccount != null)
                            {
                                batchTaxFilingResult.BankAccountType = bankAccount.AccountType;
                                batchTaxFilingResult.BankAccountNumber = bankAccount.AccountNumber;
                            }

                            batchTaxFilingResult.BankName = bankName;
                        }
                        else
                        {
                            bankName = s.TransferBankId;
                        }
                        break;
                    // PettyCashName already holds s.PettyCashName; it is replaced only when a
                    // matching petty cash is found, so a null list or an unknown id keeps the
                    // stored name.
                    case PaymentMethod.PettyCash:
                        if (pettyCashes != null)
                        {
                            var pettyCash = pettyCashes.Where(c => c.Id == s.PettyCashId).FirstOrDefault();
                            if (pettyCash != null)
                                batchTaxFilingResult.PettyCashName = pettyCash.Name;
                        }
                        break;
                }
            }

            return batchTaxFilingResult;
        }

        #endregion
    }
}
