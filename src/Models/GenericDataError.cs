/*
 * Pairs an error code with a payload of any type T; both are set by the constructor and can be
 * changed afterwards.
 */
using Dallanix.Logic.Exceptions;

namespace Dallanix.Logic.Models
{
    public class GenericDataError<T>
    {
        public ExceptionCode ErrorCode { get; set; }
        public T ErrorResult { get; set; }
        public GenericDataError(ExceptionCode Code, T Data)
        {
            this.ErrorCode = Code;
            this.ErrorResult = Data;
        }
    }
}
