/*
 * The code of an account category with its local and foreign names.
 */
namespace Dallanix.Logic.Models.GeneralLedger
{
    public class AccountCategory
    {
        public string Code { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
    }
}
