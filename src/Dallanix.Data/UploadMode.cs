namespace Dallanix.Data
{
    /// <summary>
    /// How an image upload call treats the file name it is given (set or clear).
    /// </summary>
    public enum UploadMode
    {
    }
}
