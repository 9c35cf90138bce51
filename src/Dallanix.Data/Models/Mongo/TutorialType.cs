/*
 * Declares no named members; any value comes from a number cast.
 */
namespace Dallanix.Data.Models.Mongo
{
    public enum TutorialType
    {
    }
}
