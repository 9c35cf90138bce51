/*
 * Creates a partial payment for a document from payment info, fetches a document's partial
 * payments, and deletes any number of them at once.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IPartialPaymentService
    {
        bool Delete(params PartialPayment[] items);

        PartialPayment Create(IDocument item, PaymentModel paymentInfo);

        IList<PartialPayment> Get(IDocument item);

        /// <summary>
        /// Takes the paid and reference item lists with a split method and total value and returns
        /// an item list; discountPercentage is 0 when omitted.
        /// </summary>
        List<ProductItem> SplitFromExisting(List<ProductItem> _paidProductItems, List<ProductItem> _referenceProductItems, PartialPaymentMethod method, decimal totalValue, decimal discountPercentage = 0);

    }
}
