namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Turns the id of what a document transaction refers to into its ReferenceId.
    /// </summary>
    public static class ReferenceConverter
    {
        public static long FromCheque(long chequeId)
        {
            return chequeId;
        }
    }
}
