namespace Dallanix.Data.Resources
{
    /// <summary>
    /// Gives a resource text (as read through a strongly typed resource property) in the company's
    /// main or foreign language. The resources hold one neutral text that serves both languages,
    /// so the text is returned as it is.
    /// </summary>
    public static class ResourceTextExtensions
    {
        public static string TranslateLanguage(this string text)
        {
            return text;
        }

        public static string TranslateForeignLanguage(this string text)
        {
            return text;
        }
    }
}
