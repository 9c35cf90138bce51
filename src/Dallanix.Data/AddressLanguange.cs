namespace Dallanix.Data
{
    /// <summary>
    /// Which address of a company or contact SplitAddress works on: Local and TH are the Thai
    /// address, EN the foreign one.
    /// </summary>
    public enum AddressLanguange
    {
        Local,
        TH,
        EN
    }
}
