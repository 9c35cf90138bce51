/*
 * Records a payment on a credit note, invoice or purchase and marks the document paid. Each
 * concrete service's UpdateReceivePayment loads the document for the current company and rejects
 * it if it is missing, deleted or past WaitingForPayment. The same instance then passes through
 * the base class helpers: AddInfoReceivePayment for amounts and dates, AddInfoDeductionPayment for
 * deductions (not for purchases), and one AddMoreInfo helper chosen by payment method. Those
 * helpers change the document they are given and return it, each clearing the fields that belong
 * to other methods. The document is saved in Edit mode, and only after a successful save is petty
 * cash deducted and the document logic told of the status change.
 */
using Dallanix.Data.Models.Mongo;
using System;
using System.Threading.Tasks;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Data;
using System.Linq.Expressions;
using System.Collections.Generic;
using Dallanix.Logic.Services;
using Dallanix.Data.Models.DocumentModels;

namespace Dallanix.Logic.Logics.Payments
{
    public abstract class BasePayableDocumentService<T> : IPayableDocumentService<T> where T : IPayableDocument
    {
        /// <summary>
        /// The three implementations here return true when the save reports more than zero records,
        /// and throw on a missing document, a status past WaitingForPayment or an unsupported
        /// payment method.
        /// </summary>
        public abstract bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId);

        /// <summary>
        /// Runs the synchronous update on the calling thread and wraps its result, so an exception
        /// from UpdateReceivePayment is thrown by this call itself rather than stored in the
        /// returned task.
        /// </summary>
        public Task<bool> UpdateReceivePaymentAsync(PaymentModel paymentInfo, long documentId)
        {
            return Task.FromResult(UpdateReceivePayment(paymentInfo, documentId));
        }

        /// <summary>
        /// Copies the amounts and remarks from the payment onto the document, keeping only the date
        /// part of DateNow so no time of day is stored. The method-specific helpers called
        /// afterwards never touch these fields.
        /// </summary>
        public IPayableDocument AddInfoReceivePayment(PaymentModel paymentInfo, IPayableDocument document)
        {
            document.DatePayment = paymentInfo.DateNow.Date;
            document.Charge = paymentInfo.Charge;
            document.Tax = paymentInfo.WithholdingTax;
            document.Collected = paymentInfo.AmountCollected;
            document.PaymentWithHeld = paymentInfo.AmountWithheld;
            document.Remarks = paymentInfo.Remarks;
            // A null or zero remaining amount clears both remaining fields, so a document paid
            // again without a remainder drops the earlier one. Example: RemainingCollected 150
            // keeps 150, while 0 sets both fields to null.
            if (paymentInfo.RemainingCollected != null && paymentInfo.RemainingCollected != 0)
            {
                document.RemainingCollected = paymentInfo.RemainingCollected;
                // A null type is read as the enum's default value before the comparison. Unknow is
                // stored as CarryForward, and any other type is kept as given.
                document.RemainingCollectedType = paymentInfo.RemainingCollectedType.GetValueOrDefault() == RemainingCollectedType.Unknow ? RemainingCollectedType.CarryForward : paymentInfo.RemainingCollectedType;
            }
            else
            {
                document.RemainingCollected = null;
                document.RemainingCollectedType = null;
            }

            return document;
        }

