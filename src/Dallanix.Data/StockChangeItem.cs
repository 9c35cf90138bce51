namespace Dallanix.Data
{
    /// <summary>
    /// One product line whose stock changes with a document. Id is the product id.
    /// </summary>
    public class StockChangeItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int RowIndex { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal Quantity { get; set; }
        public decimal TempQuantity { get; set; }
        public decimal AvailableQuantity { get; set; }
        public bool IsEnough { get; set; }
        public bool IsUpdate { get; set; }
        public bool IsDelete { get; set; }
        public bool AllowOverSold { get; set; }
    }
}
