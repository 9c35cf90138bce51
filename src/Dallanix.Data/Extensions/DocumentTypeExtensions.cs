using System;

namespace Dallanix.Data.Extensions
{
    public static class DocumentTypeExtensions
    {
        /// <summary>
        /// Increase (Revenue) for the sales side (customer documents), Purchase for everything else.
        /// </summary>
        public static FinancialActions GetFinancialAction(this DocumentTypes documentType)
        {
            switch (documentType)
            {
                case DocumentTypes.Quotation:
                case DocumentTypes.BillingNote:
                case DocumentTypes.Invoice:
                case DocumentTypes.CashInvoice:
                case DocumentTypes.ReceivableInvoice:
                case DocumentTypes.Receipt:
                case DocumentTypes.DepositReceipt:
                case DocumentTypes.CreditNote:
                case DocumentTypes.DebitNote:
                    return FinancialActions.Increase;
                default:
                    return FinancialActions.Purchase;
            }
        }

        /// <summary>
        /// The document type of an IDocument class, read from a new instance of it.
        /// </summary>
        public static DocumentTypes GetDocumentType(this Type documentClass)
        {
            return ((IDocument)Activator.CreateInstance(documentClass)).GetDocumentType();
        }
    }
}
