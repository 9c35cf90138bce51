namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes (keys of the system chart of accounts map).
    /// </summary>
    public enum EnumWellknownСhartOfAccount
    {
        WT111 = 111,
        WT114 = 114,
        WT124 = 124,
        WT125 = 125,
        WT156 = 156
    }
}
