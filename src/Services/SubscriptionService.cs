/*
 * Declares an internal SubscriptionService class with only an empty parameterless constructor.
 */
using Dallanix.Data;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.Services
{
    class SubscriptionService
    {
        public SubscriptionService()
        {
        }
    }
}
