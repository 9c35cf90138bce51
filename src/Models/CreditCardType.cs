namespace Dallanix.Logic.Models
{
    /// <summary>
    /// The kind of a credit card channel: a value the screen sends as a number and the card keeps in its
    /// Type column. The code copies it between the card, its tree node and its result and names no value.
    /// </summary>
    public enum CreditCardType
    {
    }
}
