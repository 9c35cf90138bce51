/*
 * Manages users: list them, get one by id, create, update and remove, where update returns a
 * UserResult.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System.Collections.Generic;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IUserLogic
    {
        List<UserGrid> GetUserList();

        UserResult GetUser(long userId);

        bool CreateUserInfo(User user);

        UserResult UpdateUserInfo(UserResult user);

        bool RemoveUser(long id);
    }
}
