/*
 * Integration tests for master data and stock, run against a shared Servers fixture that hands out
 * a fresh dependency container scope per Request() call. Each test resolves services from a scope
 * and checks their results: contacts, products, expense categories, inventory kept through
 * IProductInventoryLogic, the SQL stock card and stock on hand driven by purchases, galleries, and
 * invoice attachments. Where a test spans several `using` blocks, one object is carried from scope
 * to scope, so each later scope must see what an earlier one saved. Product codes and tax ids
 * differ in every test, so the rows each test creates can sit side by side in the shared data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Core.Helpers;
using Dallanix.Data.Models;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Nancy;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another and gives them a single Servers
    /// instance, so these tests never race one another on the shared data.
    /// </summary>
    [Collection("servers")]
    public class MasterDataTests
    {
        /// <summary>
        /// The fixture shared with the rest of the collection; every test opens its own container
        /// scopes from it.
        /// </summary>
        private readonly Servers _servers;

        /// <summary>
        /// xUnit supplies the collection fixture through this constructor.
        /// </summary>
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
                // The name is sent with spaces around it and no company, and the assertion below
                // expects it trimmed and set to company 1.
                var created = contacts.CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Customer,
                    NameLocal = "  Listed Customer  ",
                    CompanyTaxId = "0105500000003"
                });

                // Only the first 50 contacts are read, so the new contact is expected to fall
                // within them.
                var listed = contacts.FindBy(new SimpleQuery { CurrentPage = 1, PageSize = 50 }).Query;

                // Matching on Id, trimmed name and CompanyId together checks that the create
                // stored the normalised values, not the raw input.
                Assert.Contains(listed, c => c.Id == created.Id && c.NameLocal == "Listed Customer" && c.CompanyId == 1);
            }
        }
    

        [Fact]
        public void AContactSavedBackWithItsBankAccountTakesItsNewAccount()
        {
            // Declared outside the scopes so the created contact, with its Id, can be sent back in
            // a later request.
            Contact contact;
            using (var container = _servers.Request())
            {
                // Creates a vendor whose one bank account is numbered 111.
                contact = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact { ContactType = ContactTypes.Vendor, NameLocal = "Bank Supplier", CompanyTaxId = "0105500000004" }, new ContactBankAccount { BankId = 1, AccountNumber = "111" });
            }
            using (var container = _servers.Request())
            {
                // The contact as the client sends it back: with its accounts as listed.
                contact.ContactBankAccount = container.Resolve<Dallanix.Logic.ContactService>().GetBankAccountList(contact.Id);
                // The contact goes back carrying its listed 111 account, together with a new
                // account 222.
                container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Update, contact, new ContactBankAccount { BankId = 1, AccountNumber = "222" });
            }
            using (var container = _servers.Request())
            {
                // A third scope reads the result fresh; it expects exactly one row and that row to
                // show 222, so the update replaces the account rather than adding a second one.
                Assert.Equal("222", container.Resolve<IContactService>().FindResultBy(contact.Id).List.Single().BankAccountNumber);
            }
        }

        [Fact]
        public void ACreatedProductIsFoundById()
        {
            using (var container = _servers.Request())
            {
                var products = container.Resolve<IProductService>();
                // Add with no second argument; UnitPrice on input is read back as SellPrice and
                // ProductCode as Code.
                var created = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Service, ProductCode = "SKU-FIND", Name = "Found service", UnitPrice = 250m }, null);

                var found = products.FindResultBy(created.Id).List.Single();

                Assert.Equal("SKU-FIND", found.Code);
                Assert.Equal(250m, found.SellPrice);

                // A search over more products than a page holds counts them all.
                products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Service, ProductCode = "SKU-FIND-2", Name = "Found again" }, null);
                // PageSize 1 against two matching names ("Found service" and "Found again") checks
                // that paging cuts the list but not the count.
                var page = products.Search("Found", new SimpleQuery { CurrentPage = 1, PageSize = 1 });
                Assert.Single(page.List);
                // Total counts both matches even though the page holds one.
                Assert.Equal(2, page.Total);
            }
        }

        [Fact]
        public void AProductCodeInUseIsRefusedToAnotherProduct()
        {
            using (var container = _servers.Request())
            {
                var products = container.Resolve<IProductService>();
                // Two products with different codes; the second is later renamed onto the first
                // one's code.
                var first = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Service, ProductCode = "SKU-DUP", Name = "First" }, null);
                var second = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Service, ProductCode = "SKU-DUP-2", Name = "Second" }, null);

                // The code is padded with spaces and still refused, so the uniqueness check
                // compares it after trimming.
                Assert.Throws<FlowAdvanceException>(() => products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Service, ProductCode = " SKU-DUP ", Name = "Again" }, null));
                // Moving an existing product onto a code already in use must fail on Update as
                // well as on Add.
                second.ProductCode = "SKU-DUP";
                Assert.Throws<FlowAdvanceException>(() => products.CreateUpdate(CreateUpdateMode.Update, second, null));
                // Saving the first product again under its own code must pass, so the check does
                // not count a product against itself.
                first.Name = "First renamed";
                Assert.Equal("First renamed", products.CreateUpdate(CreateUpdateMode.Update, first, null).Name);
            }
        }

        [Fact]
        public void TheExpenseCategoriesListTheCompanysAccounts()
        {
            using (var container = _servers.Request())
            {
                // Reads the category view for the current company without any setup, so it relies
                // on data already present in the fixture.
                var categories = container.Resolve<IExpenseCategoryService>().GetBusinessCategoryView();

                // All four fields must match on one row, tying the category to the pair of account
                // codes listed for it.
                Assert.Contains(categories, c => c.SystemCode == 1012 && c.CategoryNameForeign == "Office equipment" && c.DebitCode == "12611" && c.CreditCode == "21100");
            }
        }

        [Fact]
        public void StockRemainingFollowsTheSalesOfAStockProduct()
        {
            using (var container = _servers.Request())
            {
                var products = container.Resolve<IProductService>();
                var inventory = container.Resolve<IProductInventoryLogic>();
                var product = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-STOCK", Name = "Stocked goods" }, null);
                // Opening balance of 10 units on 1 Jan 2024, before any sale.
                inventory.UpdateDeleteBroughtForward(CreateUpdateMode.Add, new StockCard { ProductId = product.Id, Date = new DateTime(2024, 1, 1), Quantity = 10, UnitPrice = 50 });

                // A sale as an invoice's save passes it: the invoice's stock lines become SellOut rows.
                var invoice = new Invoice { Id = 990001, DocumentSerial = "IV-STOCK", PublishedOn = new DateTime(2024, 2, 1) };
                // Builds a new document each call, so the old and new documents passed on update
                // are separate objects holding different quantities.
                Func<decimal, MongoDocument> sale = quantity => new MongoDocument
                {
                    ProductItems = new List<ProductItem> { new ProductItem { Id = product.Id, Name = product.Name, Type = ProductTypes.Stock, Quantity = quantity, PricePerUnit = 80 } }
                };
                // The invoice is never saved; only its Id, serial and date feed the change rows.
                // With 10 brought forward and 3 sold, 10 - 3 = 7 remains.
                inventory.CreateUpdateProductInventory(CreateUpdateMode.Create, inventory.GetInventoryChange(CreateUpdateMode.Create, invoice, DocumentTypes.Invoice, null, sale(3)).ToArray());
                Assert.Equal(7m, products.FindResultBy(product.Id).List.Single().RemainingStock);

                // Saving the invoice again replaces its rows instead of adding to them.
                inventory.CreateUpdateProductInventory(CreateUpdateMode.Update, inventory.GetInventoryChange(CreateUpdateMode.Update, invoice, DocumentTypes.Invoice, sale(3), sale(4)).ToArray());
                // 10 - 4 = 6; adding on top of the first sale would give 10 - 3 - 4 = 3 instead.
                Assert.Equal(6m, inventory.GetRemainingStock(product.Id).Single().Remaining);

                // Taking out more than is left is refused for a product that may not be oversold.
                Assert.Throws<FlowAdvanceException>(() => inventory.Adjust(new MongoProductInventory { ProductId = product.Id, Type = InventoryType.AdjustmentOut, Quantity = 7, PublishedOn = new DateTime(2024, 3, 1) }));
                // The refused adjustment leaves no trace: the balance is still 6.
                Assert.Equal(6m, inventory.GetRemainingStock(product.Id).Single().Remaining);
            }
        }

        [Fact]
        public void TheStockOnHandListNamesAProductLastMovedByAnAdjustment()
        {
            using (var container = _servers.Request())
            {
                var product = container.Resolve<IProductService>().CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-NAMED", Name = "Named stock" }, null);
                var inventory = container.Resolve<IProductInventoryLogic>();
                // Opening balance of 5 units at 10 each.
                inventory.UpdateDeleteBroughtForward(CreateUpdateMode.Add, new StockCard { ProductId = product.Id, Date = new DateTime(2024, 1, 1), Quantity = 5, UnitPrice = 10 });
                // An adjustment adds 1 unit, so this is the product's latest movement.
                inventory.Adjust(new MongoProductInventory { ProductId = product.Id, Type = InventoryType.AdjustmentIn, Quantity = 1, UnitPrice = 10, PublishedOn = new DateTime(2024, 2, 1) });

                // As of 31 Dec 2024 both movements count; page 1 of size 1000 is meant to hold
                // every listed product.
                var listed = inventory.GetRemainingStock(new DateTime(2024, 12, 31), 1, 1000).List.Single(c => c.ProductId == product.Id);

                // The row carries the product's name even though its last movement is an
                // adjustment, not a document line.
                Assert.Equal("Named stock", listed.ProductName);
                // 5 brought forward + 1 adjusted in = 6.
                Assert.Equal(6m, listed.Remaining);
            }
        }

        [Fact]
        public void AStockProductSoldAfterItsBroughtForwardCannotBeDeleted()
        {
            using (var container = _servers.Request())
            {
                var products = container.Resolve<IProductService>();
                var inventory = container.Resolve<IProductInventoryLogic>();
                var product = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-KEEP", Name = "Kept stock" }, null);
                inventory.UpdateDeleteBroughtForward(CreateUpdateMode.Add, new StockCard { ProductId = product.Id, Date = new DateTime(2024, 1, 1), Quantity = 5, UnitPrice = 10 });
                // A movement after the opening balance (5 in, then 2 out) is what blocks the
                // delete below.
                inventory.Adjust(new MongoProductInventory { ProductId = product.Id, Type = InventoryType.AdjustmentOut, Quantity = 2, PublishedOn = new DateTime(2024, 2, 1) });

                // GetAwaiter().GetResult() rethrows the task's own exception instead of wrapping
                // it in AggregateException, so Assert.Throws can match FlowAdvanceException
                // directly.
                Assert.Throws<FlowAdvanceException>(() => products.RemoveAsync(product.Id).GetAwaiter().GetResult());
            }
        }

        [Fact]
        public void ADeletedStockProductLeavesTheStockOnHandList()
        {
            using (var container = _servers.Request())
            {
                var products = container.Resolve<IProductService>();
                var inventory = container.Resolve<IProductInventoryLogic>();
                var product = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-GONE", Name = "Deleted stock" }, null);
                // 3 units at 4000 each.
                inventory.UpdateDeleteBroughtForward(CreateUpdateMode.Add, new StockCard { ProductId = product.Id, Date = new DateTime(2024, 1, 1), Quantity = 3, UnitPrice = 4000 });
                // RemainingAmount is quantity times unit price: 3 × 4000 = 12000.
                Assert.Equal(12000m, inventory.GetRemainingStock(new DateTime(2024, 12, 31), 1, 1000).List.Single(c => c.ProductId == product.Id).RemainingAmount);

                // With only an opening balance and no later movement, the delete goes through and
                // the first tuple item reports success.
                Assert.True(products.RemoveAsync(product.Id).GetAwaiter().GetResult().Item1);

                // After the delete the product no longer appears in the on-hand list at all, not
                // even with a zero row.
                Assert.DoesNotContain(inventory.GetRemainingStock(new DateTime(2024, 12, 31), 1, 1000).List, c => c.ProductId == product.Id);
            }
        }

        [Fact]
        public void APurchaseOfAStockProductIsOnHandOnTheSqlSide()
        {
            using (var container = _servers.Request())
            {
                var product = container.Resolve<IProductService>().CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-SQL", Name = "Stock bought" }, null);
                var supplier = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact { ContactType = ContactTypes.Vendor, NameLocal = "Stock Supplier", CompanyTaxId = "0105500000021" });
                // A purchase is passed as a pair: the SQL record in Current and the line items in
                // CurrentJson. The line total is 12 × 50 = 600.
                var purchase = new DocumentModel<Purchase, MongoDocument>
                {
                    Current = new Purchase { Status = PurchaseStatus.WaitingForPayment },
                    CurrentJson = new MongoDocument
                    {
                        ContactId = supplier.Id, PublishedOn = DateTime.Today, Total = 600,
                        ProductItems = new List<ProductItem> { new ProductItem { Id = product.Id, No = 1, Name = product.Name, Type = ProductTypes.Stock, Quantity = 12, PricePerUnit = 50, Total = 600 } }
                    }
                };

                // Saving the purchase through the document logic also writes the SQL stock side.
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, purchase));

                // The 12 units bought are on hand.
                Assert.Equal(12m, container.Resolve<IStockOnHandService>().FindStockOnHand(product.Id).Single().Quantity);
                var card = container.Resolve<IProductService>().GetStockCard(new List<long> { product.Id }).Single();
                Assert.Equal(InventoryType.BuyIn, card.InventoryType);
                // The purchase's Id is read only after the save, so the save sets it on the object
                // passed in, and the card row points back to it.
                Assert.Equal(purchase.Current.Id, card.DocumentId);
                // One BuyIn row of 12, and the running balance equals it.
                Assert.Equal(12m, card.Remaining);
            }
        }

        [Fact]
        public void AnOpeningInventoryIsBroughtForwardOnTheSqlStockCardBesideALaterAdjustment()
        {
            using (var container = _servers.Request())
            {
                var products = container.Resolve<IProductService>();
                var product = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-SQL-BF", Name = "Stock opened" }, null);
                // The last argument is the quantity: the first card row below ends at a balance of
                // 5.
                Assert.True(products.AddInventoryBroughtFoward(product.Id, new DateTime(2024, 1, 1), 10, 5));
                // A later adjustment of 2 takes the balance from 5 to 7.
                Assert.True(products.AddInventoryAdjustIn(product.Id, new DateTime(2024, 2, 1), 10, 2));

                var card = products.GetStockCard(new List<long> { product.Id });
                // Rows come back in date order: the opening balance on 1 Jan, then the adjustment
                // on 1 Feb.
                Assert.Equal(new[] { InventoryType.BroughtForward, InventoryType.AdjustmentIn }, card.Select(c => c.InventoryType));
                Assert.Equal(7m, card.Last().Remaining);

                // The cards of two products, asked together, keep each product's own rows and balance.
                var other = products.CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-SQL-BF-2", Name = "Stock opened too" }, null);
                // The second product's movements (15 and 20 Jan) fall between the first product's
                // two dates.
                products.AddInventoryBroughtFoward(other.Id, new DateTime(2024, 1, 15), 20, 3);
                products.AddInventoryAdjustIn(other.Id, new DateTime(2024, 1, 20), 20, 1);
                // Both products' cards are asked for in one call.
                var both = products.GetStockCard(new List<long> { product.Id, other.Id });
                // Rows are merged in date order (1 Jan, 15 Jan, 20 Jan, 1 Feb), while each balance
                // runs per product: 5 then 7 for the first product, 3 then 4 for the second.
                // AllowDelete is true here only on each product's latest row. The 0.## format
                // prints 5, not 5.00.
                Assert.Equal(new[] { $"{product.Id} 5 False", $"{other.Id} 3 False", $"{other.Id} 4 True", $"{product.Id} 7 True" }, both.Select(c => $"{c.ProductId} {c.Remaining:0.##} {c.AllowDelete}"));
            }
        }

        [Fact]
        public void EditingAndDeletingAPurchaseMoveTheSqlStockOnHand()
        {
            using (var container = _servers.Request())
            {
                var product = container.Resolve<IProductService>().CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-SQL-EDIT", Name = "Stock edited" }, null);
                var supplier = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact { ContactType = ContactTypes.Vendor, NameLocal = "Edit Supplier", CompanyTaxId = "0105500000022" });
                var logic = container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>();
                var purchase = new DocumentModel<Purchase, MongoDocument>
                {
                    Current = new Purchase { Status = PurchaseStatus.WaitingForPayment },
                    CurrentJson = new MongoDocument
                    {
                        ContactId = supplier.Id, PublishedOn = DateTime.Today, Total = 500,
                        ProductItems = new List<ProductItem> { new ProductItem { Id = product.Id, No = 1, Name = product.Name, Type = ProductTypes.Stock, Quantity = 10, PricePerUnit = 50, Total = 500 } }
                    }
                };
                // Creates the purchase with 10 units.
                logic.CreateUpdate(CreateUpdateMode.Create, purchase);

                // The same model object is edited in place, keeping the Id the create gave it.
                purchase.CurrentJson.ProductItems[0].Quantity = 6;
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Update, purchase));
                // 6, not 16: the update replaces the purchase's earlier stock rows instead of
                // adding to them.
                Assert.Equal(6m, container.Resolve<IStockOnHandService>().FindStockOnHand(product.Id).Single().Quantity);

                // The purchase held the product's only rows, so none is left on hand.
                Assert.True(logic.Delete(new List<long> { purchase.Current.Id }));
                // A row for the product is still returned, now with a quantity of 0.
                Assert.Equal(0m, container.Resolve<IStockOnHandService>().FindStockOnHand(product.Id).Single().Quantity);
                // The card holds no rows at all once the purchase is gone.
                Assert.Empty(container.Resolve<IProductService>().GetStockCard(new List<long> { product.Id }));
            }
        }

        [Fact]
        public void AGalleryMadeOnTheWebIsListedWithItsPlatform()
        {
            using (var container = _servers.Request())
            {
                // An ambient HttpContext.Current is set before the gallery logic runs.
                System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("Mozilla/5.0 (X11; Linux x86_64)"));
                // The concrete class is resolved, not an interface.
                var galleries = container.Resolve<Dallanix.Logic.Autokey.HistoryGalleryLogic>();
                // A top-level gallery saved as made on the web; no history entry is given.
                var gallery = new AutoKeyHistoryGallery { CompanyId = 1, Name = "Receipts", IsParent = true, PlatformId = Platform.Web, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now };
                // Create sets the gallery's Id on the object passed in, which the lookup below
                // matches on.
                galleries.Create(gallery);

                var listed = galleries.FindResultBy(new SimpleQuery { CurrentPage = 1, PageSize = 50 }).List.Single(g => g.Id == gallery.Id);

                Assert.Equal(Platform.Web, listed.PlatformId);
                // With no history entry given, AutoKeyHistoryId stays null in the listing.
                Assert.Null(listed.AutoKeyHistoryId);
            }
        }

        [Fact]
        public void AnImageAndAPdfUploadedToAnInvoiceAreListedDownloadedAndDeleted()
        {
            // The model lives outside every scope, so the Id set on Current by the create is still
            // there for the upload, listing and delete steps.
            var invoice = new DocumentModel<Invoice, MongoDocument> { Current = new Invoice { Status = InvoiceStatus.WaitingForPayment, DueDate = DateTime.Today } };
            var pdfBytes = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 contract");
            // Wraps raw bytes in a MemoryStream as an uploaded file under the given name.
            Func<string, byte[], HttpFile> file = (name, bytes) => new HttpFile { Name = name, Value = new System.IO.MemoryStream(bytes) };
            // Opens its own scope on every call, so each listing reads the state left by the
            // scopes before it.
            Func<Dallanix.Logic.Interfaces.Document.IDocumentResult> listed = () =>
            {
                using (var container = _servers.Request())
                {
                    // Finds the one listed document whose RecordId is this invoice.
                    return container.Resolve<InvoiceLogic>().FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }).List.Single(d => d.RecordId == invoice.Current.Id);
                }
            };
            using (var container = _servers.Request())
            {
                var customer = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact { ContactType = ContactTypes.Customer, NameLocal = "Attachment Customer", CompanyTaxId = "0105500000031" });
                // The customer must exist before the document can point to it; this invoice has no
                // line items.
                invoice.CurrentJson = new MongoDocument { ContactId = customer.Id, PublishedOn = DateTime.Today, Total = 100, ProductItems = new List<ProductItem>() };
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            IList<Media> uploaded;
            using (var container = _servers.Request())
            {
                // Uploads an image and a PDF in a single call, passing the invoice's data handler
                // so the files attach to that record.
                uploaded = container.Resolve<IDocumentAttachmentService>().UploadDocumentAttachment(invoice.Current.Id, new List<HttpFile> { file("photo.png", new byte[] { 0x89, 0x50, 0x4E, 0x47 }), file("contract.pdf", pdfBytes) }, container.Resolve<IDataHandler<Invoice>>());
            }

            var media = listed().Media;
            var pdf = media.Single(m => m.Description == "contract.pdf");
            // The listing sorts files by kind: images go under 1/documents/images, and each Path
            // ends with the stored file name held in Url.
            Assert.Contains(media, m => m.Description == "photo.png" && m.Path.EndsWith("/1/documents/images/" + m.Url));
            Assert.EndsWith("/1/documents/pdfs/" + pdf.Url, pdf.Path);
            var stored = uploaded.Single(m => m.Description == "contract.pdf").Path;
            // The Path returned by the upload is a real file under the media-test root, checked on
            // disk right after.
            Assert.EndsWith("media-test/1/documents/pdfs/" + pdf.Url, stored);
            Assert.True(System.IO.File.Exists(stored));
            using (var container = _servers.Request())
            {
                var attachments = container.Resolve<IDocumentAttachmentService>();
                string name;
                // The download returns the exact bytes uploaded and, through the out parameter,
                // the original file name.
                Assert.Equal(pdfBytes, ((System.IO.MemoryStream)attachments.DowloadDocumentAttachment(pdf.Id, out name)).ToArray());
                Assert.Equal("contract.pdf", name);
                // Deleting takes both the media Id and the stored name (Url).
                Assert.True(attachments.DeleteDocumentAttachment(pdf.Id, pdf.Url));
            }

            // The delete also removes the file from disk.
            Assert.False(System.IO.File.Exists(stored));
            // Only the image remains on the invoice.
            Assert.Equal("photo.png", Assert.Single(listed().Media).Description);
        }
    }
}
