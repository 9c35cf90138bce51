namespace Dallanix.Logic.Models
{
    /// <summary>
    /// The direction of a document transaction on its bank account.
    /// </summary>
    public enum EvenType
    {
        WithdrawOut
    }
}
