namespace Dallanix.Data
{
    public class UploadMode
    {
    }
}
