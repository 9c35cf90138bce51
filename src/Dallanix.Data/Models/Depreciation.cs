namespace Dallanix.Data.Models
{
    public partial class Depreciation : Dallanix.Data.IDocument
    {
    }
}
