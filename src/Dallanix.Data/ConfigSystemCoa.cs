namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes of the parent folders of bank accounts, one per account type.
    /// </summary>
    public enum ConfigSystemCoa
    {
        BankAccountCurrent = 111,
        BankAccountSaving = 112,
        BankAccountFixed = 144
    }
}
