/*
 * Converts document references to and from their cache form, either one item or a whole sequence
 * at a time. Each single-item method copies the same eight fields and returns null for a null
 * input. Each sequence method applies the single-item method to every element, so a reference
 * converted to the cache form and back keeps its field values.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Extensions
{
    public static class DocumentReferenceExtensions
    {
        /// <summary>
        /// Builds the whole list at once rather than lazily, so later changes to the source do not
        /// alter the result. A null sequence makes the foreach throw.
        /// </summary>
        public static IEnumerable<DocumentReferenceCache> ToDocumentReferenceCache(this IEnumerable<DocumentReference> documentReferences)
        {
            var items = new List<DocumentReferenceCache>();

            foreach (var documentReference in documentReferences)
            {
                items.Add(documentReference.ToDocumentReferenceCache());
            }

            return items;
        }

        public static DocumentReferenceCache ToDocumentReferenceCache(this DocumentReference documentReference)
        {
            // Null in gives null out, so a null element in a sequence becomes a null entry in the
            // converted list rather than being skipped.
            if (documentReference == null)
            {
                return null;
            }

            return new DocumentReferenceCache
            {
                Id = documentReference.Id,
                Type = documentReference.Type,
                ReferenceId = documentReference.ReferenceId,
                ReferenceDocumentType = documentReference.ReferenceDocumentType,
                ReferenceDocumentSerial = documentReference.ReferenceDocumentSerial,
                DocumentId = documentReference.DocumentId,
                DocumentType = documentReference.DocumentType,
                DocumentSerial = documentReference.DocumentSerial
            };
        }

        public static DocumentReference ToDocumentReference(this DocumentReferenceCache documentReferenceCache)
        {
            if(documentReferenceCache == null)
            {
                return null;
            }

            return new DocumentReference
            {
                Id = documentReferenceCache.Id,
                Type = documentReferenceCache.Type,
                ReferenceId = documentReferenceCache.ReferenceId,
                ReferenceDocumentSerial = documentReferenceCache.ReferenceDocumentSerial,
                ReferenceDocumentType = documentReferenceCache.ReferenceDocumentType,
                DocumentId = documentReferenceCache.DocumentId,
                DocumentType = documentReferenceCache.DocumentType,
                DocumentSerial = documentReferenceCache.DocumentSerial
            };
        }

        /// <summary>
        /// Mirrors the sequence overload above in the other direction, with the same eager list and
        /// the same handling of null elements.
        /// </summary>
        public static IEnumerable<DocumentReference> ToDocumentReference(this IEnumerable<DocumentReferenceCache> documentReferenceCaches)
        {
            var items = new List<DocumentReference>();

            foreach (var documentReferenceCache in documentReferenceCaches)
            {
                items.Add(documentReferenceCache.ToDocumentReference());
            }

            return items;
        }
    }
}
