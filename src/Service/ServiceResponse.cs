/*
 * Generic response wrapper; the constructor marks it successful with message "Success", stores the
 * payload in Then and leaves ErrorCode at zero.
 */
using Nancy;

namespace Dallanix.Logic.Service
{
    public class ServiceResponse<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int ErrorCode { get; set; }
        public T Then { get; set; }

        public ServiceResponse(T hostObject)
        {
            this.Success = true;
            this.Message = "Success";
            this.Then = hostObject;
        }
    }
}
