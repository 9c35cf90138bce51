/*
 * Lists media kinds, numbered from zero: Image is 0 through Word 4.
 */
namespace Dallanix.Data
{
    public enum MediaTypes
    {
        Image,
        PDF,
        Excel,
        PowerPoint,
        Word
    }
}
