/*
 * Records how a tax-filing batch document was paid. It loads the document for the current company,
 * rejects missing, deleted or past-submitted ones, and copies amounts and deductions from the
 * payment model. It then fills the fields for the chosen payment method and clears those of the
 * other methods. UpdateReceivePayment drives the flow and calls the public Add* helpers in a fixed
 * order, each changing and returning the same document instance, and petty cash is reduced through
 * the bank-transfer service only after a successful save.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Logic.Models;
using Dallanix.Logic.Interfaces;
using System;
using PagedList;
using Dallanix.Logic.Services;

namespace Dallanix.Logic.Logics.Payments
{
    public class PayableBatchTaxFilingService
    {
        private ICurrentProfile _currentProfile;
        /// <summary>
        /// Loads and saves the batch documents; a Save result above zero counts as success.
        /// </summary>
        private IDataHandler<BatchTaxFiling> _dataHandler;
        /// <summary>
        /// Used only to reduce a petty cash balance after a petty-cash payment has been saved.
        /// </summary>
        private BankTransferService _bankTransferService;

        public PayableBatchTaxFilingService (ICurrentProfile currentProfile, IDataHandler<BatchTaxFiling> dataHandler, BankTransferService bankTransferService) {
            _currentProfile = currentProfile;
            _dataHandler = dataHandler;
            _bankTransferService = bankTransferService;
        }

        /// <summary>
        /// Returns the saved document, or null when Save reports no rows; throws when the document
        /// is missing, belongs to another company, is deleted, is past Submitted, or uses an
        /// unhandled payment method.
        /// </summary>
        public BatchTaxFiling UpdateReceivePayment(PaymentModel paymentInfo, long documentId) {
            var document = _dataHandler.Find(c => c.Id == documentId && c.CompanyId == _currentProfile.Company.Id && !c.IsDelete);

            if (document == null) {
                throw new Exception("Document does not exists.");
            }

            // Statuses ordered after Submitted cannot take a payment; the check relies on the
            // enum's numeric order.
            if (document.Status > BatchTaxFilingStatus.Submitted) {
                throw new Exception("This document status is unable to receive payment.");
            }

            // Amounts are set first; the method-specific helper below then overwrites only the
            // bank, cheque and channel fields.
            document = AddInfoReceivePayment(paymentInfo, document);
            document = AddInfoDeductionPayment(paymentInfo, document);
            document.MethodPayment = paymentInfo.PaymentMethod;
            document.Status = BatchTaxFilingStatus.Paid;

            // For cash, BankAccountId is left as it was; otherwise 0 is stored as null, so 0 saves
            // null and 7 saves 7.
            if(paymentInfo.PaymentMethod != PaymentMethod.CASH) {
                document.BankAccountId = paymentInfo.BankAccountId == 0 ? null : paymentInfo.BankAccountId;
            }

            // Each branch sets its own reference fields and nulls the others, so changing a
            // document from cheque to cash clears its cheque number, bank and date.
            switch (paymentInfo.PaymentMethod)
            {
                case PaymentMethod.CASH:
                    document = AddMoreInfoReceivePaymentByCash(paymentInfo, document);
                    break;
                case PaymentMethod.CHEQUE:
                    document = AddMoreInfoReceivePaymentByCheque(paymentInfo, document);
                    break;
                case PaymentMethod.TRANS:
                    document = AddMoreInfoReceivePaymentByBankTransfer(paymentInfo, document);
                    break;
                case PaymentMethod.CARD:
                    document = AddMoreInfoReceivePaymentByCreditCard(paymentInfo, document);
                    break;
                case PaymentMethod.PETTYCASH:
                    document = AddMoreInfoReceivePaymentByPettyCash(paymentInfo, document);
                    break;
                case PaymentMethod.OTHERCHANNELS:
                    document = AddMoreInfoReceivePaymentByOtherChannel(paymentInfo, document);
                    break;
                default:
                    throw new Exception("Payment not support.");
            }

            // On a null return the status and fields have still been changed on the in-memory
            // document.
            if (_dataHandler.Save(CreateUpdateMode.Modify, document) <= 0) {
                return null;
            }

            // Petty cash is reduced only once the payment is saved. A null PettyCashId is passed
            // as 0.
            if (paymentInfo.PaymentMethod == PaymentMethod.PETTYCASH) {
                _bankTransferService.DeductionPaymentPettyCash(paymentInfo.PettyCashId ?? 0, paymentInfo.AmountCollected);
            }

            return document;
        }

        public BatchTaxFiling AddInfoReceivePayment(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            document.DatePayment = paymentInfo.DateNow.Date;
            document.Charge = paymentInfo.Charge;
            document.Tax = paymentInfo.WithholdingTax;
            document.Collected = paymentInfo.AmountCollected;
            document.PaymentWithHeld = paymentInfo.AmountWithheld;
            document.Remarks = paymentInfo.Remarks;
            
            // A remaining amount of null or 0 clears both the amount and its type, so no type is
            // kept without an amount.
            if(paymentInfo.RemainingCollected == null || paymentInfo.RemainingCollected == 0)
            {
                document.RemainingCollected = null;
                document.RemainingCollectedType = null;
            }
            else
            {
                document.RemainingCollected = paymentInfo.RemainingCollected;
                // A type value of 0 is stored as REFUNDED; for example, remaining 50 with type 0
                // saves 50 as refunded.
                document.RemainingCollectedType = paymentInfo.RemainingCollectedType.Value == 0 ? RemainingCollectedType.REFUNDED : paymentInfo.RemainingCollectedType;
            }

            return document;
        }

        /// <summary>
        /// Stores a deduction only when both a positive type and a positive amount are given; type
        /// 2 with amount 0, or amount 100 with no type, clears both fields.
        /// </summary>
        public BatchTaxFiling AddInfoDeductionPayment(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            if (paymentInfo.PaymentDeductionType != null && paymentInfo.PaymentDeductionType > 0 && paymentInfo.DeductionAmount > 0)
            {
                document.DeductionAmount = paymentInfo.DeductionAmount;
                document.PaymentDeductionType = paymentInfo.PaymentDeductionType;
            }
            else
            {
                document.DeductionAmount = null;
                document.PaymentDeductionType = null;
            }

            return document;
        }

        public BatchTaxFiling AddMoreInfoReceivePaymentByCash(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            document.CheckNumber = null;
            document.CheckBankId = null;
            document.TransferBankId = null;
            document.CheckDatePaid = null;
            document.BankAccountNumber = null;

            return document;
        }

        /// <summary>
        /// A blank cheque number or bank id is stored as null rather than as an empty or whitespace
        /// string.
        /// </summary>
        public BatchTaxFiling AddMoreInfoReceivePaymentByCheque(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            document.CheckNumber = string.IsNullOrWhiteSpace(paymentInfo.ChequeNumber) ? null : paymentInfo.ChequeNumber;
            // ChequeDate must be set for cheque payments, because reading Value on an empty
            // nullable throws InvalidOperationException.
            document.CheckDatePaid = paymentInfo.ChequeDate.Value.Date;
            document.CheckBankId = string.IsNullOrWhiteSpace(paymentInfo.ChequeBankAccountId) ? null : paymentInfo.ChequeBankAccountId;
            document.BankAccountNumber = null;
            document.TransferBankId = null;
            document.ChequeId = paymentInfo.ChequeId;

            return document;
        }

        /// <summary>
        /// A transfer still keeps a reference number in CheckNumber, while the cheque date and
        /// cheque bank are cleared.
        /// </summary>
        public BatchTaxFiling AddMoreInfoReceivePaymentByBankTransfer(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            document.CheckNumber = string.IsNullOrWhiteSpace(paymentInfo.ChequeNumber) ? null : paymentInfo.ChequeNumber;
            document.CheckDatePaid = null;
            document.CheckBankId = null;
            document.BankAccountNumber = string.IsNullOrWhiteSpace(paymentInfo.BankAccountNumber) ? null : paymentInfo.BankAccountNumber;
            // The transfer account id is stored as text and must be present, or Value throws.
            document.TransferBankId = paymentInfo.TransferBankAccountId.Value.ToString();

            return document;
        }

        /// <summary>
        /// Card payments reuse TransferBankId for the card's bank account and also record the card
        /// id.
        /// </summary>
        public BatchTaxFiling AddMoreInfoReceivePaymentByCreditCard(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            document.CheckNumber = null;
            document.CheckDatePaid = null;
            document.CheckBankId = null;
            document.BankAccountNumber = null;
            document.TransferBankId = paymentInfo.CreditCardBankAccountId;
            document.CreditCardId = paymentInfo.CreditCardId;
            return document;
        }

        /// <summary>
        /// Records which petty cash fund paid; the balance itself is reduced by
        /// UpdateReceivePayment after the save.
        /// </summary>
        public BatchTaxFiling AddMoreInfoReceivePaymentByPettyCash(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            document.CheckNumber = null;
            document.CheckDatePaid = null;
            document.CheckBankId = null;
            document.BankAccountNumber = null;
            document.TransferBankId = null;
            document.PettyCashId = paymentInfo.PettyCashId;
            document.PettyCashName = paymentInfo.PettyCashName;
            return document;
        }

        /// <summary>
        /// Only the channel id is recorded, and every bank and cheque field is cleared.
        /// </summary>
        public BatchTaxFiling AddMoreInfoReceivePaymentByOtherChannel(PaymentModel paymentInfo, BatchTaxFiling document)
        {
            document.CheckNumber = null;
            document.CheckDatePaid = null;
            document.CheckBankId = null;
            document.BankAccountNumber = null;
            document.TransferBankId = null;
            document.OtherChannelId = paymentInfo.OtherChannelId;
            return document;
        }
    }
}
