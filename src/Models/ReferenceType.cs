namespace Dallanix.Logic.Models
{
    /// <summary>
    /// What the ReferenceId of a document transaction points at.
    /// </summary>
    public enum ReferenceType
    {
        Cheque
    }
}
