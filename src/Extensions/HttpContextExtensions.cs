/*
 * Classifies a request's platform from its User-Agent: Android is checked first, then iPhone or
 * iPad count as iOS, and everything else, including a missing header, counts as Web.
 */
using System.Web; 
using Dallanix.Data;
using System;

namespace Dallanix.Logic.Extensions
{
    static public class HttpContextExtensions
    {
        public static Platform GetPlatform(this HttpRequest request)
        {
            var userAgeng = request.UserAgent ?? string.Empty;
           
            // The checks are case-sensitive, and Android wins when an agent string contains both
            // Android and iPhone or iPad.
            if (userAgeng.Contains("Android"))
            {
                return Platform.Android;
            }
            else if (userAgeng.Contains("iPhone")|| userAgeng.Contains("iPad"))
            {
                return Platform.iOS;
            }
            else
            {
                return Platform.Web ;
            }
        }
    }
}
