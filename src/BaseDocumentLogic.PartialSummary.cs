/*
 * Builds a PartialReference summary of a document that is paid in parts. It combines the document
 * model, its matching stored Mongo record, the reference link, and bank and bank-account lookup
 * lists. The Mongo record is found by comparing its Id as a string with the model's DocumentId.
 * When no record matches, only the model and reference fields are filled, and the partial, deposit
 * and payment fields keep their defaults. Payment details are copied only for price-and-payment
 * documents whose model is payable and has a payment method. A separate hook clears the dashboard
 * cache after a delete succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Models;
using MongoDB.Bson;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson> where T : class, IDocument where TJson : class, IMongoDocument, new()
    {
        /// <summary>
        /// Returns a new PartialReference on every call, even when no stored record matches. The
        /// banks and bankAccountsForRec lists are only read here, to resolve bank names and account
        /// details for cheque, transfer and credit payments.
        /// </summary>
        private PartialReference _createObjectPartial(IDocument model, IList<TJson> _mongoList, DocumentReference @ref, List<BankAccount> bankAccountsForRec, List<Bank> banks)
        {
            var pr = new PartialReference();
            // Inline VAT takes InlineVatValue; otherwise VATValue is used with null treated as
            // zero, so a model without VAT gives 0.
            var vatValue = model.IsInlineVat ? model.InlineVatValue : (model.VATValue ?? 0);
            // If several records share the same Id string, the first one wins.
            var mongo = _mongoList.Where(m => m.Id.ToString() == model.DocumentId).FirstOrDefault();
            if (mongo != null)
            {

                var doc = mongo as MongoDocument;
                // A missing partial method defaults to Price, and a missing amount defaults to
                // zero.
                pr.PartialPaymentMethod = doc.PartialPaymentMethod ?? PartialPaymentMethod.Price;
                pr.PartialPaymentAmount = doc.PartialAmount ?? 0;
                if (pr.PartialPaymentMethod == PartialPaymentMethod.PriceAndPayment)
                {
                    // For price-and-payment the amount comes from the first product item,
                    // replacing the document-level amount. An empty item list gives an amount of
                    // zero.
                    var firstItem = doc.ProductItems.FirstOrDefault(); 
                    pr.PartialPaymentAmount = firstItem?.PartialAmount ?? 0;
                    if (model is IPayableDocument)
                    {
                        IPayableDocument entity = model as IPayableDocument;
                        if (entity.MethodPayment != null)
                        {
                            pr.PaymentMethod = entity.MethodPayment;
                            if (entity.DatePayment != null)
                            {
                                pr.PaymentDate =  entity.DatePayment.Value;
                            }
                            // Null charge, deduction and remaining-collected values become 0, and
                            // null deduction types become Baht. The other payment fields are
                            // copied as they are, nulls included.
                            pr.Charge = entity.Charge != null ? entity.Charge : 0;
                            pr.Collected = entity.Collected;
                            pr.PaymentWithHeld = entity.PaymentWithHeld;
                            pr.Outstanding = entity.Outstanding;
                            pr.ChequeNumber = entity.CheckNumber != null ? entity.CheckNumber : null;
                            pr.CheckDatePaid = entity.CheckDatePaid != null ? entity.CheckDatePaid : null;
                            pr.Tax = entity.Tax != null ? entity.Tax.ToString() : null;
                            pr.PaymentRemarks = model.Remarks;
                            pr.CheckDatePaid = entity.CheckDatePaid;
                            pr.DeductionAmount = entity.DeductionAmount != null ? entity.DeductionAmount : 0;
                            pr.DocumentDeductionType = entity.DocumentDeductionType != null ? entity.DocumentDeductionType : DeductionType.Baht;
                            pr.PaymentDeductionType = entity.PaymentDeductionType != null ? entity.PaymentDeductionType : DeductionType.Baht;
                            pr.RemainingCollected = entity.RemainingCollected != null ? entity.RemainingCollected : 0;
                            pr.RemainingCollectedType = entity.RemainingCollectedType;
                            // bankId receives the parsed bank id. paymentChannel holds a bank name
                            // or raw text that is appended to the channel label after the switch;
                            // it stays empty for cash and for any method without a case here.
                            var bankId = 0;
                            var paymentChannel = string.Empty;
                            switch (pr.PaymentMethod) {
                                case PaymentMethod.Cash:
                                    pr.PaymentChannel = "เงินสด";
                                    break;
                                case PaymentMethod.Check:
                                    pr.PaymentChannel = "เช็ค";
                                    // The bank name and account details are filled only when
                                    // CheckBankId parses as an integer, and an unknown id leaves
                                    // BankName null. For cheques the bank name is not added to
                                    // PaymentChannel.
                                    if (int.TryParse(entity.CheckBankId, out bankId))
                                    {
                                        pr.BankName = banks.Where(c => c.Id == bankId).Select(s => s.Name).FirstOrDefault();
                                        var bankAccount = bankAccountsForRec.Where(c => c.Id == entity.BankAccountId).FirstOrDefault();
                                        if (bankAccount != null)
                                        {
                                            pr.BankAccountType = bankAccount.AccountType;
                                            pr.BankAccountNumber = bankAccount.AccountNumber;
                                        }
                                    }
                                    break;
                                case PaymentMethod.Transfer:
                                case PaymentMethod.Credit:
                                    // Transfer and credit share one path and differ only in the
                                    // channel label.
                                    pr.PaymentChannel = pr.PaymentMethod == PaymentMethod.Transfer ? "โอนเงิน" : "บัตรเครดิต";

                                    // A null bank id adds nothing. A numeric id is looked up as a
                                    // bank. Any other text is appended as it stands: text "XYZ"
                                    // gives the label plus " - XYZ", while BankName stays unset.
                                    if (entity.TransferBankId == null)
                                        paymentChannel = string.Empty;
                                    else if (int.TryParse(entity.TransferBankId, out bankId))
                                    {
                                        paymentChannel = banks.Where(c => c.Id == bankId).Select(s => s.Name).FirstOrDefault();
                                        var bankAccount = bankAccountsForRec.Where(c => c.Id == entity.BankAccountId).FirstOrDefault();
                                        if (bankAccount != null)
                                        {
                                            pr.BankAccountType = bankAccount.AccountType;
                                            pr.BankAccountNumber = bankAccount.AccountNumber;
                                        }
                                        pr.BankName = paymentChannel;
                                    }
                                    else
                                        paymentChannel = entity.TransferBankId;
                                    break;
                            }
                            // A blank or null lookup result, such as from an unknown numeric bank
                            // id, leaves the label without a suffix.
                            if (!string.IsNullOrWhiteSpace(paymentChannel))
                            {
                                pr.PaymentChannel = pr.PaymentChannel +" - "+ paymentChannel;
                            }
                        }
                    }
                    

                }
                // The percent is copied for every partial method, not only the percentage-based
                // one.
                pr.PartialPaymentPercent = doc.PartialPercent ?? 0;
                if (pr.PartialPaymentMethod == PartialPaymentMethod.Product)
                {
                    // The item list is copied only for the Product method; other methods leave
                    // ProductItems at its default.
                    pr.ProductItems = doc.ProductItems;
                }
                pr.DepositAmount = doc.DepositAmount != null ? doc.DepositAmount.Value : 0;
                pr.RemainingPaymentAmount = doc.RemainingPaymentAmount != null ? doc.RemainingPaymentAmount.Value : 0;

                pr.DepositFirstIsVat = doc.IsVat;
                // This uses the model's VATValue, with null as 0, even when the document uses
                // inline VAT, so it can differ from the VatValue set below.
                pr.DepositFirstVatValue = model.VATValue != null ? model.VATValue.Value : 0;
            }
            
            pr.DocumentStatus = model.StatusInt;
            pr.DocumentId = model.Id;
            pr.DocumentSerial = model.DocumentSerial;
            pr.DocumentDate = model.PublishedOn;
            pr.Grandtotal = model.Value;
            pr.VatValue = vatValue;
            pr.VatableAmount = model.VatableAmount;
            pr.ExemptAmount = model.ExemptAmount;
            pr.RefDocumentId = @ref.ReferenceId;
            pr.Type = @ref.Type;
            // Models that do not implement IPartialWithUpdateInventory keep the default flag, and
            // a null setting maps to false.
            var _model = model as IPartialWithUpdateInventory;
            if (_model != null)
            {
                pr.IsPartialWithUpdateInventory = _model.IsPartialWithUpdateInventory ?? false;
            }
            return pr;
        }

        /// <summary>
        /// The base version only clears the Redis dashboard cache, so an override that skips the
        /// base call leaves that cache in place after a delete.
        /// </summary>
        protected virtual void OnDeleteSuccess(IDocumentModel<T, TJson> model)
        {
            _redisDashboardsService.Remove();
        }
    }
}
