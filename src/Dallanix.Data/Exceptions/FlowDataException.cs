using System;

namespace Dallanix.Data.Exceptions
{
    /// <summary>
    /// Data-layer error carrying a numeric code (the value of the code enum it was raised with) and
    /// a message type.
    /// </summary>
    public class FlowDataException : Exception
    {
        public int Code { get; set; }
        public MessageTypes Type { get; set; }

        public FlowDataException(BankExceptionCode code, string message = null) : base(message ?? code.ToString())
        {
            Code = (int)code;
        }

        public FlowDataException(DataExceptionCode code, string message) : base(message)
        {
            Code = (int)code;
        }

        public FlowDataException(MessageTypes type, InventoryExceptionCode code, string message) : base(message)
        {
            Code = (int)code;
            Type = type;
        }
    }
}
