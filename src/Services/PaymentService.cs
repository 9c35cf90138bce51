/*
 * Payment handling for payable documents of type T, holding a data handler for T that is supplied
 * through the constructor. HandlePayment returns false for every input and reads neither argument.
 */
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Logic;
using Dallanix.Logic.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Services
{
    public class PaymentService<T> where T : class, IPayableDocument
    {
        private IDataHandler<T> _documentDataHandler;
        public PaymentService(IDocumentDataHandler<T> documentDataHandler)
        {
            this._documentDataHandler = documentDataHandler;
        }

        public bool HandlePayment(List<IPayableDocument> documents, PaymentModel paymentInfo)
        {
            return false;
        }
    }
}
