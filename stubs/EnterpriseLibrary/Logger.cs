// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging (not served on the package registry):
// the static Logger.Write calls that the logic files make, written to standard error.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        public static void Write(object message)
        {
            Write(message, "General", -1);
        }

        public static void Write(object message, string category, int priority)
        {
            Console.Error.WriteLine("{0:u} [{1}] {2}", DateTime.UtcNow, category, message);
        }
    }
}
