/*
 * An exception that carries a numeric code, taken from either an ExceptionCode or a
 * PermissionExceptionCode, along with a message type and an optional result object for the caller.
 */
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Logic.Helpers;
using System;

namespace Dallanix.Logic.Exceptions
{
    public class FlowAdvanceException : Exception
    {
        public int Code { get; set; }
        public MessageTypes Type { get; set; }
        public object ErrorObject { get; set; }
        public FlowAdvanceException(string message) : base(message)
        {
        }
        /// <summary>
        /// The ex argument is accepted but not passed to the base constructor, so no inner
        /// exception is set.
        /// </summary>
        public FlowAdvanceException(ExceptionCode code, MessageTypes type, string message, object result = null, Exception ex = null) : base(message)
        {
            Code = (int)code;
            Type = type;
            ErrorObject = result;
        }
        public FlowAdvanceException(PermissionExceptionCode code, MessageTypes type, string message, Object result = null, Exception ex = null) : base(message)
        {
            Code = (int)code;
            Type = type;
            ErrorObject = result;
        }
    }
}
