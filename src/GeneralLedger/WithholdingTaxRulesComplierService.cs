/*
 * Posts withholding tax certificates to the ledger through one attached WithholdingTaxRules
 * engine. Its Compile removes the entry of a deleted certificate and returns. For a certificate
 * with no Expense reference, it adds per item a debit to system account 117, splitting off the VAT
 * part to 118 when the item is VAT-inclusive. It then credits the withheld amount to 121 for a
 * customer contact or to 122 otherwise, and credits the item total to 100. The book service's
 * document type and date are set only after entries were added.
 */
using Dallanix.Data;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Extensions;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Compiler service for withholding tax documents: a certificate is posted through its nested
    /// WithholdingTaxRules, and the base class saves the lines.
    /// </summary>
    public class WithholdingTaxRulesComplierService : RulesComplierService<WithholdingTax, TaxDocument>
    {

        public WithholdingTaxRulesComplierService(ICurrentProfile currentProfile,
                                                  IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                                                  IBookOfAccountService<WithholdingTax, TaxDocument> bookService,
                                                  IDataHandler<BankAccount> bankAccountHandler,
                                                  IContactService contactService,
                                                  IDocumentReferenceService documentReferenceService,
                                                  IDocumentDataHandler<WithholdingTax> documentDataHandler)
          : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            // This is the only engine attached, so every certificate goes through
            // WithholdingTaxRules.Compile.
            Attach(new WithholdingTaxRules(bookService, contactService));
        }

        /// <summary>
        /// Posts withholding tax entries only when the document has no expense reference.
        /// </summary>
        public class WithholdingTaxRules : IRuleEngine<WithholdingTax, TaxDocument>
        {
            private IBookOfAccountService<WithholdingTax, TaxDocument> _bookService;
            private IContactService _contactService;

            public WithholdingTaxRules(IBookOfAccountService<WithholdingTax,TaxDocument> bookService, IContactService contactService)
            {

                _bookService = bookService;
                _contactService = contactService;
            }
            public void Compile(IDocumentModel<WithholdingTax, TaxDocument> document,
            IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
            {
                // A deleted certificate has its entry removed, as a deleted document's is.
                if (document.Current.IsDelete)
                {
                    _bookService.Delete(DocumentTypes.WithholdingTax, document.Current.Id);
                    return;
                }
                // A certificate made from an expense stops all posting here: the expense's payment carries the tax.
                var relatedPaymentExpenses = document.Current.DocumentReferences.Where(r => r.ReferenceDocumentType == DocumentTypes.Expense).FirstOrDefault();
                // The first Expense reference found is enough to skip posting, and any number of
                // other references do not matter.
                if (relatedPaymentExpenses == null)
                {
                    // Each item adds its own debits and credits, so a certificate with three items
                    // gives three sets of lines.
                    document.CurrentJson.WithholdingTaxItems.ForEach(a =>
                    {
                        if (a.IsVatInclusive)
                        {
                            // For a VAT-inclusive item, the VAT part is TaxAmount minus
                            // TaxAmountNoVat. For example, 107 and 100 give a VAT amount of 7, so
                            // 117 is debited 100 and 118 is debited 7.
                            var VatAmount = (a.TaxAmount - a.TaxAmountNoVat).ToRounding(2);
                            _bookService.AddDebit(document, _systemChartOfAccounts[117], (a.TaxAmount - VatAmount).ToRounding(2), string.Empty, string.Empty);
                            _bookService.AddDebit(document, _systemChartOfAccounts[118], VatAmount, string.Empty, string.Empty);
                        }
                        else
                        {
                            // A non-inclusive item puts its whole tax amount, rounded to 2 places,
                            // on 117.
                            _bookService.AddDebit(document, _systemChartOfAccounts[117], a.TaxAmount.ToRounding(2), string.Empty, string.Empty);
                        }
                        // The contact is looked up again for each item. A contact that is not
                        // found, or whose group is not Customer, sends the withheld amount to 122.
                        var contact = _contactService.GetContactById(document.Current.ContactId);
                        if (contact != null && contact.ContactGroup == ContactGroups.Customer)
                        {
                            _bookService.AddCredit(document, _systemChartOfAccounts[121], a.Withheld.ToRounding(2), string.Empty, string.Empty);
                        }
                        else
                        {
                            _bookService.AddCredit(document, _systemChartOfAccounts[122], a.Withheld.ToRounding(2), string.Empty, string.Empty);
                        }
                        // The item total is credited to 100 whatever the contact group.
                        _bookService.AddCredit(document, _systemChartOfAccounts[100], a.Total.ToRounding(2), string.Empty, string.Empty);

                    });
                    // These values are set only on the posting path, so deleted certificates and
                    // certificates made from an expense leave the book service's type and date as
                    // they were.
                    _bookService.GLdocumentType = DocumentTypes.WithholdingTax;
                    _bookService.DocumentDate = document.Current.PublishedOn;
                }
            }

        }
    }
}
