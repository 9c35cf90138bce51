/*
 * Preferences for one user, keyed by UserId, with a signature URL and a language.
 */
namespace Dallanix.Data
{
    public partial class UserPreferences
    {
        public long UserId { get; set; }
        public string SignatureUrl { get; set; }
        public string Language { get; set; }
    }
}
