/*
 * Adds a withheld amount to the receipt payment information it extends.
 */
using System.Web;

namespace Dallanix.Logic.Models
{
    public class ExpensePaymentInformation : ReceiptPaymentInformation
    {
        public decimal Withheld { get; set; }
    }
}
