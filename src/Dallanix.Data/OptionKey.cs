namespace Dallanix.Data
{
    /// <summary>What the value of a websocket message names: the clients it goes to.</summary>
    public enum OptionKey
    {
        Company,
        CompanyId
    }
}
