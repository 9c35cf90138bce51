/*
 * Reads and writes contact documents in the "contact" index through NEST. Every search and count
 * wraps the caller's condition in a bool query whose filter pins companyId to the current
 * profile's company, so lookups only see that company's contacts. Add and Update index the whole
 * model under its Id, UpdateMedia patches only the media field, and DeleteAsync removes by id
 * alone. Each call creates a fresh client from ElasticsearchSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch.Models;
using Nest;

namespace Dallanix.Elasticsearch.Handlers
{
    /// <summary>
    /// Keeps contacts in the "contact" index, one document per contact id, filtered by the current
    /// company.
    /// </summary>
    public class ContactESHandler : IContactESHandler<ContactESModel>
    {
        private const string IndexName = "contact";
        /// <summary>
        /// Upper bound on hits for name lists and text search; any matches past this are cut off.
        /// </summary>
        private const int SearchSize = 250;
        /// <summary>
        /// The fields that free-text search and Count match by phrase prefix, in the camel-case
        /// names used in the index.
        /// </summary>
        private static readonly string[] TextFields = { "contactCode", "nameLocal", "nameLocalStandard", "nameLocalICU", "nameForeign", "companyTaxId" };

        private readonly ICurrentProfile _currentProfile;

        public ContactESHandler(ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
        }

        public bool IsTakeEs()
        {
            return ElasticsearchSettings.IsEnabled();
        }

        public IEnumerable<ContactESModel> Find(IEnumerable<long> ids)
        {
            // Ids go out as text and are deduplicated, so the requested size equals the number of
            // distinct ids; an empty list asks for size 0 and returns nothing.
            var idList = ids.Select(i => i.ToString()).Distinct().ToList();
            return Search(idList.Count, q => q.Ids(i => i.Values(idList)));
        }

        public IEnumerable<ContactESModel> Find(IEnumerable<string> names)
        {
            var nameList = names.ToList();
            // Exact term match on the keyword sub-field, so case and spaces must agree; at most
            // SearchSize contacts come back.
            return Search(SearchSize, q => q.Terms(t => t.Field("nameLocal.keyword").Terms(nameList)));
        }

        public ContactESModel Find(string name)
        {
            // Only the input is trimmed before a case-insensitive term match; a null name throws
            // before any request is sent.
            return Search(1, q => q.Term(t => t.Field("nameLocal.keyword").Value(name.Trim()).CaseInsensitive())).FirstOrDefault();
        }

        public ContactESModel FindCode(string contactCode)
        {
            // Exact, case-sensitive match on the keyword sub-field; the code is not trimmed.
            return Search(1, q => q.Term("contactCode.keyword", contactCode)).FirstOrDefault();
        }

        public IEnumerable<ContactESModel> SearchContact(List<ContactTypes> contactTypes, string query)
        {
            var types = contactTypes.Select(t => (int)t).ToList();
            // Returning null for an empty type list makes NEST drop the filter, so all contact
            // types match; otherwise each type is sent as its int value.
            return Search(SearchSize, q => q.Bool(b => b
                .Filter(f => types.Count == 0 ? null : f.Terms(t => t.Field("contactType").Terms(types)))
                .Must(m => ESQuery.Text(m, query, TextFields))));
        }

        public long Count(string query, SimpleQuery option)
        {
            var filters = ESQuery.ColumnFilters<ContactESModel>(option);
            // Appended after the column filters, so the count stays within the current company
            // whatever option holds.
            filters.Add(CompanyFilter());
            var response = ElasticsearchSettings.CreateClient().Count<ContactESModel>(c => c
                .Index(IndexName)
                .Query(q => q.Bool(b => b
                    .Filter(filters)
                    .Must(m => ESQuery.Text(m, query, TextFields)))));
            return response.Count;
        }

        public void Add(ContactESModel model)
        {
            // Indexing under an Id that already exists replaces that document whole, so Add of an
            // existing contact acts as an update.
            ElasticsearchSettings.CreateClient().Index(model, i => i.Index(IndexName).Id(model.Id));
        }

        public void Update(ContactESModel model)
        {
            // Same call as Add: the stored document is overwritten, not merged, so fields left
            // unset on model are lost.
            ElasticsearchSettings.CreateClient().Index(model, i => i.Index(IndexName).Id(model.Id));
        }

        public void UpdateMedia(long contactId, List<MediaESModel> medias)
        {
            // Partial update: only media is replaced and the other fields stay; Elasticsearch
            // rejects it when no document has this id.
            ElasticsearchSettings.CreateClient().Update<ContactESModel, object>(contactId.ToString(), u => u
                .Index(IndexName)
                .Doc(new { media = medias }));
        }

        public async Task DeleteAsync(long id)
        {
            // Not filtered by company: the document is removed by id alone.
            await ElasticsearchSettings.CreateClient().DeleteAsync<ContactESModel>(id.ToString(), d => d.Index(IndexName));
        }

        private Func<QueryContainerDescriptor<ContactESModel>, QueryContainer> CompanyFilter()
        {
            // The company id is read when the filter is built, and the lambda captures that value.
            var companyId = _currentProfile.Company.Id;
            return q => q.Term("companyId", companyId);
        }

        /// <summary>
        /// Every lookup passes through here: the company filter does not affect scoring, the
        /// caller's query must also match, and size caps the hits returned.
        /// </summary>
        private List<ContactESModel> Search(int size, Func<QueryContainerDescriptor<ContactESModel>, QueryContainer> query)
        {
            var response = ElasticsearchSettings.CreateClient().Search<ContactESModel>(s => s
                .Index(IndexName)
                .Size(size)
                .Query(q => q.Bool(b => b
                    .Filter(CompanyFilter())
                    .Must(query))));
            return response.Documents.ToList();
        }
    }
}
