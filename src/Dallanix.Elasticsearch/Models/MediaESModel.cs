/*
 * Media item nested in a contact's search document by UpdateMedia.
 */
namespace Dallanix.Elasticsearch.Models
{
    public class MediaESModel
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
    }
}
