/*
 * Applies payment info to payable documents. A sync and an async method update payment by document
 * id. The other methods take a payment model and an IPayableDocument and return an
 * IPayableDocument. One handles general receive info, one each covers cash, cheque, bank transfer
 * and credit card, and one handles deductions.
 */
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IPayableDocumentService<T> where T : IPayableDocument
    {
        bool UpdateReceivePayment(PaymentModel paymentInfo, long documentId);

        Task<bool> UpdateReceivePaymentAsync(PaymentModel paymentInfo, long documentId);

        IPayableDocument AddInfoReceivePayment(PaymentModel paymentInfo, IPayableDocument document);

        IPayableDocument AddMoreInfoReceivePaymentByCash(PaymentModel paymentInfo, IPayableDocument document);

        IPayableDocument AddMoreInfoReceivePaymentByCheque(PaymentModel paymentInfo, IPayableDocument document);

        IPayableDocument AddMoreInfoReceivePaymentByBankTransfer(PaymentModel paymentInfo, IPayableDocument document);

        IPayableDocument AddMoreInfoReceivePaymentByCreditCard(PaymentModel paymentInfo, IPayableDocument document);

        IPayableDocument AddInfoDeductionPayment(PaymentModel paymentInfo, IPayableDocument document);
    }
}
