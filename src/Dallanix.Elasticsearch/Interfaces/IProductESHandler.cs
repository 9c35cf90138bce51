using System.Collections.Generic;
using System.Threading.Tasks;
using Dallanix.Elasticsearch.Models;

namespace Dallanix.Elasticsearch.Interfaces
{
    /// <summary>The products of the current company in the search index.</summary>
    public interface IProductESHandler<T> where T : class
    {
        /// <summary>True when the search index is switched on (setting "ElasticsearchEnabled").</summary>
        bool IsTakeEs();

        IEnumerable<T> Find(IEnumerable<long> ids);

        /// <summary>The first product whose name equals name, ignoring case and surrounding spaces; null when none.</summary>
        T Find(string name);

        /// <summary>The product with this code; null when none.</summary>
        T FindCode(string productCode);

        /// <summary>At most size products whose name, code or barcode match the text.</summary>
        IEnumerable<T> SearchProduct(string query, int size);

        /// <summary>How many products match the text and the column filters of option.</summary>
        long Count(string query, SimpleQuery option);

        void Add(T model);

        void Update(T model);

        /// <summary>Writes the account's code and names into every product that uses it to sell or buy.</summary>
        void UpdateChart(ChartOfAccountESModel chartOfAccount);

        Task DeleteAsync(long id);
    }
}
