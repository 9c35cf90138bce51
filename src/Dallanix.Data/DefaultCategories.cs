namespace Dallanix.Data
{
    /// <summary>
    /// Shared expense categories looked up by name (the member name, compared case-insensitively).
    /// </summary>
    public enum DefaultCategories
    {
        GoodsMaterialsPackaging,
        NoGroup
    }
}
