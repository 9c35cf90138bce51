/*
 * Records a received payment on a cash invoice of the current company and saves it. The invoice is
 * loaded and checked for a receivable status. The base class helpers then fill in payment and
 * deduction details, one helper per payment method adds method-specific details, and the invoice
 * is marked Received. After a successful save the document logic is notified: as an edit when the
 * invoice was already Received, and as a new insert otherwise.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics.Payments;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Services.Document.PayableDocumentService
{
    public class PayableCashInvoiceService:BasePayableDocumentService<CashInvoice>
    {
        private IDataHandler<CashInvoice> _cashInvoiceHandler;
        private ICurrentProfile _currentProfile;
        private IDocumentLogic<IDocumentModel<CashInvoice, MongoDocument>> _documentLogic;

        public PayableCashInvoiceService(ICurrentProfile currentProfile,
        IDataHandler<CashInvoice> cashInvoiceHandler,
        IDocumentLogic<IDocumentModel<CashInvoice, MongoDocument>> documentLogic)
        {
            _currentProfile = currentProfile;
            _cashInvoiceHandler = cashInvoiceHandler;
            _documentLogic = documentLogic;
        }

        public override bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId)
        {
            IPayableDocument document = _cashInvoiceHandler.Find(c=>c.Id == documentId 
                                                                    && c.CompanyId ==_currentProfile.Company.Id
                                                                    && c.IsDelete==false);
            if (document == null)
            {
                throw new System.Exception("Document does not exists.");
            }

            // Statuses above 3 cannot take a payment and throw before anything changes.
            if (document.StatusInt>3)
            {
                throw new System.Exception("This document status is unable to receive payment.");
            }

            // The status is read before it is overwritten below; it chooses the notification mode
            // after saving and is the value passed on to the document logic.
            CashInvoiceStatus status = ((CashInvoice)document).Status;

            document = AddInfoReceivePayment(paymentInfo, document);

            document = AddInfoDeductionPayment(paymentInfo, document);

            ((CashInvoice)document).MethodPayment = paymentInfo.PaymentMethod;
            ((CashInvoice)document).Status = CashInvoiceStatus.Received;

            // A BankAccountId of 0 is stored as null, and cash payments leave the existing bank
            // account untouched.
            if (paymentInfo.PaymentMethod!=PaymentMethod.Cash)
            {
                ((CashInvoice)document).BankAccountId = paymentInfo.BankAccountId == 0 ? null : paymentInfo.BankAccountId;
            }

            switch (paymentInfo.PaymentMethod)
            {
                case PaymentMethod.Cash:
                    document = AddMoreInfoReceivePaymentByCash(paymentInfo, document);
                    break;
                case PaymentMethod.Cheque:
                    document = AddMoreInfoReceivePaymentByCheque(paymentInfo, document);
                    break;
                case PaymentMethod.Transfer:
                    document = AddMoreInfoReceivePaymentByBankTransfer(paymentInfo, document);
                    break;
                case PaymentMethod.CreditCard:
                    document = AddMoreInfoReceivePaymentByCreditCard(paymentInfo, document);
                    break;
                case PaymentMethod.OtherChannel:
                    // The other-channel path requires the invoice to also implement
                    // IPayableOtherChannelDocument, or the cast throws.
                    document = AddMoreInfoReceivePaymentByOtherChannel(paymentInfo, (IPayableOtherChannelDocument)document);
                    break;
                default:
                    // Any other payment method throws after the invoice has been changed in memory
                    // but before it is saved.
                    throw new System.Exception("Payment not support.");
            }

            // Success means the handler reported more than zero rows saved, and the notification
            // runs only then.
            var resultIsSave =_cashInvoiceHandler.Save(CreateUpdateMode.Modify, (CashInvoice)document) > 0;
            if (resultIsSave)
            {
                if (status == CashInvoiceStatus.Received)
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int) status, CreateUpdateMode.Modify); //edit
                }
                else
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int)status, CreateUpdateMode.InsertAll);
                }
            }
            return resultIsSave;
        }
    }
}
