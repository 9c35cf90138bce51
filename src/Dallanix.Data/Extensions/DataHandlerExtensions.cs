namespace Dallanix.Data.Extensions
{
    public static class DataHandlerExtensions
    {
        /// <summary>
        /// The handler to read the profile's data with. There is one database for every company
        /// here, so it is the handler itself.
        /// </summary>
        public static IDataHandler<T> ReplaceStudyMode<T>(this IDataHandler<T> handler, ICurrentProfile currentProfile) where T : class
        {
            return handler;
        }
    }
}