        /// <summary>
        /// Stores a deduction only when both its type and its amount are present and above zero.
        /// Otherwise both are cleared together, so the pair is either fully set or fully null.
        /// Example: a positive type with amount 0 clears both.
        /// </summary>
        public IPayableDocument AddInfoDeductionPayment(PaymentModel paymentInfo, IPayableDocument document)
        {
            if (paymentInfo.PaymentDeductionType != null && paymentInfo.PaymentDeductionType > 0 && paymentInfo.DeductionAmount != null && paymentInfo.DeductionAmount > 0)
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

        /// <summary>
        /// Cash carries no instrument details, so the cheque, bank account and transfer fields are
        /// all cleared and paymentInfo is not read.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByCash(PaymentModel paymentInfo, IPayableDocument document)
        {
            document.CheckNumber = null;
            document.CheckBankId = null;
            document.TransferBankId = null;
            document.CheckDatePaid = null;
            document.BankAccountNumber = null;

            return document;
        }

        /// <summary>
        /// Fills the cheque fields and clears the bank-transfer ones. A blank or whitespace cheque
        /// number or bank id is stored as null.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByCheque(PaymentModel paymentInfo, IPayableDocument document)
        {
            document.CheckNumber = string.IsNullOrWhiteSpace(paymentInfo.ChequeNumber) == true ? null : paymentInfo.ChequeNumber;
            // ChequeDate must have a value, because Value on a null nullable throws
            // InvalidOperationException, which ends the update before anything is saved. Only the
            // date part is kept.
            document.CheckDatePaid = paymentInfo.ChequeDate.Value.Date;
            document.CheckBankId = string.IsNullOrWhiteSpace(paymentInfo.ChequeBankAccountId) == true ? null : paymentInfo.ChequeBankAccountId;
            document.BankAccountNumber = null;
            document.TransferBankId = null;

            return document;
        }

        /// <summary>
        /// Does the same as AddMoreInfoReceivePaymentByCheque and also records ChequeId, which is
        /// why it takes IPayableChequePaidDocument. Callers cast to that interface, and a document
        /// that does not implement it throws InvalidCastException at the cast.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByChequePaid(PaymentModel paymentInfo, IPayableChequePaidDocument document)
        {
            document.CheckNumber = string.IsNullOrWhiteSpace(paymentInfo.ChequeNumber) == true ? null : paymentInfo.ChequeNumber;
            document.CheckDatePaid = paymentInfo.ChequeDate.Value.Date;
            document.CheckBankId = string.IsNullOrWhiteSpace(paymentInfo.ChequeBankAccountId) == true ? null : paymentInfo.ChequeBankAccountId;
            document.BankAccountNumber = null;
            document.TransferBankId = null;
            document.ChequeId = paymentInfo.ChequeId;

            return document;
        }

        /// <summary>
        /// Clears the cheque bank and date, but still stores ChequeNumber into CheckNumber, with a
        /// blank value becoming null.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByBankTransfer(PaymentModel paymentInfo, IPayableDocument document)
        {
            document.CheckNumber = string.IsNullOrWhiteSpace(paymentInfo.ChequeNumber) == true ? null : paymentInfo.ChequeNumber;
            document.CheckDatePaid = null;
            document.CheckBankId = null;
            document.BankAccountNumber = string.IsNullOrWhiteSpace(paymentInfo.BankAccountNumber) == true ? null : paymentInfo.BankAccountNumber;
            // TransferBankAccountId must have a value or Value throws. The id is stored in its
            // string form, so 42 becomes "42".
            document.TransferBankId = paymentInfo.TransferBankAccountId.Value.ToString();

            return document;
        }

        /// <summary>
        /// Clears every cheque and bank field and records which petty cash fund paid. The caller
        /// reduces the fund itself later, and only after the save succeeds.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByPettyCash(PaymentModel paymentInfo, IPayablePettyCashDocument document)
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
        /// Card payments keep no cheque or account number. The card's bank account id goes into
        /// TransferBankId, the same field that bank transfers use.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByCreditCard(PaymentModel paymentInfo, IPayableDocument document)
        {
            document.CheckNumber = null;
            document.CheckDatePaid = null;
            document.CheckBankId = null;
            document.BankAccountNumber = null;
            document.TransferBankId = paymentInfo.CreditCardBankAccountId;

            return document;
        }

        /// <summary>
        /// Works like AddMoreInfoReceivePaymentByCreditCard and also sets CreditCardId, so it needs
        /// an IPayableCreditCardPaidDocument.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByCreditCardPaid(PaymentModel paymentInfo, IPayableCreditCardPaidDocument document)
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
        /// Clears all cheque, bank and transfer fields and records only OtherChannelId.
        /// </summary>
        public IPayableDocument AddMoreInfoReceivePaymentByOtherChannel(PaymentModel paymentInfo, IPayableOtherChannelDocument document)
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

    /// <summary>
    /// Handles credit notes, which accept the paid-out variants (ChequePaid, CreditCardPaid) and
    /// petty cash. BankTransferService is used only for the petty cash deduction after saving.
    /// </summary>
    public class PayableCreditNoteService : BasePayableDocumentService<CreditNote>
    {
        private IDataHandler<CreditNote> _creditNoteHandler;
        private ICurrentProfile _currentProfile;
        private IDocumentLogic<IDocumentModel<CreditNote, MongoDocument>> _documentLogic;
        private BankTransferService _bankTransferService;
        public PayableCreditNoteService(ICurrentProfile currentProfile, IDataHandler<CreditNote> creditNoteHandler, IDocumentLogic<IDocumentModel<CreditNote, MongoDocument>> documentLogic, BankTransferService bankTransferService)
        {
            _currentProfile = currentProfile;
            _creditNoteHandler = creditNoteHandler;
            _documentLogic = documentLogic;
	        _bankTransferService = bankTransferService;
        }

        /// <summary>
        /// Rejects a missing document or one whose numeric status is above WaitingForPayment. It
        /// then applies all payment fields to the loaded instance, saves it and, on success,
        /// reports the status change.
        /// </summary>
        public override bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId)
        {
            // The lookup is limited to the current profile's company and to records not marked
            // deleted, so an id from another company is reported as not existing.
            IPayableDocument document = _creditNoteHandler.Find(c => c.Id == documentId && c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false);
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }
            if (document.StatusInt > (int)CreditNoteStatus.WaitingForPayment)
            {
                throw new Exception("This document status is unable to receive payment.");
            }

            // Captured before any change, because Status is set to Paid below and the old value
            // decides which change mode is reported after saving.
            var oldStatus = ((CreditNote)document).Status;

            document = AddInfoReceivePayment(paymentInfo, document);
            document = AddInfoDeductionPayment(paymentInfo, document);

            ((CreditNote)document).MethodPayment = paymentInfo.PaymentMethod;
            ((CreditNote)document).Status = CreditNoteStatus.Paid;
            // Cash leaves BankAccountId untouched. For other methods an id of 0 is stored as null,
            // while any other id is kept, so 7 stays 7.
            if (paymentInfo.PaymentMethod != PaymentMethod.Cash)
            {
                ((CreditNote)document).BankAccountId = paymentInfo.BankAccountId == 0 ? default(long?) : paymentInfo.BankAccountId;
            }

            // A method not listed here, such as Cheque or CreditCard, throws before Save. Nothing
            // is persisted, even though the loaded object has already been changed.
            switch (paymentInfo.PaymentMethod)
            {
                case PaymentMethod.Cash:
                    document = AddMoreInfoReceivePaymentByCash(paymentInfo, document);
                    break;
                case PaymentMethod.ChequePaid:
                    document = AddMoreInfoReceivePaymentByChequePaid(paymentInfo, (IPayableChequePaidDocument)document);
                    break;
                case PaymentMethod.BankTransfer:
                    document = AddMoreInfoReceivePaymentByBankTransfer(paymentInfo, document);
                    break;
                case PaymentMethod.CreditCardPaid:
                    document = AddMoreInfoReceivePaymentByCreditCardPaid(paymentInfo, (IPayableCreditCardPaidDocument)document);
                    break;
                case PaymentMethod.PettyCash:
                    document = AddMoreInfoReceivePaymentByPettyCash(paymentInfo, (IPayablePettyCashDocument)document);
                    break;
                case PaymentMethod.OtherChannel:
                    document = AddMoreInfoReceivePaymentByOtherChannel(paymentInfo, (IPayableOtherChannelDocument)document);
                    break;
                default:
                    throw new Exception("Payment not support.");
            }

            // The save counts as successful only when the handler returns more than zero. A false
            // result skips the petty cash deduction and the status notification.
            var result = _creditNoteHandler.Save(CreateUpdateMode.Edit, (CreditNote)document) > 0;
            if (result == true)
            {
                // The petty cash is reduced only once the payment is saved. A null PettyCashId is
                // passed as 0.
                if (paymentInfo.PaymentMethod == PaymentMethod.PettyCash)
                {
                    _bankTransferService.DeductionPaymentPettyCash(paymentInfo.PettyCashId ?? 0, paymentInfo.AmountCollected);
                }
                // A document that was already Paid is reported as an Edit, and any other earlier
                // status as an Add, with the old status passed as an int.
                if (oldStatus == CreditNoteStatus.Paid)
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Edit);
                    return result;
                }
                _documentLogic.OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Add);
            }
            return result;
        }
    }

    /// <summary>
    /// Handles invoices, which accept the plain Cheque and CreditCard variants but not petty cash
    /// or the paid-out variants, and so need no BankTransferService.
    /// </summary>
    public class PayableInvoiceService : BasePayableDocumentService<Invoice>
    {
        private IDataHandler<Invoice> _invoiceHandler;
        private ICurrentProfile _currentProfile;
        private IDocumentLogic<IDocumentModel<Invoice, MongoDocument>> _documentLogic;
        public PayableInvoiceService(ICurrentProfile currentProfile, IDataHandler<Invoice> invoiceHandler, IDocumentLogic<IDocumentModel<Invoice, MongoDocument>> documentLogic)
        {
            _currentProfile = currentProfile;
            _invoiceHandler = invoiceHandler;
            _documentLogic = documentLogic;
        }

        /// <summary>
        /// Follows the same flow as the credit note service, using InvoiceStatus for the checks,
        /// and does nothing after saving except send the status notification.
        /// </summary>
        public override bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId)
        {
            IPayableDocument document = _invoiceHandler.Find(c => c.Id == documentId && c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false);
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }
            if (document.StatusInt > (int)InvoiceStatus.WaitingForPayment)
            {
                throw new Exception("This document status is unable to receive payment.");
            }
            var oldStatus = ((Invoice)document).Status;

            document = AddInfoReceivePayment(paymentInfo, document);
            document = AddInfoDeductionPayment(paymentInfo, document);

            ((Invoice)document).MethodPayment = paymentInfo.PaymentMethod;
            ((Invoice)document).Status = InvoiceStatus.Paid;
            if (paymentInfo.PaymentMethod != PaymentMethod.Cash)
            {
                ((Invoice)document).BankAccountId = paymentInfo.BankAccountId == 0 ? default(long?) : paymentInfo.BankAccountId;
            }

            // Cheque, BankTransfer and CreditCard need no cast, and only OtherChannel needs the
            // narrower interface. Any other method throws before saving.
            switch (paymentInfo.PaymentMethod)
            {
                case PaymentMethod.Cash:
                    document = AddMoreInfoReceivePaymentByCash(paymentInfo, document);
                    break;
                case PaymentMethod.Cheque:
                    document = AddMoreInfoReceivePaymentByCheque(paymentInfo, document);
                    break;
                case PaymentMethod.BankTransfer:
                    document = AddMoreInfoReceivePaymentByBankTransfer(paymentInfo, document);
                    break;
                case PaymentMethod.CreditCard:
                    document = AddMoreInfoReceivePaymentByCreditCard(paymentInfo, document);
                    break;
                case PaymentMethod.OtherChannel:
                    document = AddMoreInfoReceivePaymentByOtherChannel(paymentInfo, (IPayableOtherChannelDocument)document);
                    break;
                default:
                    throw new Exception("Payment not support.");
            }

            // Edit mode is used because the invoice already exists. A count that is not positive
            // returns false without sending a notification.
            var result = _invoiceHandler.Save(CreateUpdateMode.Edit, (Invoice)document) > 0;
            if (result == true)
            {
                if (oldStatus == InvoiceStatus.Paid)
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Edit);
                    return result;
                }
                _documentLogic.OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Add);
            }
            return result;
        }
    }

    /// <summary>
    /// Handles purchases with the same payment methods as credit notes. It does not apply deduction
    /// fields, and it posts a purchase that is not yet approved before reporting its payment.
    /// </summary>
    public class PayablePurchaseService : BasePayableDocumentService<Purchase>
    {
        private IDataHandler<Purchase> _purchaseHandler;
        private ICurrentProfile _currentProfile;
        private IDocumentLogic<IDocumentModel<Purchase, MongoDocument>> _documentLogic;
        private BankTransferService _bankTransferService;
        public PayablePurchaseService(ICurrentProfile currentProfile, IDataHandler<Purchase> purchaseHandler, IDocumentLogic<IDocumentModel<Purchase, MongoDocument>> documentLogic, BankTransferService bankTransferService)
        {
            _currentProfile = currentProfile;
            _purchaseHandler = purchaseHandler;
            _documentLogic = documentLogic;
	        _bankTransferService = bankTransferService;
        }

        public override bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId)
        {
            IPayableDocument document = _purchaseHandler.Find(c => c.Id == documentId && c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false);
            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }
            if (document.StatusInt > (int)PurchaseStatus.WaitingForPayment)
            {
                throw new Exception("This document status is unable to do payment.");
            }
            var oldStatus = ((Purchase)document).Status;

            // AddInfoDeductionPayment is not called here, so any deduction already stored on the
            // purchase stays as it was.
            document = AddInfoReceivePayment(paymentInfo, document);

            ((Purchase)document).MethodPayment = paymentInfo.PaymentMethod;
            ((Purchase)document).Status = PurchaseStatus.Paid;
            if (paymentInfo.PaymentMethod != PaymentMethod.Cash)
            {
                ((Purchase)document).BankAccountId = paymentInfo.BankAccountId == 0 ? default(long?) : paymentInfo.BankAccountId;
            }

            switch (paymentInfo.PaymentMethod)
            {
                case PaymentMethod.Cash:
                    document = AddMoreInfoReceivePaymentByCash(paymentInfo, document);
                    break;
                case PaymentMethod.ChequePaid:
                    document = AddMoreInfoReceivePaymentByChequePaid(paymentInfo, (IPayableChequePaidDocument)document);
                    break;
                case PaymentMethod.BankTransfer:
                    document = AddMoreInfoReceivePaymentByBankTransfer(paymentInfo, document);
                    break;
                case PaymentMethod.CreditCardPaid:
                    document = AddMoreInfoReceivePaymentByCreditCardPaid(paymentInfo, (IPayableCreditCardPaidDocument)document);
                    break;
                case PaymentMethod.PettyCash:
                    document = AddMoreInfoReceivePaymentByPettyCash(paymentInfo, (IPayablePettyCashDocument)document);
                    break;
                case PaymentMethod.OtherChannel:
                    document = AddMoreInfoReceivePaymentByOtherChannel(paymentInfo, (IPayableOtherChannelDocument)document);
                    break;
                default:
                    throw new Exception("Payment not support.");
            }

            var result = _purchaseHandler.Save(CreateUpdateMode.Edit, (Purchase)document) > 0;
            if (result == true)
            {
                // The petty cash is reduced only once the payment is saved. A null PettyCashId
                // becomes 0.
                if (paymentInfo.PaymentMethod == PaymentMethod.PettyCash)
                {
                    _bankTransferService.DeductionPaymentPettyCash(paymentInfo.PettyCashId ?? 0, paymentInfo.AmountCollected);
                }
                // A draft or waiting purchase has no payable yet: it is posted first, as an approved one's is,
                // so that the payment clears it.
                if (oldStatus < PurchaseStatus.PartiallyPaid)
                {
                    ((Purchase)document).Status = PurchaseStatus.Submit;
                    // Status was just set to Submit, so this notification sees a submitted
                    // purchase, with Submit as the old status and Update as the mode. The status
                    // is restored to Paid before the next call, so that call sees a paid document.
                    _documentLogic.OnChangeStatusSuccess(document, (int)PurchaseStatus.Submit, CreateUpdateMode.Update);
                    ((Purchase)document).Status = PurchaseStatus.Paid;
                    // Reassigning oldStatus sends the flow to the Add notification below, using
                    // the enum's numeric order. Example: a purchase whose old status is below
                    // PartiallyPaid gets a Submit/Update call, then an Add call with old status
                    // Submit.
                    oldStatus = PurchaseStatus.Submit;
                }
                // Still equal to Paid only if the loaded status was Paid and was not below
                // PartiallyPaid. In that case the change is reported as an Edit.
                if (oldStatus == PurchaseStatus.Paid)
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Edit);
                    return result;
                }
                _documentLogic.OnChangeStatusSuccess(document, (int)oldStatus, CreateUpdateMode.Add);
            }
            return result;
        }
    }
}
