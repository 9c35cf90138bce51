/*
 * NotComplete is 0 and Completed is 1, so an unset status reads as NotComplete.
 */
namespace Dallanix.Data
{
    public enum DocumentReferenceStatus
    {
        NotComplete,
        Completed
    }
}
