namespace Dallanix.Data.Models
{
    public partial class BankTransfer : Dallanix.Data.IDocument
    {
    }
}
