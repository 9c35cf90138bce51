/*
 * Message kinds set as a FlowDataException's Type; names differing only by letter case, such as
 * Error and ERROR, are distinct values.
 */
namespace Dallanix.Data.Exceptions
{
    public enum MessageTypes
    {
        Alert,
        CoaAlreadyUsedInAnEntry,
        Danger,
        ERROR,
        Error,
        Info,
        MSG,
        MainScreenPopup,
        OnlyDisplay,
        Show,
        Validation,
        Void,
        Warning,
        alert,
        validateBoth,
        REQUEST_RESPONSE
    }
}
