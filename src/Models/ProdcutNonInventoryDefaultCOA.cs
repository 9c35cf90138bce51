/*
 * Maps a non-inventory product type to its default sell and buy chart-of-account ids.
 */
using Dallanix.Logic.Exceptions;

namespace Dallanix.Logic.Models
{
    public class ProdcutNonInventoryDefaultCOA
    {
        public ProductNonInventoryType ProductNonInventoryType { get; set; }
        public long SellChartOfAccountId { get; set; }
        public long BuyChartOfAccountId { get; set; }
    }
}
