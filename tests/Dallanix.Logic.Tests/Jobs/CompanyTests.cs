/*
 * Runs company, member, fiscal-year, outstanding-invoice, logo and user logic against the shared
 * servers fixture, resolving services from request containers that each test opens and disposes.
 * Where a test writes and then checks, the check goes through a second container, so the read does
 * not come from the writing request's objects. Tests in the servers collection share one store,
 * and the tests expect the fixture's containers to act for company 1, whose owner is user 1.
 * Changes such as the phone and fax numbers are left in place, while the fiscal-year test restores
 * calendar years in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Helpers;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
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
                // The company is loaded with its CompanyPreferences included, and that same edited
                // object is passed to UpdateCompanyInfo.
                var company = container.Resolve<IDataHandler<Company>>().Find(c => c.Id == 1, c => c.CompanyPreferences);
                company.Phone1 = "02-555-0101";
                // The local address is given as one string of three lines; the read-back expects
                // it split at the line breaks into AddressLocal, AddressLocalLine2 and
                // AddressLocalLine3.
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
        public void TwoCompaniesEachKeepTheirOwnDocumentSettings()
        {
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<IMyCompanyLogic>();
                // Companies 901 and 902 are set one after the other in the same container, so
                // reading each back with its own remarks shows the second call did not overwrite
                // the first one's setting.
                logic.SetDefaultSetting(901, "First company's remarks", null);
                logic.SetDefaultSetting(902, "Second company's remarks", null);

                Assert.Equal("First company's remarks", logic.GetCompanyGlobalSetting(901).Remarks);
                Assert.Equal("Second company's remarks", logic.GetCompanyGlobalSetting(902).Remarks);
            }
        }

        [Fact]
        public void AVatRegisteredCompanyKeepsItsVatRateWhenItsInfoIsUpdated()
        {
            using (var container = _servers.Request())
            {
                var company = container.Resolve<IDataHandler<Company>>().Find(c => c.Id == 1, c => c.CompanyPreferences);
                // Only the fax changes; the read-back checks that saving the company leaves
                // VATRate at 7.
                company.Fax = "02-555-0102";

                Assert.True(container.Resolve<IMyCompanyLogic>().UpdateCompanyInfo(company));
            }

            using (var container = _servers.Request())
            {
                Assert.Equal(7, container.Resolve<IMyCompanyLogic>().GetCompanyList(new List<long> { 1 }).Single().VATRate);
            }
        }

        [Fact]
        public void TheCurrentFiscalYearIsTheOneThePeriodSettingKeepsActive()
        {
            using (var container = _servers.Request())
            {
                var periodSettings = container.Resolve<Dallanix.Logic.GeneralLedger.PeriodSettingLogic>();
                // The year comes from today's date, so the expected end moves with the clock. For
                // a current year Y, the setting ends the fiscal year at month 3 of Y + 1 with day
                // 0, and the test expects 31 March of Y + 1 at 23:59:59, the last whole second of
                // that day.
                var year = DateTime.Today.Year;
                try
                {
                    // A year ending on the last day of March next year.
                    periodSettings.CreateUpdate(new PeriodSetting { OpeningCompanyDate = new DateTime(2000, 1, 1), FisaclYearDayEnd = 0, FisaclYearMonthEnd = 3, FisaclYearEnd = year + 1 });

                    var current = container.Resolve<Dallanix.Logic.GeneralLedger.Interfaces.IFiscalYearLogic>().GetCurrentFiscalYear();

                    Assert.Equal(new DateTime(year + 1, 3, 31, 23, 59, 59), current.EndPeriod);
                }
                finally
                {
                    // Back to calendar years for the other tests.
                    periodSettings.CreateUpdate(new PeriodSetting { OpeningCompanyDate = new DateTime(2000, 1, 1), FisaclYearDayEnd = 0, FisaclYearMonthEnd = 12, FisaclYearEnd = year });
                }
            }
        }

        [Fact]
        public void AnAddedMemberIsListedWithTheOwner()
        {
            using (var container = _servers.Request())
            {
                var members = container.Resolve<IMyCompanyMemberLogic>();
                // The member is created with only an email and names; the listing expects the
                // email as UserName and the two names joined by one space as Name.
                members.CreateUserInfo(new User { Email = "member@example.com", Firstname = "Somchai", Lastname = "Jaidee" });

                var listed = members.GetUserList();

                // User 1 is the owner the fixture provides, and it must appear beside the new
                // member.
                Assert.Contains(listed, u => u.id == 1 && u.UserName == "owner@example.com");
                Assert.Contains(listed, u => u.UserName == "member@example.com" && u.Name == "Somchai Jaidee");
            }
        }

        [Fact]
        public void RemovingAUserOfAnotherCompanyIsRefusedAndLeavesThatUserActive()
        {
            // The same user object is used in all three containers; its Id is read only after the
            // first container has saved it.
            var user = new User { UserName = "other.member@example.com", Email = "other.member@example.com", IsActive = 1 };
            using (var container = _servers.Request())
            {
                var other = new Company { NameLocal = "Other Company", IsActive = true };
                container.Resolve<IDataHandler<Company>>().Save(CreateUpdateMode.Create, new[] { other });
                container.Resolve<IDataHandler<User>>().Save(CreateUpdateMode.Create, new[] { user });
                // The CompanyUser row ties the user only to the new company, not to company 1,
                // with a package awaiting confirmation.
                container.Resolve<IDataHandler<CompanyUser>>().Save(CreateUpdateMode.Create, new[] { new CompanyUser { CompanyId = other.Id, UserId = user.Id, Permission = "1", PackageId = 1, PackageStatus = PackageStatus.WAIT_CONFIRMED } });
            }
            using (var container = _servers.Request())
            {
                // Any exception counts as a refusal; the third container then checks that the
                // stored user was not deactivated.
                Assert.ThrowsAny<Exception>(() => container.Resolve<IMyCompanyMemberLogic>().RemoveUser(user.Id));
            }
            using (var container = _servers.Request())
            {
                Assert.Equal(1, container.Resolve<IDataHandler<User>>().Find(u => u.Id == user.Id).IsActive);
            }
        }

        [Fact]
        public void TheOutstandingInvoicesOfAMonthAreListed()
        {
            using (var container = _servers.Request())
            {
                var customer = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact { ContactType = ContactTypes.Customer, NameLocal = "Outstanding Customer", CompanyTaxId = "0105500000041" });
                var logic = container.Resolve<InvoiceLogic>();
                // Builds an approved invoice of 1070 with no product lines for the customer,
                // published on the given day and due 30 days later on both the row and the body.
                Func<DateTime, DocumentModel<Invoice, MongoDocument>> invoice = day => new DocumentModel<Invoice, MongoDocument>
                {
                    Current = new Invoice { Status = InvoiceStatus.Approved, DueDate = day.AddDays(30), Value = 1070 },
                    CurrentJson = new MongoDocument { ContactId = customer.Id, PublishedOn = day, DueDate = day.AddDays(30), Total = 1070, ProductItems = new List<ProductItem>() }
                };
                var march = invoice(new DateTime(2025, 3, 10));
                var april = invoice(new DateTime(2025, 4, 2));
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, march));
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, april));

                // MonthToDate for month 3 of 2025 is queried; Result blocks on the asynchronous
                // call. The April invoice lies outside that month, so its absence shows the month
                // bounds the list.
                var listed = container.Resolve<IOutstandingDocumentLogic>().GetOutstandingInvoicesAsync(new SimpleQuery { Range = DataRange.MonthToDate, Year = 2025, Month = 3 }, CancellationToken.None).Result.List;

                Assert.Contains(listed, d => d.RecordId == march.Current.Id && d.DocumentType == DocumentTypes.Invoice);
                Assert.DoesNotContain(listed, d => d.RecordId == april.Current.Id);
            }
        }

        [Fact]
        public void ACompanyLogoIsStoredInItsThreeSizesAndDeleted()
        {
            using (var container = _servers.Request())
            {
                var files = container.Resolve<Dallanix.Logic.Interfaces.Service.IFileManagementService>();
                // The uploaded name has an upper-case extension; the test takes the stored
                // FileName from the result rather than assuming the uploaded name.
                var logo = files.UploadCompanyLogo(new[] { new Nancy.HttpFile { Name = "Logo.PNG", Value = new System.IO.MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }) } }).Single();
                // Three files are expected: the full image, the thumbnail, and a preview whose
                // path is the full path with /images/ replaced by /images/previews/.
                var stored = new[] { logo.FilePath, logo.ThumbPath, logo.FilePath.Replace("/images/", "/images/previews/") };

                Assert.EndsWith("/1/images/" + logo.FileName, logo.FilePath);
                Assert.All(stored, path => Assert.True(System.IO.File.Exists(path)));
                // Deleting by the stored file name is expected to remove all three files from
                // disk.
                files.DeleteCompanyLogo(logo.FileName);
                Assert.All(stored, path => Assert.False(System.IO.File.Exists(path)));
            }
        }

        [Fact]
        public void TheOwnerAndTwoMembersAreListedWithTheirRoles()
        {
            using (var container = _servers.Request())
            {
                // UserLogic is resolved as the concrete class. Its GetList gives role ids and
                // names: the owner is Administrator, and each user created here is Member with
                // role id 2.
                var users = container.Resolve<Dallanix.Logic.Logics.UserLogic>();
                users.CreateUserInfo(new User { Email = "somchai.role@example.com", Firstname = "Somchai", Lastname = "Jaidee" });
                users.CreateUserInfo(new User { Email = "suda.role@example.com", Firstname = "Suda", Lastname = "Rakdee" });

                var listed = users.GetList();

                Assert.Contains(listed, u => u.Id == 1 && u.Email == "owner@example.com" && u.RoleName == "Administrator");
                Assert.Contains(listed, u => u.Email == "somchai.role@example.com" && u.FirstName == "Somchai" && u.RoleId == 2 && u.RoleName == "Member");
                Assert.Contains(listed, u => u.Email == "suda.role@example.com" && u.RoleName == "Member");
            }
        }
    }
}
