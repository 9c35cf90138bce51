using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Conversions used while a document list page is built.
    /// </summary>
    public static class DocumentListHelper
    {
        /// <summary>
        /// Copies of the references as the token input of the list shows them: a reference without
        /// display text gets the serials of its two documents. The stored references are left as
        /// they are.
        /// </summary>
        public static IEnumerable<DocumentReference> ToTokenInputJson(this List<DocumentReference> references)
        {
            var properties = typeof(DocumentReference).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToList();
            foreach (var reference in references)
            {
                var token = new DocumentReference();
                properties.ForEach(p => p.SetValue(token, p.GetValue(reference)));
                if (string.IsNullOrEmpty(token.Document))
                {
                    token.Document = token.DocumentSerial;
                }
                if (string.IsNullOrEmpty(token.Reference))
                {
                    token.Reference = token.ReferenceDocumentSerial;
                }
                yield return token;
            }
        }

        /// <summary>
        /// The Mongo collection that holds the bodies of the document type: withholding tax
        /// bodies are kept apart from the others.
        /// </summary>
        public static string GetMongoCollectionName(this DocumentTypes documentType)
        {
            return documentType == DocumentTypes.WithHoldingTax ? "TaxDocumentCollection" : "DocumentCollection";
        }

        /// <summary>
        /// A copy of the document body as TResult.
        /// </summary>
        public static TResult As<TResult>(this IMongoDocument document) where TResult : new()
        {
            return document.CloneAndUpCast<TResult>();
        }

        /// <summary>
        /// A copy of the first of the document bodies as TResult; an empty TResult when there is
        /// none.
        /// </summary>
        public static TResult As<TResult>(this IEnumerable<IMongoDocument> documents) where TResult : new()
        {
            return documents.FirstOrDefault().CloneAndUpCast<TResult>();
        }
    }
}
