/*
 * Checks that a company member whose permission string has ViewAllDocument switched off does not
 * see a quotation created by the company's owner. The clerk user and its company membership are
 * saved in one request, the owner creates the quotation in a second, and then the quotation list
 * is read first as the clerk and then as the owner. The owner's listing shows that the quotation
 * does appear, so its absence from the clerk's list comes from the permission and not from the
 * query.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Xunit;

namespace Dallanix.Logic.Tests
{
    [Collection("servers")]
    public class ProfileTests
    {
        private readonly Servers _servers;

        public ProfileTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void AMemberWhoMayViewOnlyOwnDocumentsDoesNotSeeOthersQuotations()
        {
            // Every permission but ViewAllDocument: the profile reads one character per module.
            var permission = new string('1', 100).ToCharArray();
            // The enum's integer value is used as the index into the string; a value of 100 or
            // more would fall outside it and throw.
            permission[(int)ModulePermissionAdvance.ViewAllDocument] = '0';
            using (var container = _servers.Request())
            {
                var user = new User { UserName = "clerk@example.com", Email = "clerk@example.com", IsActive = 1 };
                container.Resolve<IDataHandler<User>>().Save(CreateUpdateMode.Create, new[] { user });
                // The membership row uses user.Id, which the Save call above is expected to have
                // filled in.
                container.Resolve<IDataHandler<CompanyUser>>().Save(CreateUpdateMode.Create, new[]
                {
                    new CompanyUser { CompanyId = 1, UserId = user.Id, Permission = new string(permission), PackageId = 1, PackageStatus = PackageStatus.WAIT_CONFIRMED }
                });
            }
            long ownersQuotation;
            using (var container = _servers.Request())
            {
                // The quotation has one product item of 100, and its date is today.
                var quotation = new DocumentModel<Quotation, MongoDocument>
                {
                    Current = new Quotation(),
                    CurrentJson = new MongoDocument
                    {
                        PublishedOn = DateTime.Today,
                        ProductItems = new List<ProductItem>
                        {
                            new ProductItem { Name = "Consulting", Quantity = 1, PricePerUnit = 100, Total = 100 }
                        }
                    }
                };
                container.Resolve<QuotationLogic>().CreateUpdate(CreateUpdateMode.Create, quotation);
                // Current.Id is read after CreateUpdate, which is expected to set the new
                // quotation's id.
                ownersQuotation = quotation.Current.Id;
            }

            // Request with the clerk's user name builds the container for that user in company 1.
            using (var container = _servers.Request("clerk@example.com"))
            {
                // A page size of 100 on the first page is meant to cover every quotation in the
                // test database, so the owner's quotation is missing only if it was filtered out.
                var listed = container.Resolve<QuotationLogic>().FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }).List;

                Assert.DoesNotContain(listed, d => d.RecordId == ownersQuotation);
            }
            using (var container = _servers.Request())
            {
                var listed = container.Resolve<QuotationLogic>().FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }).List;

                Assert.Contains(listed, d => d.RecordId == ownersQuotation);
            }
        }
    }
}
