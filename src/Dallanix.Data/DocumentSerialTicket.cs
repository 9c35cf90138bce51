namespace Dallanix.Data
{
    public class DocumentSerialTicket
    {
    }
}
