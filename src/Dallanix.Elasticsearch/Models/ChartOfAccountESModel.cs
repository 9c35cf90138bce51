namespace Dallanix.Elasticsearch.Models
{
    /// <summary>The account of a product as it is nested in the product's search document.</summary>
    public class ChartOfAccountESModel
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
    }
}
