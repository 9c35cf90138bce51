/*
 * Payment details for a receipt: method, amount, an optional date, and whichever bank, cheque,
 * card or other-channel details apply.
 */
using System;

namespace Dallanix.Logic.Models
{
    public class ReceiptPaymentInformation
    {
        public PaymentMethod Method { get; set; }
        public string Bank { get; set; }
        public string ChequeBank { get; set; }
        public string ChequeNumber { get; set; }
        public DateTime? Date { get; set; }
        public decimal Amount { get; set; }
        public string CreditCardNumber { get; set; }
        public PaymentChannelsType OtherChannelPaymentChannel { get; set; }
        public string OtherChannelName { get; set; }
    }
}
