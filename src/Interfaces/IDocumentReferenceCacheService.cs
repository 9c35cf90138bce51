/*
 * Declares a key-based cache of DocumentReferenceCache entries. Methods build set keys and to-me
 * or by-me key patterns, check whether a set key is cached, list the keys under a set key, and
 * read, add, update or delete entries.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    public interface IDocumentReferenceCacheService
    {
        string SetKeyPattern(DocumentTypes documentType, long documentId);

        /// <summary>
        /// Every filter is nullable and defaults to null, so a pattern can be built from any subset
        /// of them. ByMeKeyPattern puts documentType first and referenceDocumentType later in its
        /// parameter order.
        /// </summary>
        string ToMeKeyPattern(DocumentTypes? referenceDocumentType = null, long? referenceDocumentId = null, DocumentReferenceTypes? type = null, DocumentTypes? documentType = null, long? documentId = null);

        string ToMeKeyPattern(DocumentReference document);

        string ByMeKeyPattern(DocumentTypes? documentType = null, long? documentId = null, DocumentReferenceTypes? type = null, DocumentTypes? referenceDocumentType = null, long? referenceDocumentId = null);

        string ByMeKeyPattern(DocumentReference document);

        bool IsCached(string setKey);

        bool IsCached(string setKey, bool referenceToMe);

        IEnumerable<string> GetKey(string setKey, string pattern = "");

        IEnumerable<DocumentReferenceCache> Get(IEnumerable<string> keys);

        bool Add(IDictionary<string, DocumentReferenceCache> model);

        bool AddWithEmpty(IEnumerable<string> setKeys, bool referenceToMe);

        bool Update(IDictionary<string, DocumentReferenceCache> model);

        bool Delete(string key);

        bool Delete(IEnumerable<string> keys);

        void Delete(KeyValuePair<string, IList<string>> setKeyValue);
    }
}
