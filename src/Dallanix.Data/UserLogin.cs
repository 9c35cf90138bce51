/*
 * This part of the partial class holds only the UserId.
 */
namespace Dallanix.Data
{
    public partial class UserLogin
    {
        public long UserId { get; set; }
    }
}
