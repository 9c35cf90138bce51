namespace Dallanix.Data
{
    /// <summary>
    /// The print layout a company picks for its documents (stored on CompanyPreferences).
    /// </summary>
    public enum DocumentTemplates
    {
    }
}
