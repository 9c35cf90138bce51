/*
 * Reads and writes product documents in the "product" index through NEST. As in the contact
 * handler, searches and counts wrap the caller's condition in a bool query filtered to the current
 * company, and Add and Update overwrite the whole document under its Id. UpdateChart fans one
 * account change out to every product of the company that uses the account to sell or buy,
 * rewriting the nested account copies in place with a Painless script. Each call creates a fresh
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch.Models;
using Elasticsearch.Net;
using Nest;

namespace Dallanix.Elasticsearch.Handlers
{
    /// <summary>
    /// Keeps products in the "product" index, one document per product id, filtered by the current
    /// company.
    /// </summary>
    public class ProductESHandler : IProductESHandler<ProductESModel>
    {
        private const string IndexName = "product";
        /// <summary>
        /// Matched by phrase prefix, so a query "ab" finds products whose name, code or barcode has
        /// a word starting with "ab".
        /// </summary>
        private static readonly string[] TextFields = { "name", "nameStandard", "nameICU", "productCode", "barCode" };

        private readonly ICurrentProfile _currentProfile;

        public ProductESHandler(ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
        }

        public bool IsTakeEs()
        {
            return ElasticsearchSettings.IsEnabled();
        }

        public IEnumerable<ProductESModel> Find(IEnumerable<long> ids)
        {
            var idList = ids.Select(i => i.ToString()).Distinct().ToList();
            // Duplicates are dropped so size equals the distinct id count; an empty id list
            // requests size 0 and returns nothing.
            return Search(idList.Count, q => q.Ids(i => i.Values(idList)));
        }

        public ProductESModel Find(string name)
        {
            // The input is trimmed and matched ignoring case on the name keyword; a null name
            // throws before any request.
            return Search(1, q => q.Term(t => t.Field("name.keyword").Value(name.Trim()).CaseInsensitive())).FirstOrDefault();
        }

        public ProductESModel FindCode(string productCode)
        {
            // Exact, case-sensitive match; the code is not trimmed.
            return Search(1, q => q.Term("productCode.keyword", productCode)).FirstOrDefault();
        }

        public IEnumerable<ProductESModel> SearchProduct(string query, int size)
        {
            // A blank query becomes match-all, so up to size products of the company come back
            // with no particular ranking.
            return Search(size, q => ESQuery.Text(q, query, TextFields));
        }

        public long Count(string query, SimpleQuery option)
        {
            var filters = ESQuery.ColumnFilters<ProductESModel>(option);
            // Added last so that whatever column filters option holds, only the current company's
            // products are counted.
            filters.Add(CompanyFilter());
            var response = ElasticsearchSettings.CreateClient().Count<ProductESModel>(c => c
                .Index(IndexName)
                .Query(q => q.Bool(b => b
                    .Filter(filters)
                    .Must(m => ESQuery.Text(m, query, TextFields)))));
            return response.Count;
        }

        public void Add(ProductESModel model)
        {
            // Indexing under an existing Id replaces the stored document, so Add and Update behave
            // the same.
            ElasticsearchSettings.CreateClient().Index(model, i => i.Index(IndexName).Id(model.Id));
        }

        public void Update(ProductESModel model)
        {
            ElasticsearchSettings.CreateClient().Index(model, i => i.Index(IndexName).Id(model.Id));
        }

        public void UpdateChart(ChartOfAccountESModel chartOfAccount)
        {
            // For each side the script only changes an account copy whose id equals params.id, so
            // a product using the account on one side keeps its other side as it is; a side that
            // is null is skipped.
            var script = "for (def side : ['sellChartOfAccount', 'buyChartOfAccount']) {"
                + " def chart = ctx._source[side];"
                + " if (chart != null && chart.id == params.id) { chart.code = params.code; chart.nameLocal = params.nameLocal; chart.nameForeign = params.nameForeign; } }";
            // A product matches when either side's account id matches. Conflicts.Proceed counts
            // version conflicts from concurrent writes and skips them instead of aborting, so
            // those products may keep the old code and names.
            ElasticsearchSettings.CreateClient().UpdateByQuery<ProductESModel>(u => u
                .Index(IndexName)
                .Conflicts(Conflicts.Proceed)
                .Query(q => q.Bool(b => b
                    .Filter(CompanyFilter())
                    .Should(s => s.Term("sellChartOfAccount.id", chartOfAccount.Id), s => s.Term("buyChartOfAccount.id", chartOfAccount.Id))
                    .MinimumShouldMatch(1)))
                .Script(s => s
                    .Source(script)
                    .Params(p => p
                        .Add("id", chartOfAccount.Id)
                        .Add("code", chartOfAccount.Code)
                        .Add("nameLocal", chartOfAccount.NameLocal)
                        .Add("nameForeign", chartOfAccount.NameForeign))));
        }

        public async Task DeleteAsync(long id)
        {
            // Removes by id alone, with no company filter.
            await ElasticsearchSettings.CreateClient().DeleteAsync<ProductESModel>(id.ToString(), d => d.Index(IndexName));
        }

        private Func<QueryContainerDescriptor<ProductESModel>, QueryContainer> CompanyFilter()
        {
            // The company id is read when the filter is built, and the lambda captures that value.
            var companyId = _currentProfile.Company.Id;
            return q => q.Term("companyId", companyId);
        }

        private List<ProductESModel> Search(int size, Func<QueryContainerDescriptor<ProductESModel>, QueryContainer> query)
        {
            // The company filter does not affect scoring; the caller's query must also match, and
            // size caps the hits.
            var response = ElasticsearchSettings.CreateClient().Search<ProductESModel>(s => s
                .Index(IndexName)
                .Size(size)
                .Query(q => q.Bool(b => b
                    .Filter(CompanyFilter())
                    .Must(query))));
            return response.Documents.ToList();
        }
    }
}
