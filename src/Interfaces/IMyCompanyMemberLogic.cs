/*
 * Extends IUserLogic with a role change by user and role id, and with signature and rubber stamp
 * uploads passed as strings.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IMyCompanyMemberLogic : IUserLogic
    {
        bool _updateUserRole(long userId, long roleId);
        bool UploadUserSignature(string signature);
        bool UploadUserRubberStamp(string rubberStamp);
    }
}
