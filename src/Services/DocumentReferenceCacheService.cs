/*
 * Caches document references in Redis, scoped to the current profile's company. Each reference is
 * stored as a JSON string under its own key. That key is also a member of a set named after the
 * document at the start of the key, so a document's set lists both the to-keys where it is
 * referenced and the by-keys for references it makes. The key builders write "*" for any omitted
 * part, so their output can also serve as a scan pattern. Add, Delete and Get keep the strings and
 * the set members in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Dallanix.Logic.Services
{
    public class DocumentReferenceCacheService : IDocumentReferenceCacheService
    {
        /// <summary>
        /// These are the marker members that AddWithEmpty puts in a set and IsCached looks for, one
        /// per direction.
        /// </summary>
        public const string EmptyToMe = "emptyTo";
        public const string EmptyByMe = "emptyBy";

        private readonly IDatabase _redisService;
        private readonly ICurrentProfile _currentProfile;

        public DocumentReferenceCacheService(ICurrentProfile currentProfile, IRedisService redisService)
        {
            _redisService = redisService.Connect();
            _currentProfile = currentProfile;
        }

        /// <summary>
        /// The set key holds only the company, the document type and the document id. This is the
        /// same form GetSetKey derives from a reference key.
        /// </summary>
        public string SetKeyPattern(DocumentTypes documentType, long documentId)
        {
            var companyId = _currentProfile.Company.Id;
            var docType = ((int)documentType).ToString();
            var docId = documentId.ToString();

            return $"DocRef:{companyId}:{docType}:{docId}";
        }

        /// <summary>
        /// Any argument left null becomes "*". For example, company 5 with only reference type 3
        /// and reference id 10 gives "DocRef:5:3:10:*:to:*:*", which matches every reference to
        /// that document.
        /// </summary>
        public string ToMeKeyPattern(DocumentTypes? referenceDocumentType = null, long? referenceDocumentId = null, DocumentReferenceTypes? type = null, DocumentTypes? documentType = null, long? documentId = null)
        {
            var companyId = _currentProfile.Company.Id;
            var referenceDocType = referenceDocumentType != null ? ((int)referenceDocumentType).ToString() : "*";
            var referenceDocId = referenceDocumentId != null ? referenceDocumentId.ToString() : "*";

            var reference = type != null ? ((int)type).ToString() : "*";

            var docType = documentType != null ? ((int)documentType).ToString() : "*";
            var docId = documentId != null ? documentId.ToString() : "*";

            return $"DocRef:{companyId}:{referenceDocType}:{referenceDocId}:{reference}:to:{docType}:{docId}";
        }

        /// <summary>
        /// A null reference gives an empty string rather than throwing.
        /// </summary>
        public string ToMeKeyPattern(DocumentReference document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            var companyId = _currentProfile.Company.Id;
            var referenceDocType = ((int)document.ReferenceDocumentType).ToString();
            var referenceDocId = document.ReferenceId.ToString();

            var reference = ((int)document.Type).ToString();

            var docType = ((int)document.DocumentType).ToString();
            var docId = document.DocumentId.ToString();

            return $"DocRef:{companyId}:{referenceDocType}:{referenceDocId}:{reference}:to:{docType}:{docId}";
        }

        /// <summary>
        /// The by-key starts with the referring document, so GetSetKey places it in that document's
        /// set, while a to-key goes into the referenced document's set.
        /// </summary>
        public string ByMeKeyPattern(DocumentTypes? documentType = null, long? documentId = null, DocumentReferenceTypes? type = null, DocumentTypes? referenceDocumentType = null, long? referenceDocumentId = null)
        {
            var companyId = _currentProfile.Company.Id;

            var docType = documentType != null ? ((int)documentType).ToString() : "*";
            var docId = documentId != null ? documentId.ToString() : "*";
            var reference = type != null ? ((int)type).ToString() : "*";

            var referenceDocType = referenceDocumentType != null ? ((int)referenceDocumentType).ToString() : "*";
            var referenceDocId = referenceDocumentId != null ? referenceDocumentId.ToString() : "*";

            return $"DocRef:{companyId}:{docType}:{docId}:{reference}:by:{referenceDocType}:{referenceDocId}";
        }

        /// <summary>
        /// The document must not be null here, as it is dereferenced without a check.
        /// </summary>
        public string ByMeKeyPattern(DocumentReference document)
        {
            var companyId = _currentProfile.Company.Id;

            var docType = ((int)document.DocumentType).ToString();
            var docId = document.DocumentId.ToString();
            var reference = ((int)document.Type).ToString();

            var referenceDocType = ((int)document.ReferenceDocumentType).ToString();
            var referenceDocId = document.ReferenceId.ToString();

            return $"DocRef:{companyId}:{docType}:{docId}:{reference}:by:{referenceDocType}:{referenceDocId}";
        }

        public bool IsCached(string setKey)
        {
            return _redisService.KeyExists(setKey);
        }

        /// <summary>
        /// The marker is used as the scan pattern. Since it has no wildcards, it matches only the
        /// marker member itself.
        /// </summary>
        public bool IsCached(string setKey, bool referenceToMe)
        {
            var empty = referenceToMe ? EmptyToMe : EmptyByMe;
            return _redisService.SetScan(setKey, empty).Count() > 0;
        }

        /// <summary>
        /// The scan is iterated here, so all of its round trips happen before returning. The list
        /// can include the marker members when the pattern matches them.
        /// </summary>
        public IEnumerable<string> GetKey(string setKey, string pattern = "")
        {
            List<string> rs = new List<string>();
            var result = _redisService.SetScan(setKey, pattern);

            foreach (var key in result)
            {
                rs.Add(key);
            }

            return rs;
        }

        /// <summary>
        /// Each entry's key needs at least four colon-separated parts, or GetSetKey fails on it.
        /// Adding an existing set member changes nothing and the string is overwritten, which is
        /// why Update can reuse this method. The method returns true whatever Redis reports.
        /// </summary>
        public bool Add(IDictionary<string, DocumentReferenceCache> models)
        {
            foreach (var model in models)
            {
                var setKey = GetSetKey(model.Key);
                var result = _redisService.SetAdd(setKey, model.Key);

                _redisService.StringSet(model.Key, JsonConvert.SerializeObject(model.Value));
            }
            return true;
        }

        /// <summary>
        /// Adds the chosen direction's marker to each set, so that IsCached(setKey, referenceToMe)
        /// then reports true for that direction.
        /// </summary>
        public bool AddWithEmpty(IEnumerable<string> setKeys, bool referenceToMe)
        {
            foreach (var setKey in setKeys)
            {
                var empty = referenceToMe ? EmptyToMe : EmptyByMe;
                _redisService.SetAdd(setKey, empty);
            }
            return true;
        }

        public bool Delete(string key)
        {
            var keys = new List<string> { key };
            return Delete(keys);
        }

        public bool Delete(IEnumerable<string> keys)
        {
            DeleteAll(keys);
            return true;
        }

        /// <summary>
        /// Here the caller supplies the set, so the keys are removed from that set rather than from
        /// the sets GetSetKey would derive.
        /// </summary>
        public void Delete(KeyValuePair<string, IList<string>> setKeyValue)
        {
            _redisService.KeyDelete(setKeyValue.Value.Select(s => (RedisKey)s).ToArray());

            _redisService.SetRemove(setKeyValue.Key, setKeyValue.Value.Select(s => (RedisValue)s).ToArray());
        }

        /// <summary>
        /// The keys are enumerated several times, so a lazy sequence is re-evaluated each time. An
        /// empty sequence makes no Redis calls.
        /// </summary>
        private void DeleteAll(IEnumerable<string> keys)
        {
            if (keys.Count() > 0)
            {
                _redisService.KeyDelete(keys.Select(s => (RedisKey)s).ToArray());

                foreach (string key in keys)
                {
                    var setKey = GetSetKey(key);
                    _redisService.SetRemove(setKey, key);
                }
            }
        }

        /// <summary>
        /// Example: "DocRef:5:3:10:2:to:7:20" gives "DocRef:5:3:10".
        /// </summary>
        private string GetSetKey(string key)
        {
            //KEY IS DocRef:company_id:document_type:document_id:type:to:document_type:document_id

            var split = key.Split(':');
            //SET is DocRef, CompanyId, DocumentType, DocumentId
            return $"DocRef:{split[1]}:{split[2]}:{split[3]}";
        }

        private IEnumerable<string> RevertKey(IEnumerable<string> keys)
        {
            var revert = keys.Select(s =>
            {
                var split = s.Split(':');

                string rs = $"DocRef:{split[1]}:{split[6]}:{split[7]}:{split[4]}:to:{split[2]}:{split[3]}";

                if (split[5].Equals("to"))
                {
                    return rs.Replace("to", "by");
                }

                return rs.Replace("by", "to");
            });

            return revert;
        }

        /// <summary>
        /// Values come back in key order. Missing or empty values, and values that fail to
        /// deserialize, are skipped silently, so the result can be shorter than the key list and
        /// cannot be matched to it by position.
        /// </summary>
        public IEnumerable<DocumentReferenceCache> Get(IEnumerable<string> keys)
        {
            var redisKey = keys.Select(key => (RedisKey)key).ToArray();
            var rs = _redisService.StringGet(redisKey);

            List<DocumentReferenceCache> references = new List<DocumentReferenceCache>();
            foreach (var result in rs)
            {
                if (result.HasValue && !result.IsNullOrEmpty)
                {
                    try
                    {
                        references.Add(JsonConvert.DeserializeObject<DocumentReferenceCache>(result));
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return references;
        }

        public bool Update(IDictionary<string, DocumentReferenceCache> model)
        {
            return Add(model);
        }
    }
}
