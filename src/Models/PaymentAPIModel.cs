using Newtonsoft.Json;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Input of API Collect Money.Add Payment Remarks on PaymentModel.
    /// </summary>
    public class PaymentAPIModel : PaymentModel
    {
        /// <summary>
        /// Note : just a text input field will goes to Remark on Payable receivable Document.
        /// </summary>
        public string PaymentRemarks { get; set; }
    }
}
