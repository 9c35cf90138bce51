/*
 * Base shape of a document body stored in MongoDB. It is a flat set of settable properties,
 * holding the company's details, the contact's details and the totals and flags as separate fields
 * rather than references, so a stored body can be read without loading related rows.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data.Mongo;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// The driver skips stored elements that have no matching property instead of throwing during
    /// deserialization, so bodies written with extra fields still load into this class.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class BaseMongoDocument : IMongoDocument
    {
        /// <summary>
        /// ObjectId key of the Mongo body; the long CompanyId and ContactId fields are what tie it
        /// to company and contact rows.
        /// </summary>
        public ObjectId Id { get; set; }
        public long CompanyId { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CreatedBy { get; set; }
        public List<TaxIvItem> TaxIvItems { get; set; }
        public bool IsVatInclusive { get; set; }
        public string Address { get; set; }
        public long? AmphurId { get; set; }
        public string Branch { get; set; }
        public string BranchEn { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyAddressEn { get; set; }
        public string CompanyAddressLine2 { get; set; }
        public string CompanyAddressLine2En { get; set; }
        public string CompanyAddressLine3 { get; set; }
        public string CompanyAddressLine3En { get; set; }
        public string CompanyName { get; set; }
        public string CompanyNameEn { get; set; }
        public string CompanyTaxId { get; set; }
        public string CompanyWebsite { get; set; }
        public string ContactAddress { get; set; }
        public string ContactAddressLine2 { get; set; }
        public string ContactAddressLine3 { get; set; }
        public string ContactBranch { get; set; }
        public string ContactCode { get; set; }
        public string ContactEmail { get; set; }
        public string ContactFax { get; set; }
        public ContactGroups ContactGroup { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public string ContactNumber { get; set; }
        public string ContactNumberOffice { get; set; }
        public string ContactPerson { get; set; }
        public string ContactShippingAddress { get; set; }
        public string ContactTaxId { get; set; }
        public string ContactZipCode { get; set; }
        /// <summary>
        /// Discount, DiscountPercentage and the IsDicountAsPercentage flag are stored separately,
        /// and nothing in this class derives one from another.
        /// </summary>
        public decimal Discount { get; set; }
        public decimal DiscountPercentage { get; set; }
        public long? DistrictId { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentSerial { get; set; }
        public decimal ExemptAmount { get; set; }
        public string Fax { get; set; }
        public string InternalNotes { get; set; }
        public bool IsDicountAsPercentage { get; set; }
        public bool IsVat { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// ModifiedOn here is a non-nullable DateTime, unlike the nullable ModifiedOn on the
        /// Depreciation and FixedAsset entities.
        /// </summary>
        public DateTime ModifiedOn { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public long? ProvinceId { get; set; }
        public DateTime PublishedOn { get; set; }
        public DateTime? ReferenceDate { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// RoundingAdjustment is a non-nullable decimal here, so a missing element reads as 0,
        /// whereas IDocument exposes it as decimal?.
        /// </summary>
        public decimal RoundingAdjustment { get; set; }
        public decimal Total { get; set; }
        public decimal VatableAmount { get; set; }
        public int Version { get; set; }
        public string ZipCode { get; set; }
    }
}
