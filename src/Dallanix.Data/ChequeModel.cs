namespace Dallanix.Data
{
    public class ChequeModel
    {
    }
}
