/*
 * Reads a named resource string in the culture picked by a CultureType argument: the English-like
 * values give en-US and every other value gives th-TH.
 */
using System.Globalization;
using System.Resources;
using Dallanix.Data;

namespace Core.Extensions
{
    public static class ResourceManagerExtensions
    {
        /// <summary>
        /// Looks a resource string up in Thai or in English, whatever the thread's culture.
        /// </summary>
        public static string TranslateResource(this ResourceManager resourceManager, string name, CultureType cultureType)
        {
            return resourceManager.GetString(name, ToCultureInfo(cultureType));
        }

        private static CultureInfo ToCultureInfo(CultureType cultureType)
        {
            // Six English-like members share one branch; any other member falls through to th-TH,
            // so Thai is the default. A new CultureInfo is built on every call.
            switch (cultureType)
            {
                case CultureType.EN:
                case CultureType.En:
                case CultureType.EnUS:
                case CultureType.English:
                case CultureType.ForeignLanguage:
                case CultureType.en:
                    return new CultureInfo("en-US");
                default:
                    return new CultureInfo("th-TH");
            }
        }
    }
}
