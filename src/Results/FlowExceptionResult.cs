/*
 * Carries a status flag, a message and the related exception object.
 */
using Dallanix.Logic.Exceptions;

namespace Dallanix.Logic.Results
{
    public class FlowExceptionResult
    {
        public bool status { get; set; }

        public string message { get; set; }

        public System.Exception exception { get; set; }

    }
}
