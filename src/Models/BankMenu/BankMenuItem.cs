/*
 * Describes one banking entry for a menu: its name, value, channel kinds, and card and bank
 * details.
 */
namespace Dallanix.Logic.Models.BankMenu
{
    public class BankMenuItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
        public BankingChannelType ChannelType { get; set; }
        public string Icon { get; set; }
        public string BankName { get; set; }
        public string BranchName { get; set; }
        public string CardNumber { get; set; }
        public PaymentChannelsType Channel { get; set; }
        public OtherChannelsType OtherChannelsType { get; set; }

        #region report
        /// <summary>
        /// The members below feed reports: account number and type, the linked chart-of-account id,
        /// grouping and display order.
        /// </summary>
        public string BankAccountNumber { get; set; }
        public int AccountType { get; set; }
        public long ChartOfAccountId { get; set; }
        public BankMenuGrouping BankMenuGrouping { get; set; }
        public int Order { get; set; }
        #endregion
    }
}
