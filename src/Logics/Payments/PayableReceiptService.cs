/*
 * Marks a receipt as paid for the current company using the payment helpers inherited from the
 * base payable service, then saves it and reports the status change to the document logic. The
 * receipt is handled through the IPayableDocument interface and cast back to Receipt wherever
 * receipt-only fields or the save call need it.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;

namespace Dallanix.Logic.Logics.Payments
{
    public class PayableReceiptService : BasePayableDocumentService<Receipt>
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<Receipt> _receiptHandler;
        private IDocumentLogic<IDocumentModel<Receipt, MongoDocument>> _documentLogic;

        public PayableReceiptService(ICurrentProfile currentProfile, IDataHandler<Receipt> receiptHandler, IDocumentLogic<IDocumentModel<Receipt, MongoDocument>> documentLogic)
        {
            _currentProfile = currentProfile;
            _receiptHandler = receiptHandler;
            _documentLogic = documentLogic;
        }

        /// <summary>
        /// Returns whether the save changed any rows; missing, deleted, foreign-company or
        /// past-Submitted receipts and unhandled methods throw.
        /// </summary>
        public override bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId)
        {
            IPayableDocument document = _receiptHandler.Find(c => c.Id == documentId && c.CompanyId == _currentProfile.Company.Id && !c.IsDelete);

            if (document == null)
            {
                throw new Exception("Document does not exists.");
            }

            if (((IDocument)document).StatusInt > (int)ReceiptStatus.Submitted)
            {
                throw new Exception("This document status is unable to receive payment.");
            }

            // The status is captured before it is overwritten with Paid, because the notification
            // below must report the previous status.
            var status = ((Receipt)document).Status;

            document = AddInfoReceivePayment(paymentInfo, document);
            document = AddInfoDeductionPayment(paymentInfo, document);

            ((Receipt)document).MethodPayment = paymentInfo.PaymentMethod;
            ((Receipt)document).Status = ReceiptStatus.Paid;

            // Non-cash payments store BankAccountId, with 0 turned into null.
            if (paymentInfo.PaymentMethod != PaymentMethod.CASH)
            {
                ((Receipt)document).BankAccountId = paymentInfo.BankAccountId == 0 ? null : paymentInfo.BankAccountId;
            }

            // Petty cash has no branch here, so it falls to default and throws like any unknown
            // method.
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
                case PaymentMethod.OTHERCHANNELS:
                    // The other-channel helper needs the narrower interface, so the receipt must
                    // implement IPayableOtherChannelDocument or the cast throws.
                    document = AddMoreInfoReceivePaymentByOtherChannel(paymentInfo, (IPayableOtherChannelDocument)document);
                    break;
                default:
                    throw new Exception("Payment not support.");
            }

            bool isSaveSuccess = _receiptHandler.Save(CreateUpdateMode.Modify, (Receipt)document) > 0;

            if (isSaveSuccess)
            {
                // A receipt that was already Paid is reported as a modification and any earlier
                // status as an add, with that earlier status passed in both cases.
                if (status == ReceiptStatus.Paid)
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int)status, CreateUpdateMode.Modify, null);
                    return isSaveSuccess;
                }

                _documentLogic.OnChangeStatusSuccess(document, (int)status, CreateUpdateMode.Add, null);
            }

            return isSaveSuccess;
        }
    }
}
