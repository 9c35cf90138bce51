/*
 * A name and text value pair that a BookOfAccount line lists.
 */
namespace Dallanix.Data
{
    public class BookOfAccountIndex
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
