using System.Collections.Generic;
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Elasticsearch.Models;

namespace Dallanix.Elasticsearch.Interfaces
{
    /// <summary>The contacts of the current company in the search index.</summary>
    public interface IContactESHandler<T> where T : class
    {
        /// <summary>True when the search index is switched on (setting "ElasticsearchEnabled").</summary>
        bool IsTakeEs();

        IEnumerable<T> Find(IEnumerable<long> ids);

        /// <summary>The contacts whose local name is one of names.</summary>
        IEnumerable<T> Find(IEnumerable<string> names);

        /// <summary>The first contact whose local name equals name, ignoring case; null when none.</summary>
        T Find(string name);

        /// <summary>The contact with this code; null when none.</summary>
        T FindCode(string contactCode);

        /// <summary>The contacts of the given types (all types when the list is empty) that match the text.</summary>
        IEnumerable<T> SearchContact(List<ContactTypes> contactTypes, string query);

        /// <summary>How many contacts match the text and the column filters of option.</summary>
        long Count(string query, SimpleQuery option);

        void Add(T model);

        void Update(T model);

        /// <summary>Replaces the media list of the contact's search document.</summary>
        void UpdateMedia(long contactId, List<MediaESModel> medias);

        Task DeleteAsync(long id);
    }
}
