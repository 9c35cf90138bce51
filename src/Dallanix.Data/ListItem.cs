/*
 * Pairs a display text with a string value for a list.
 */
namespace Dallanix.Data
{
    public class ListItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
