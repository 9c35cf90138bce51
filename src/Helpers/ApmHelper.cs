using Elastic.Apm;
using Elastic.Apm.Api;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Spans around logic calls. A span is only started when the APM agent has been set up by the host and a
    /// transaction is active; otherwise GetSpan returns null and StopSpan does nothing, so the agent is never
    /// started (and no APM server is contacted) from here.
    /// </summary>
    public static class ApmHelper
    {
        public static ISpan GetSpan(string name)
        {
            if (!Agent.IsConfigured)
            {
                return null;
            }

            IExecutionSegment parent = Agent.Tracer.CurrentSpan;
            if (parent == null)
            {
                parent = Agent.Tracer.CurrentTransaction;
            }

            if (parent == null)
            {
                return null;
            }

            return parent.StartSpan(name, ApiConstants.TypeApp);
        }

        public static void StopSpan(ISpan span)
        {
            if (span != null)
            {
                span.End();
            }
        }
    }
}
