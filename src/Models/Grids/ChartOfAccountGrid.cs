/*
 * A flat row for showing a chart-of-account entry in a grid, with category, type names, local and
 * foreign text, tax, balance and flags.
 */
using Dallanix.Data;

namespace Dallanix.Logic.Models.Grids
{
    public class ChartOfAccountGrid
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public ChartOfAccountCategory Category { get; set; }
        public string[] Types { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
        public string DescriptionLocal { get; set; }
        public string DescriptionForeign { get; set; }
        public decimal Tax { get; set; }
        public decimal Balance { get; set; }
        public bool IsBank { get; set; }
        public bool IsReceivable { get; set; }
        /// <summary>
        /// Nullable; null means no parent id is set.
        /// </summary>
        public long? ParentId { get; set; }
        public bool IsControlAccount { get; set; }
        public BankAccount BankAccount { get; set; }
    }
}
