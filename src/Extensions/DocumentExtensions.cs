/*
 * Copies fields from a stored document record onto an IDocument entity, and checks that a billing
 * note agrees with its reference document. AssignData sets the identity, creation and company
 * fields only when creating or importing, and always copies the contact, serial, value, name and
 * modification fields. VAT, due date and inline flags are copied only when the source is a
 * MongoDocument. CompareRef runs only when the reference is flagged for accounting-rule
 * compilation. It throws a FlowAdvanceException with the same code on the first mismatch in
 * contact, total or product items.
 */
using System;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Helpers;

namespace Dallanix.Logic.Extensions
{
    public static class DocumentExtensions
    {
        public static void AssignData(this IDocument document, CreateUpdateMode mode, Data.Mongo.IMongoDocument mongo, long companyId, long userId)
        {
            // Update mode skips this block, so the existing identity, creation date, creator and
            // company stay as they were.
            if (mode == CreateUpdateMode.Create || mode == CreateUpdateMode.Import)
            {
                document.DocumentId = mongo.Id.ToString();
                document.CreatedOn = DateTime.Now; ;
                document.DocumentDate = mongo.DocumentDate;
                document.CompanyId = companyId;
                document.CreatedBy = userId;
                document.Published = true;
                document.IsDelete = true;

                // A GL document whose rule status is anything but None is set to Ready, and one at
                // None stays at None.
                if (document is IGLDocument && ((IGLDocument)document).RuleCompileStatus != RuleCompileStatus.None)
                    ((IGLDocument)document).RuleCompileStatus = RuleCompileStatus.Ready;
            }

            document.ContactId = mongo.ContactId;

            if(document.ContactId != 0)
            {
                //make sure new contact is taken instead of existing one
                document.Contact = null;
            }

            // Only the MongoDocument subtype carries these values. For any other source, the
            // entity keeps its current VAT, due date and inline settings.
            if (mongo is MongoDocument)
            {
                document.VatRate = ((MongoDocument)mongo).VATRate;
                document.DueDate = ((MongoDocument)mongo).DueDate;
                document.IsInlineDiscount = ((MongoDocument)mongo).UseInlineDiscount;
                document.IsInlineVat = ((MongoDocument)mongo).UseInlineVat;
            }

            // Date drops the time part, so a value of 14:30 on a day becomes midnight of that day.
            document.PublishedOn = mongo.PublishedOn.Date;
            document.DocumentSerial = mongo.DocumentSerial;
            document.Value = mongo.Total;
            document.Name = mongo.Name;
            document.InternalNotes = mongo.InternalNotes;
            document.RoundingAdjustment = mongo.RoundingAdjustment;
            document.ModifiedOn = mongo.ModifiedOn;
        }

        public static void CompareRef(this BillingNote refDocument, MongoDocument refMongoDocument, MongoDocument mongoDocument)
        {
            // Nothing is checked unless the reference is flagged. Once it is, any mismatch below
            // throws.
            if (!refDocument.IsComplieAccountingRule)
                return;


            // With no contact Id, the contact is matched by name. With an Id, it is matched by Id
            // only, so a different name under the same Id passes.
            if (mongoDocument.ContactId == 0
                && refMongoDocument.ContactName != mongoDocument.ContactName)
            {
                throw new FlowAdvanceException(
                    ExceptionCode.DocumentAndReferenceDocumentNotMatch,
                    Data.Exceptions.MessageTypes.validateBoth,
                    $"{ExceptionCode.DocumentAndReferenceDocumentNotMatch}");
            }

            if (mongoDocument.ContactId != 0
                && refMongoDocument.ContactId != mongoDocument.ContactId)
            {
                throw new FlowAdvanceException(
                    ExceptionCode.DocumentAndReferenceDocumentNotMatch,
                    Data.Exceptions.MessageTypes.validateBoth,
                    $"{ExceptionCode.DocumentAndReferenceDocumentNotMatch}");
            }


            // Totals must be exactly equal. The first failing check throws, so the later checks
            // are not reached.
            if (refMongoDocument.Total != mongoDocument.Total)
            {
                throw new FlowAdvanceException(
                    ExceptionCode.DocumentAndReferenceDocumentNotMatch,
                    Data.Exceptions.MessageTypes.validateBoth,
                    $"{ExceptionCode.DocumentAndReferenceDocumentNotMatch}");
            }


            // check else items in document and reference must match
            if (!refMongoDocument.ProductItems.SequenceEqual(mongoDocument.ProductItems, new BLRuleProductItemComparer()))
            {
                // Items are compared pairwise in order using the rule comparer. The same items in
                // another order, or lists of different lengths, fail.
                throw new FlowAdvanceException(
                    ExceptionCode.DocumentAndReferenceDocumentNotMatch,
                    Data.Exceptions.MessageTypes.validateBoth,
                    $"{ExceptionCode.DocumentAndReferenceDocumentNotMatch}");
            }
        }
    }
}
