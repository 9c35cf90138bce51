using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    [Collection("servers")]
    public class CompanyTests
    {
        private readonly Servers _servers;

        public CompanyTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void TheCompanysUpdatedInfoIsReadBack()
        {
            using (var container = _servers.Request())
            {
                var company = container.Resolve<IDataHandler<Company>>().Find(c => c.Id == 1, c => c.CompanyPreferences);
                company.Phone1 = "02-555-0101";
                company.AddressLocal = "99 ถนนสีลม\nแขวงสุริยวงศ์\nเขตบางรัก กรุงเทพฯ";

                Assert.True(container.Resolve<IMyCompanyLogic>().UpdateCompanyInfo(company));
            }

            using (var container = _servers.Request())
            {
                var company = container.Resolve<IMyCompanyLogic>().GetCompanyList(new List<long> { 1 }).Single();

                Assert.Equal("02-555-0101", company.Phone1);
                Assert.Equal("99 ถนนสีลม", company.AddressLocal);
                Assert.Equal("แขวงสุริยวงศ์", company.AddressLocalLine2);
                Assert.Equal("เขตบางรัก กรุงเทพฯ", company.AddressLocalLine3);
            }
        }

        [Fact]
        public void AnAddedMemberIsListedWithTheOwner()
        {
            using (var container = _servers.Request())
            {
                var members = container.Resolve<IMyCompanyMemberLogic>();
                members.CreateUserInfo(new User { Email = "member@example.com", Firstname = "Somchai", Lastname = "Jaidee" });

                var listed = members.GetUserList();

                Assert.Contains(listed, u => u.id == 1 && u.UserName == "owner@example.com");
                Assert.Contains(listed, u => u.UserName == "member@example.com" && u.Name == "Somchai Jaidee");
            }
        }
    }
}
