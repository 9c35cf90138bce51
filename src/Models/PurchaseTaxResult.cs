/*
 * A purchase tax row for one document: its serial, publish date, contact name, branch and tax id,
 * value and VAT, type and status, plus related supplier invoices. JournalEntryReference is a
 * smaller link to a document by id, serial and type.
 */
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class PurchaseTaxResult
    {
        public long RecordId { get; set; }
        public string DocumentSerial { get; set; }
        public DateTime PublishedOn { get; set; }
        public string ContactBranch { get; set; }
        public string ContactName { get; set; }
        public string ContactTaxId { get; set; }
        public string Name { get; set; }
        public decimal VatValue { get; set; }
        public decimal Value { get; set; }
        public DocumentTypes DocumentType { get; set; }
        /// <summary>
        /// Status is a plain int, with a text form kept alongside in StatusString.
        /// </summary>
        public int Status { get; set; }
        public string StatusString { get; set; }

        /// <summary>
        /// Supplier invoices related to this row.
        /// </summary>
        public List<SupplierInvoiceResult> SupplierInvoices { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// A minimal document link: id, serial and type.
    /// </summary>
    public class JournalEntryReference
    {
        public long Id { get; set; }
        public string DocumentSerial { get; set; }
        public DocumentTypes DocumentType { get; set; }
    }
}
