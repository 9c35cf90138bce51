/*
 * Extends the data-layer chart of account with an array of type strings.
 */
namespace Dallanix.Logic.Models
{
    public class ChartOfAccountWithType : Data.ChartOfAccount
    {
        public string[] Types { get; set; }
    }
}
