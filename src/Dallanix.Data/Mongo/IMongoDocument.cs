/*
 * Declares the fields that every document body shares, on top of the Id from ISimpleMongoDocument.
 * These are the issuing company's name, tax id and addresses in two languages, the contact's
 * details, the document dates, serial and version, the discount, VAT and rounding totals, and the
 * tax lines it pays. Code that works on any body through this interface can reach these fields
 * without knowing the concrete class.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Data.Mongo
{
    /// <summary>
    /// The Mongo body of a document: the fields every document body (MongoDocument, TaxDocument) has.
    /// </summary>
    public interface IMongoDocument : ISimpleMongoDocument
    {
        string Address { get; set; }
        long? AmphurId { get; set; }
        string Branch { get; set; }
        string BranchEn { get; set; }
        /// <summary>
        /// Each company address line has a second copy with an En suffix, but the contact address
        /// fields have no such copy.
        /// </summary>
        string CompanyAddress { get; set; }
        string CompanyAddressEn { get; set; }
        string CompanyAddressLine2 { get; set; }
        string CompanyAddressLine2En { get; set; }
        string CompanyAddressLine3 { get; set; }
        string CompanyAddressLine3En { get; set; }
        string CompanyName { get; set; }
        string CompanyNameEn { get; set; }
        long CompanyId { get; set; }
        DateTime CreatedOn { get; set; }
        long CreatedBy { get; set; }
        string CompanyTaxId { get; set; }
        string CompanyWebsite { get; set; }
        string ContactAddress { get; set; }
        string ContactAddressLine2 { get; set; }
        string ContactAddressLine3 { get; set; }
        string ContactBranch { get; set; }
        string ContactCode { get; set; }
        string ContactEmail { get; set; }
        string ContactFax { get; set; }
        ContactGroups ContactGroup { get; set; }
        long ContactId { get; set; }
        string ContactName { get; set; }
        string ContactNumber { get; set; }
        string ContactNumberOffice { get; set; }
        string ContactPerson { get; set; }
        string ContactShippingAddress { get; set; }
        string ContactTaxId { get; set; }
        string ContactZipCode { get; set; }
        /// <summary>
        /// The discount is held both as an amount and as a percentage, beside the
        /// IsDicountAsPercentage flag.
        /// </summary>
        decimal Discount { get; set; }
        decimal DiscountPercentage { get; set; }
        long? DistrictId { get; set; }
        DateTime DocumentDate { get; set; }
        string DocumentSerial { get; set; }
        decimal ExemptAmount { get; set; }
        string Fax { get; set; }
        string InternalNotes { get; set; }
        bool IsDicountAsPercentage { get; set; }
        bool IsVat { get; set; }
        string Mobile { get; set; }
        DateTime ModifiedOn { get; set; }
        string Name { get; set; }
        string Phone { get; set; }
        /// <summary>
        /// ProvinceId, AmphurId and DistrictId are nullable, so an address can be saved without
        /// them.
        /// </summary>
        long? ProvinceId { get; set; }
        DateTime PublishedOn { get; set; }
        /// <summary>
        /// ReferenceDate is nullable, unlike DocumentDate and PublishedOn, which always hold a
        /// date.
        /// </summary>
        DateTime? ReferenceDate { get; set; }
        string Remarks { get; set; }
        decimal RoundingAdjustment { get; set; }
        decimal Total { get; set; }
        List<TaxIvItem> TaxIvItems { get; set; }
        decimal VatableAmount { get; set; }
        int Version { get; set; }
        string ZipCode { get; set; }
    }
}
