namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes (keys of the system chart of accounts map).
    /// </summary>
    public static class MasterChartOfAccountIds
    {
        public const int AccountReceivable = 101;
        public const int InputTax = 118;
        public const int InputTaxAwait = 119;
        public const int TradePayable = 131;
        public const int InventoryStock = 146;
        public const int DisposalIncome = 147;
    }
}
