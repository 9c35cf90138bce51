using System.Linq;
using Dallanix.Data;
using Core.Helpers;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    [Collection("servers")]
    public class MasterDataTests
    {
        private readonly Servers _servers;

        public MasterDataTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void AContactCreatedForTheCompanyIsListed()
        {
            using (var container = _servers.Request())
            {
                var contacts = container.Resolve<IContactService>();
                var created = contacts.CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Customer,
                    NameLocal = "  Listed Customer  ",
                    CompanyTaxId = "0105500000003"
                });

                var listed = contacts.FindBy(new SimpleQuery { CurrentPage = 1, PageSize = 50 }).Query;

                Assert.Contains(listed, c => c.Id == created.Id && c.NameLocal == "Listed Customer" && c.CompanyId == 1);
            }
        }
    }
}
