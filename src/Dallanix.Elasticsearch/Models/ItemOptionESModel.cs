namespace Dallanix.Elasticsearch.Models
{
    /// <summary>A unit or category of a product as it is nested in the product's search document.</summary>
    public class ItemOptionESModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
