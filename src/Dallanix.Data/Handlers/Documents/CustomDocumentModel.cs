/*
 * Enumeration of custom document models; Product is its only value.
 */
namespace Dallanix.Data.Handlers.Documents
{
    public enum CustomDocumentModel
    {
        Product
    }
}
