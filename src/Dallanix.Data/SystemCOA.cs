namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes of banking channel folders.
    /// </summary>
    public enum SystemCOA
    {
        PettyCash = 156
    }
}
