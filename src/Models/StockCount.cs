/*
 * Stock check result for one product: available stock, quantity, difference, amount and a
 * NotEnough flag.
 */
using Newtonsoft.Json;

namespace Dallanix.Logic.Models
{
    public class StockCount
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public bool NotEnough { get; set; }
        public decimal AvailableStock { get; set; }
        public decimal Difference { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
    }
}
