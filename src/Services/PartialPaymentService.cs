/*
 * Records partial payments against a parent document and works out which product lines are still
 * unpaid. Create stores a payment tied to the document's id and type. Get reads back the
 * non-deleted payments for that same id and type pair. Delete only marks payments as deleted, so
 * Get stops returning them. SplitFromExisting works purely in memory: it subtracts what was paid
 * from the reference lines and returns the lines with something left.
 */
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Services
{
    public class PartialPaymentService : IPartialPaymentService
    {
        private IDataHandler<PartialPayment> _partialPaymentHandler;

        public PartialPaymentService(IDataHandler<PartialPayment> partialPaymentHandler)
        {
            _partialPaymentHandler = partialPaymentHandler;
        }

        /// <summary>
        /// Soft delete: each item gets IsDelete set and a new ModifiedOn, then all items are saved
        /// in one CreateOrUpdate call. The result is true only when Save's return value equals the
        /// number of items passed.
        /// </summary>
        public bool Delete(params PartialPayment[] items)
        {
            // delete and update
            items.ToList().ForEach(c =>
            {
                c.IsDelete = true;
                c.ModifiedOn = DateTime.Now;
            });

            return _partialPaymentHandler.Save(CreateUpdateMode.CreateOrUpdate, items) == items.Count();
        }

        public PartialPayment Create(IDocument item, PaymentModel paymentInfo)
        {
            var model = new PartialPayment();

            // start from document id first
            // then extend later
            model.DocumentId = item.Id;
            // Get matches on this DocumentId and DocumentType pair, so both must be set the same
            // way here for the payment to be found later.
            model.DocumentType = item.GetDocumentType();

            // initial info
            model.IsDelete = false;
            // CreatedBy is copied from the parent document, not taken from the payment info.
            model.CreatedBy = item.CreatedBy;
            model.CreatedOn = DateTime.Now;
            model.ModifiedOn = DateTime.Now;

            // info
            model.Amount = paymentInfo.AmountCollected;
            model.Remarks = paymentInfo.Remarks;
            model.Method = paymentInfo.PaymentMethod;

            // save
            _partialPaymentHandler.Save(CreateUpdateMode.CreateOrUpdate, model);
            // The model is returned whatever Save reports.
            return model;
        }

        public IList<PartialPayment> Get(IDocument item)
        {
            var documentType = item.GetDocumentType();
            return _partialPaymentHandler.FindList(c => c.DocumentId == item.Id && c.DocumentType == documentType && c.IsDelete == false);
        }

        /// <summary>
        /// Changes the reference items in place. For every paid item, each reference item is marked
        /// IsBroughtForward. Where both Id and No match, the paid Quantity is subtracted (Quantity
        /// method) or the paid PricePerUnit is subtracted (Discount and CustomReceive). A paid item
        /// that matches nothing changes no values.
        /// </summary>
        public List<ProductItem> SplitFromExisting(List<ProductItem> _paidProductItems, List<ProductItem> _referenceProductItems, PartialPaymentMethod method, decimal totalValue, decimal discountPercentage = 0)
        {
            decimal totalPaidPricePerUnit = 0;
            decimal discountPaidPercentage = 0;
            foreach (var pro in _paidProductItems)
            {
                discountPaidPercentage += discountPercentage;
                totalPaidPricePerUnit += totalValue;

                foreach(var refer in _referenceProductItems)
                {
                    refer.IsBroughtForward = true;
                    switch (method)
                    {
                        // if discount
                        case PartialPaymentMethod.Discount:
                            if (pro.Id == refer.Id && pro.No == refer.No)
                            {
                                var priceOfProduct = pro.PricePerUnit;
                                refer.PricePerUnit = refer.PricePerUnit - priceOfProduct;
                            }
                            break;
                        // if quantity
                        case PartialPaymentMethod.Quantity:
                            if (pro.Id == refer.Id && pro.No == refer.No)
                            {
                                var quantityTaken = pro.Quantity;
                                refer.Quantity = refer.Quantity - quantityTaken;
                            }
                            break;
                        // if custom
                        case PartialPaymentMethod.CustomReceive:
                            if (pro.Id == refer.Id && pro.No == refer.No)
                            {
                                var priceOfProduct = pro.PricePerUnit;
                                refer.PricePerUnit = refer.PricePerUnit - priceOfProduct;
                            }
                            
                            break;
                        default:
                            break;
                    }
                }
            }

            // Lines brought to exactly zero are dropped, and negative results stay. Example with
            // Quantity: a reference quantity of 5 with 2 paid leaves 3, and the line is kept; 5
            // paid leaves 0, and the line is removed. The list is new but holds the same changed
            // objects.
            if(method == PartialPaymentMethod.Quantity)
            {
                return _referenceProductItems.Where(c => c.Quantity != 0).ToList();
            }else if(method == PartialPaymentMethod.Discount)
            {
                return _referenceProductItems.Where(c => c.PricePerUnit != 0).ToList();
            }else if (method == PartialPaymentMethod.CustomReceive)
            {
                return _referenceProductItems.Where(c => c.PricePerUnit != 0).ToList();
            }
            else
            {
                // Reached for any other method value, but only after the loop, so the reference
                // items are already marked IsBroughtForward.
                throw new Data.Exceptions.FlowDataException(Data.Exceptions.DataExceptionCode.PartialPaymentInvalidMethod, "Partial Payment Method is not valid");
            }
        }
    }
}
