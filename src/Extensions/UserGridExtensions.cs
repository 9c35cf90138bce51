/*
 * Maps company memberships to member grid rows, flattening the related user and role and ordering
 * the rows by role id.
 */
using Dallanix.Data;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Dallanix.Logic.Extensions
{
    public static class UserGridExtensions
    {
        /// <summary>
        /// Convert to a Grid Record.
        /// </summary>
        /// <param name="list">List of company users</param>
        public static List<MemberResultTest> ToGridRecord(this List<CompanyUser> list)
        {
            // Each entry needs User and Role loaded and a RoleId value; RoleId.Value throws
            // InvalidOperationException when it is null. OrderBy is stable, so users sharing a
            // role keep their input order.
            var data = list.Select(s => new MemberResultTest
            {
                Id = s.UserId,
                Email = s.User.Email,
                FirstName = s.User.Firstname,
                LastName = s.User.Lastname,
                RoleId = s.RoleId.Value,
                RoleName = s.Role.Name,
                Status = s.Status,
                StatusString = s.Status.ToString(),
                EmailConfirmed = s.User.EmailConfirmed

            }).OrderBy(o => o.RoleId).ToList();

            return data;
        }
    }
}
