namespace Dallanix.Data.Models
{
    public class AutoKeyHistoryGallery
    {
    }
}
