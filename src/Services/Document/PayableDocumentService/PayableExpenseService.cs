/*
 * Records a payment against an expense list. The expense is loaded for the current company, filled
 * with the common payment details from the base service, then with details for its payment method,
 * marked Paid and saved. Only a save that reports affected rows leads on to deducting petty cash
 * through the bank transfer service and notifying the document logic of the status change. The
 * status read before the update decides which notification mode is sent.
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
    public class PayableExpenseService:BasePayableDocumentService<ExpenseList>
    {
        private IDataHandler<ExpenseList> _expenseHandler;
        private ICurrentProfile _currentProfile;
        private IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>> _documentLogic;
        private BankTransferService _bankTransferService;

        public PayableExpenseService(ICurrentProfile currentProfile,
            IDataHandler<ExpenseList> expenseHandler,
                IDocumentLogic<IDocumentModel<ExpenseList,MongoDocument>> documentLogic,
                BankTransferService bankTransferService)
        {
            _currentProfile = currentProfile;
            _expenseHandler = expenseHandler;
            _documentLogic = documentLogic;
            _bankTransferService = bankTransferService;
        }

        public override bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId)
        {
            // The lookup is limited to the signed-in profile's company and skips soft-deleted
            // rows, so an id from another company is treated as missing.
            IPayableDocument document = _expenseHandler.Find(c => c.Id == documentId
                                                                  && c.CompanyId == _currentProfile.Company.Id
                                                                  && c.IsDelete == false);
            if (document == null)
            {
                throw new System.Exception("Document does not exists.");
            }

            // Any status value above 3 is rejected before the document is changed.
            if (document.StatusInt > 3)
            {
                throw new System.Exception("This document status is unable to do payment.");
            }

            // This is read before the document is set to Paid, because the posting steps after the
            // save depend on the earlier status.
            ExpenseStatus status = ((ExpenseList)document).Status;

            document = AddInfoReceivePayment(paymentInfo, document);

            ((ExpenseList)document).MethodPayment = paymentInfo.PaymentMethod;
            ((ExpenseList)document).Status = ExpenseStatus.Paid;

            // Cash carries no bank account. For other methods, a BankAccountId of 0 is stored as
            // null rather than as an id.
            if (paymentInfo.PaymentMethod != PaymentMethod.Cash)
            {
                ((ExpenseList)document).BankAccountId = paymentInfo.BankAccountId == 0 ? null : paymentInfo.BankAccountId;
            }

            // Each branch adds the details for its method, and the casts need ExpenseList to
            // implement the matching payable interface. Any method not listed throws before
            // anything is saved.
            switch (paymentInfo.PaymentMethod)
            {
                case PaymentMethod.Cash:
                    document = AddMoreInfoReceivePaymentByCash(paymentInfo, document);
                    break;
                case PaymentMethod.Cheque:
                    document = AddMoreInfoReceivePaymentByChequePaid(paymentInfo, (IPayableChequePaidDocument)document);
                    break;
                    case PaymentMethod.Transfer:
                    document = AddMoreInfoReceivePaymentByBankTransfer(paymentInfo, document);
                    break;
                case PaymentMethod.CreditCard:
                    document = AddMoreInfoReceivePaymentByCreditCardPaid(paymentInfo, (IPayableCreditCardPaidDocument)document);
                    break;
                case PaymentMethod.PettyCash:
                    document = AddMoreInfoReceivePaymentByPettyCash(paymentInfo, (IPayablePettyCashDocument)document);
                    break;
                    case PaymentMethod.OtherChannel:
                    document = AddMoreInfoReceivePaymentByOtherChannel(paymentInfo, (IPayableOtherChannelDocument)document);
                    break;
                default:
                    throw new System.Exception("Payment not support.");
            }

            // Save returns a count, and any value above zero counts as success.
            var resultIsSave = _expenseHandler.Save(CreateUpdateMode.Modify, (ExpenseList)document) > 0;
            if (resultIsSave)
            {
                if (paymentInfo.PaymentMethod == PaymentMethod.PettyCash)
                {
                    // A missing PettyCashId becomes 0 through GetValueOrDefault.
                    _bankTransferService.DeductionPaymentPettyCash(paymentInfo.PettyCashId.GetValueOrDefault(),
                        paymentInfo.AmountCollected);
                }
                // A draft or waiting-approval expense has no payable yet: it is posted first, as an approved
                // one's is, so that the payment clears it.
                if (status < ExpenseStatus.Partial)
                {
                    ((ExpenseList)document).Status = ExpenseStatus.WaitingForPayment;
                    // The status is set to WaitingForPayment only for this posting and then put
                    // back to Paid. The local status is then changed so that the payment posting
                    // below takes the InsertAll path.
                    _documentLogic.OnChangeStatusSuccess(document, (int)ExpenseStatus.WaitingForPayment, CreateUpdateMode.Edit);
                    ((ExpenseList)document).Status = ExpenseStatus.Paid;
                    status = ExpenseStatus.WaitingForPayment;
                }
                // For example, a draft expense is first posted as WaitingForPayment with Edit, and
                // then its payment is posted with InsertAll. An expense that was already Paid is
                // posted again with Modify.
                if (status == ExpenseStatus.Paid)
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int)status, CreateUpdateMode.Modify); //edit
                }
                else
                {
                    _documentLogic.OnChangeStatusSuccess(document, (int)status, CreateUpdateMode.InsertAll);
                }
            }
            // False means no petty-cash deduction and no status notification took place.
            return resultIsSave;
        }
    }
}
