using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Dallanix.Data
{
    /// <summary>
    /// A system fault with its level and log category.
    /// </summary>
    public class DallaNixException : Exception
    {
        public DallaNixException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Logs the fault and returns an exception for the caller to throw.
        /// </summary>
        public static DallaNixException CreateSystemException(ErrorLevel errorLevel, LogType logType, Exception exception, string message)
        {
            LogSystemException(errorLevel, logType, exception, message);
            return new DallaNixException(message, exception);
        }

        public static void LogSystemException(ErrorLevel errorLevel, LogType logType, Exception exception, string message)
        {
            Logger.Write(errorLevel + ": " + message + " " + exception, logType.ToString(), (int)errorLevel);
        }
    }
}
