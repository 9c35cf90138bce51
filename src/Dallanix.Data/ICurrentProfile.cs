namespace Dallanix.Data
{
    public interface ICurrentProfile
    {
    }
}
