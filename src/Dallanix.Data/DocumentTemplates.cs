namespace Dallanix.Data
{
    public class DocumentTemplates
    {
    }
}
