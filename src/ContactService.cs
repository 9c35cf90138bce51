/*
 * Manages a company's contacts: it pages and looks them up, creates, updates and soft-deletes
 * them, and keeps each contact's bank accounts and attachment gallery in step. Every read and
 * write is scoped to the company in the current profile. Most operations first ask the
 * search-index handler whether to use the index (IsTakeEs); if not, they query the database views
 * directly. After a successful database write, the index copy is added, updated or deleted to
 * match. Lists go through FindBy, then bank accounts, banks and galleries are batch-loaded and
 * merged into ContactResult rows. The Async members wrap the synchronous ones in completed tasks,
 * except RemoveContactAsync, which awaits the index delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Core.Util;
using static Core.Util.FileDownloadHelper;
using static Core.Util.FileUploadHelper;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Data.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch.Models;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Nancy;
using Newtonsoft.Json.Linq;
using MongoDB.Bson;

namespace Dallanix.Logic
{
    /// <summary>
    /// Implements the contact, bank-account and tax-search interfaces over one set of injected
    /// handlers. Bank account rows store the owning contact's Id in their CompanyId column, and
    /// that link is used throughout.
    /// </summary>
    public class ContactService : IContactService, IBankAccount, IRDSearchTaxCompany
    {
        private readonly ICurrentProfile _currentProfile;

        private readonly IDataHandler<Contact> _contactHandler;

        private readonly IDataHandler<ContactView> _contactViewDataHandler;

        /// <summary>
        /// Simple handler used for paged grid queries and single lookups on the contact view. The
        /// IDataHandler variant above serves only the explicit IContactService.GetList.
        /// </summary>
        private readonly ISimpleDataHandler<ContactView> _contactViewHandler;

        private readonly IDataHandler<CompanyContacts> _companyContactHandler;

        private readonly IDataHandler<ContactBankAccount> _contactBankAccountHandler;

        private readonly IDataHandler<Bank> _bankHandler;

        protected IDataHandler<Media> _mediaHandler;

        protected IDataHandler<Gallery> _galleryHandler;

        /// <summary>
        /// Search-index handler. Its IsTakeEs result decides, call by call, whether reads come from
        /// the index or the database and whether writes are mirrored there.
        /// </summary>
        private readonly IContactESHandler<ContactESModel> _contactESHandler;

        public ContactService(
          ICurrentProfile currentProfile,
          IDataHandler<Contact> companyHandler,
          IDataHandler<ContactBankAccount> contactBankAccountHandler,
          IDataHandler<CompanyContacts> companyContactHandler,
          ISimpleDataHandler<ContactView> contactViewHandler,
          IDataHandler<ContactView> contactViewDataHandler,
          IDataHandler<Bank> bankHandler,
          IDataHandler<Media> mediaHandler,
          IDataHandler<Gallery> galleryHandler,
          IContactESHandler<ContactESModel> contactESHandler)
        {
            _currentProfile = currentProfile;
            _contactHandler = companyHandler;
            _contactBankAccountHandler = contactBankAccountHandler;
            _companyContactHandler = companyContactHandler;
            _contactViewHandler = contactViewHandler;
            _contactViewDataHandler = contactViewDataHandler;
            _bankHandler = bankHandler;
            _mediaHandler = mediaHandler;
            _galleryHandler = galleryHandler;
            _contactESHandler = contactESHandler;
        }

        public virtual Task<ISimpleListResult<ContactResult>> FindResultByAsync(long id) => Task.FromResult(FindResultBy(id));

        public virtual Task<ISimpleListResult<ContactResult>> FindResultByAsync(SimpleQuery _searchQuery, long? id) => Task.FromResult(FindResultBy(_searchQuery, id));

        public virtual ISimpleListResult<ContactResult> FindResultBy(long id)
        {
            // Fetches a single row sorted by NameLocal. With id 0 no Id filter is added, so the
            // result is the first active contact of the company in name order rather than an empty
            // list.
            var searchModel = new SimpleQuery()
            {
                CurrentPage = 1,
                PageSize = 1,
                SortBy = new List<SortOptions>()
                {
                    new SortOptions() { name = "NameLocal", sortOrder =  OrderBy.ASC }
                }
            };

            if (id != 0)
            {
                searchModel.Filter = new List<FilterOptions>
                {
                    new FilterOptions { ColumnName = "Id", ColumnValue = id.ToString(), ColumnPredicateOperator = PredicateOperator.IsEqualTo }
                };
            }

            return FindResultBy(searchModel, id);
        }

        public virtual ISimpleListResult<ContactResult> FindResultBy(SimpleQuery _searchQuery, long? id)
        {
            SimpleList<ContactResult> records = null;
            // Loads the page first, then fetches the related data for just those contacts in batch
            // queries rather than one query per row.
            var results = FindBy(_searchQuery);
            var contactIds = results.List.Select(s => s.Id).ToList();
            // Bank accounts are matched by contact id through their CompanyId column, and
            // soft-deleted accounts are left out.
            var contactBankAccounts = _contactBankAccountHandler.FindList(c => contactIds.Contains(c.CompanyId) && c.IsDelete == false).ToList();
            var banks = _bankHandler.FindList().ToList();

            var galleryIds = results.List.Where(s => s.GalleryId != null).Select(s => s.GalleryId.Value).ToList();
            // Galleries are loaded with their Media navigation so ToGridRecord can attach
            // attachment lists without further queries.
            var galleries = _galleryHandler.FindList(c => galleryIds.Contains(c.Id), c => c.Media).ToList();
            records = new SimpleList<ContactResult>()
            {
                CurrentPage = results.CurrentPage,
                Total = results.Total,
                List = results.List.ToGridRecord(contactBankAccounts, banks, galleries, _currentProfile)
            };

            return new SimpleListResult<ContactResult>
            {
                CurrentPage = records.CurrentPage,
                Total = records.Total,
                List = records.List
            };
        }

        public virtual SimpleList<ContactView> FindBy(SimpleQuery _searchQuery)
        {
            // Only active contacts owned by the current company are paged. Sorting and filtering
            // come from the SimpleQuery passed to GetList.
            var query = _contactViewHandler.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && c.IsActive == true);
            return _contactViewHandler.GetList(query, _searchQuery, _searchQuery.CurrentPage, _searchQuery.PageSize);
        }

        public virtual ContactView Find(long id)
        {
            var ids = new List<long>() { id };
            return Find(ids).FirstOrDefault();
        }

        public virtual IList<ContactView> Find(IEnumerable<long> ids)
        {
            IList<ContactView> result = new List<ContactView>();
            // The index path returns whatever the index holds for these ids. The database path
            // additionally requires the contact to be active and to belong to the current company.
            if (_contactESHandler.IsTakeEs())
            {
                result = _contactESHandler.Find(ids).ToContactView();
            }
            else
            {
                result = _contactViewHandler.FindList(c => ids.Contains(c.Id) && c.IsActive == true && c.CompanyId == _currentProfile.Company.Id);
            }

            return result;
        }

        public virtual ContactView Find(string name)
        {
            var names = new List<string>() { name };
            return Find(names).FirstOrDefault();
        }

        public virtual IList<ContactView> Find(IEnumerable<string> names)
        {
            IList<ContactView> result = new List<ContactView>();
            if (_contactESHandler.IsTakeEs())
            {
                result = _contactESHandler.Find(names).ToContactView();
            }
            else
            {
                // The database path compares the trimmed NameLocal to each given name as given, so
                // callers should pass trimmed names, and it excludes only soft-deleted rows, not
                // inactive ones.
                result = _contactViewHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && names.Contains(c.NameLocal.Trim()) && c.IsDelete == false);
            }

            return result;
        }

        public Task<ISimpleListResult<ContactResult>> FindDeleteItemByIdAsync(long id) => Task.FromResult(FindDeleteItemById(id));

        public ISimpleListResult<ContactResult> FindDeleteItemById(long id)
        {
            // Rejects ids that have no link row to the current company before anything is loaded,
            // so another company's contact cannot be read through this call.
            if (!_companyContactHandler.GetQuery(c =>
                    c.ContactId == id
                    && c.CompanyId == _currentProfile.Company.Id
                ).Any()
            )
            {
                throw new FlowAdvanceException(
                    ExceptionCode.ContactIdNotFound,
                    Data.Exceptions.MessageTypes.MSG,
                    ExceptionCode.ContactIdNotFound.ToString(),
                    null
                );
            }

            // Unlike FindBy, this lookup has no IsActive or IsDelete filter, so it returns a
            // contact even after RemoveContact has soft-deleted it.
            var contact = _contactHandler.FindList(c => c.Id == id).ToList().ToListView(_currentProfile.Company.Id);

            var contactIds = contact.Select(s => s.Id).ToList();
            var contactBankAccounts = _contactBankAccountHandler.FindList(c => contactIds.Contains(c.CompanyId) && c.IsDelete == false).ToList();
            var banks = _bankHandler.FindList().ToList();

            var galleryIds = contact.Where(s => s.GalleryId != null).Select(s => s.GalleryId.Value).ToList();
            var galleries = _galleryHandler.FindList(c => galleryIds.Contains(c.Id), c => c.Media).ToList();

            // Total is fixed at 0 and CurrentPage at 1 because this returns a single contact
            // rather than a page.
            return new SimpleListResult<ContactResult>
            {
                CurrentPage = 1,
                Total = 0,
                List = contact.ToGridRecord(contactBankAccounts, banks, galleries, _currentProfile)
            };
        }

        public Task<ISimpleListResult<ContactResult>> SearchAsync(string query, SimpleQuery option) => Task.FromResult(Search(query, option));

        public virtual ISimpleListResult<ContactResult> Search(string query, SimpleQuery option)
        {
            // A null option still yields CurrentPage 1. The index branch below, however, reads
            // option.Filter, so that branch needs both option and its Filter list to be set.
            var resultBd = new SimpleListResult<ContactResult>
            {
                CurrentPage = option?.CurrentPage ?? 1
            };

            if (_contactESHandler.IsTakeEs())
            {
                option = FilterESModel(option);
                // Turns every contact-type filter value into the enum, for example ColumnValue "2"
                // becomes (ContactTypes)2. The resulting list narrows the index search.
                var contactType = option.Filter.Where(c => c.ColumnName.ToLower().Equals("contacttype")).Select(c => (ContactTypes)Convert.ToInt16(c.ColumnValue)).ToList();
                resultBd.List = _contactESHandler.SearchContact(contactType, query).ToContactResult(_currentProfile);
                // The total is counted separately against the same query and options, so it can be
                // larger than the number of rows returned in List.
                resultBd.Total = (int)_contactESHandler.Count(query, option);
                // IsDB tells the caller which source produced the result: false for the index,
                // true for the database path.
                resultBd.IsDB = false;
            }
            else
            {
                var result = (SimpleListResult<ContactResult>)FindResultBy(option, null);
                result.IsDB = true;
                resultBd = result;
            }

            return resultBd;
        }

        public Task<IList<Media>> UploadContactAttachmentAsync(long contactId, List<HttpFile> files) => Task.FromResult(UploadContactAttachment(contactId, files));

        public virtual IList<Media> UploadContactAttachment(long contactId, List<HttpFile> files)
        {
            // Files go under "<companyId>/contacts/" with a single unnamed sub-path and no
            // thumbnail folder. DeleteContactAttachment builds the same settings so it can find
            // the file again.
            var uploadSettings = new FileUploadSettings();
            uploadSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/contacts/";
            uploadSettings.SubPaths.Add("", new UploadConfiguration());
            uploadSettings.ThumbPath = "";
            var mediaList = new List<Media>();

            foreach (HttpFile file in files)
            {
                Media mediaItem = new Media();
                // Each file is written to storage before any database work. A failure partway
                // through leaves the earlier files stored but unrecorded.
                UploadedFileInfo fileInfo = FileUploadHelper.UploadFile(file.Value, uploadSettings, file.Name);
                mediaItem.Url = fileInfo.FileName;
                mediaItem.Description = fileInfo.OriginalName;
                mediaItem.MediaType = (int)fileInfo.MediaType;
                mediaItem.CreatedOn = DateTime.Now;
                mediaItem.IsDeleted = false;
                // Path is built from the profile's media folder, the company id,
                // "/contacts/images/" and the stored file name.
                mediaItem.Path = _currentProfile.MediaFolder + _currentProfile.Company.Id.ToString() + "/contacts/images/" + fileInfo.FileName;
                mediaList.Add(mediaItem);
            }

            // With a positive contactId the media rows are saved and attached to the contact's
            // gallery. Otherwise they are only returned, unsaved, so the caller can persist them
            // later, for example through CreateGallery.
            if (contactId > 0)
            {
                SaveUploadAttachment(contactId, mediaList);
            }

            return mediaList;
        }

        public Task<bool> DeleteContactAttachmentAsync(long contactId, long mediaId, string fileName) => Task.FromResult(DeleteContactAttachment(contactId, mediaId, fileName));

        public virtual bool DeleteContactAttachment(long contactId, long mediaId, string fileName)
        {
            // A positive mediaId soft-deletes the media row of the current company. The physical
            // file is removed further down in every case, even when mediaId is 0.
            if (mediaId > 0)
            {
                Media media = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                media.IsDeleted = true;
                _mediaHandler.Save(CreateUpdateMode.Update, media);

                if (_contactESHandler.IsTakeEs() && contactId > 0)
                {
                    // Re-reads the gallery and keeps only media not flagged deleted, so the index
                    // receives the full remaining attachment list rather than just the removed
                    // item.
                    var galleryMedias = _galleryHandler
                                  .Find(c => c.Id == media.GalleryId, c => c.Media)
                                  .Media.Where(m => m.IsDeleted == false).ToList();
                    var medias = galleryMedias.ToContactESMedia();
                    _contactESHandler.UpdateMedia(contactId, medias);
                }
            }

            var uploadSettings = new FileUploadSettings();
            uploadSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/contacts/";
            uploadSettings.SubPaths.Add("", new UploadConfiguration());
            uploadSettings.ThumbPath = "";
            // Only the last path segment of fileName is used, so "a/b/report.pdf" deletes
            // "report.pdf" under the company's contacts prefix.
            FileUploadHelper.DeletFile(uploadSettings, Path.GetFileName(fileName));
            // Returns true whenever it gets this far; failures surface as exceptions, not as
            // false.
            return true;
        }

        public Stream DowloadDocumentAttachment(long mediaId, out string filename)
        {
            // The out filename stays empty and an empty stream is returned when mediaId is not
            // positive or no media of the current company has that id.
            filename = string.Empty;
            if (mediaId > 0)
            {
                Media media = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);

                if (media != null)
                {
                    // The stored Description holds the original upload name, so the download is
                    // offered under the name the user uploaded.
                    filename = media.Description;
                    FileDownloadSettings downloadSettings = new FileDownloadSettings();
                    downloadSettings.CompanyName = _currentProfile.Company.NameLocal;
                    downloadSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/contacts/";

                    return new MemoryStream(FileDownloadHelper.DownloadFileToByteArray(media.Url, downloadSettings, media.Description));
                }
            }

            return new MemoryStream();
        }

        public IList<Media> SaveUploadAttachment(long contactId, IList<Media> _fileInfo)
        {
            // A null list returns null without checking the contact. For a non-null list the
            // contact must be linked to the current company, or ContactIdNotFound is thrown.
            if (_fileInfo != null)
            {
                if (!_companyContactHandler.GetQuery(c =>
                    c.ContactId == contactId
                    && c.CompanyId == _currentProfile.Company.Id
                ).Any())
                {
                    throw new FlowAdvanceException(
                        ExceptionCode.ContactIdNotFound,
                        Data.Exceptions.MessageTypes.MSG,
                        ExceptionCode.ContactIdNotFound.ToString(),
                        null
                    );
                }

                var contact = _contactHandler.Find(c => c.Id == contactId);

                Gallery gallery = _galleryHandler.Find(c => c.Id == contact.GalleryId);

                // A contact without a gallery gets one here. The gallery is saved before its Id is
                // copied onto the contact, and the contact is then updated so later uploads reuse
                // the same gallery.
                if (gallery == null)
                {
                    gallery = new Gallery();
                    _galleryHandler.Save(CreateUpdateMode.Create, gallery);
                    contact.GalleryId = gallery.Id;
                    _contactHandler.Save(CreateUpdateMode.Update, contact);
                }

                // Stamps every media item with the gallery, current company and user, and marks it
                // visible and not deleted before one bulk insert.
                foreach (Media media in _fileInfo)
                {
                    media.IsDeleted = false;
                    media.IsDisplay = true;
                    media.GalleryId = gallery.Id;
                    media.CreatedOn = DateTime.Now;
                    media.CompanyId = _currentProfile.Company.Id;
                    media.UserId = _currentProfile.User.Id;
                }

                _mediaHandler.Save(CreateUpdateMode.Create, _fileInfo.ToArray());

                if (_contactESHandler.IsTakeEs())
                {
                    // Reloads the gallery with its media after the insert so the index gets every
                    // non-deleted attachment, including ones saved earlier.
                    gallery = _galleryHandler.Find(c => c.Id == contact.GalleryId, c => c.Media);
                    var medias = gallery.Media.Where(m => m.IsDeleted == false).ToList().ToContactESMedia();
                    _contactESHandler.UpdateMedia(contactId, medias);
                }

                return _fileInfo;
            }

            return null;
        }

        /// <summary>
        /// Creates a new gallery and attaches the given media to it, with the same stamping as
        /// SaveUploadAttachment but with no contact check. The caller must set the returned
        /// gallery's Id on a contact.
        /// </summary>
        public Gallery CreateGallery(IList<Media> _fileInfo)
        {
            Gallery gallery = new Gallery();
            _galleryHandler.Save(CreateUpdateMode.Create, gallery);

            foreach (Media media in _fileInfo)
            {
                media.IsDeleted = false;
                media.IsDisplay = true;
                media.GalleryId = gallery.Id;
                media.CreatedOn = DateTime.Now;
                media.CompanyId = _currentProfile.Company.Id;
                media.UserId = _currentProfile.User.Id;
            }

            _mediaHandler.Save(CreateUpdateMode.Create, _fileInfo.ToArray());
            return gallery;
        }

        /// <summary>
        /// Explicit interface member, reachable only through an IContactService reference. It
        /// applies no company or active filter of its own.
        /// </summary>
        IList<ContactView> IContactService.GetList(Expression<Func<ContactView, bool>> exp, params Expression<Func<ContactView, object>>[] navigationProperties)
        {
            return _contactViewDataHandler.FindList(exp, navigationProperties);
        }

        public Contact GetContact(long id, params Expression<Func<Contact, object>>[] navigationProperties)
        {
            // Returns null for inactive contacts. GetContactById below has no such filter and
            // returns inactive or deleted rows too.
            return _contactHandler.Find(c => c.Id == id && c.IsActive == true, navigationProperties);
        }

        public Contact GetContactById(long id)
        {
            return _contactHandler.Find(c => c.Id == id);
        }

        /// <summary>
        /// Has three outcomes. With a name and no id it returns an existing contact matching that
        /// name or creates one from info. With a non-zero id it loads that contact. With neither it
        /// returns null.
        /// </summary>
        public Contact HandleContact(string _contactName, ContactTypes _contactType, long _contactId, IMongoDocument info)
        {
            if (!string.IsNullOrWhiteSpace(_contactName) && _contactId == 0)
            {
                // The name is lower-cased and trimmed for matching. The database query applies the
                // same normalisation to NameLocal, so "  ACME " matches a stored "Acme".
                var _tempName = _contactName.ToLower().Trim();
                var contactTypes = new List<ContactTypes> { _contactType, ContactTypes.Customer & ContactTypes.Vendor };
                Contact contact = null;
                if (_contactESHandler.IsTakeEs())
                {
                    // On the index path a match is re-read from the database by its id and
                    // accepted only if it is not soft-deleted.
                    var contactES = _contactESHandler.Find(_tempName);
                    if (contactES != null)
                    {
                        var _id = contactES.GetId();
                        contact = _contactHandler.Find(c => c.Id == _id && c.IsDelete == false);
                    }
                }
                else
                {
                    // The database path requires the contact to be linked to the current company,
                    // have one of the listed contact types and not be soft-deleted.
                    Expression<Func<Contact, bool>> queyContact = c =>
                    c.NameLocal.Trim().ToLower() == _tempName && contactTypes.Contains(c.ContactType)
                    && c.CompanyContact.Any(cc => cc.CompanyId == _currentProfile.Company.Id)
                    && c.IsDelete == false;
                    contact = _contactHandler.Find(queyContact);
                }

                if (contact != null)
                {
                    return contact;
                }

                string branch = null;
                string branchCode = null;
                // A branch matching one of the listed head-office spellings, compared
                // case-insensitively for the English forms, stays in Branch with BranchCode left
                // null. Any other value moves to BranchCode and Branch becomes empty. For example
                // "Head Office" keeps Branch "Head Office", while "00002" gives BranchCode "00002"
                // and Branch "".
                if (!string.IsNullOrWhiteSpace(info.ContactBranch))
                {
                    branch = info.ContactBranch.Trim();
                    if (branch != "สำนักงานใหญ่"
                        && branch.ToLower() != "main branch"
                        && branch.ToLower() != "mainbranch"
                        && branch.ToLower() != "head office"
                        && branch.ToLower() != "headoffice"
                        && branch.ToLower() != "headquarter"
                        && branch.ToLower() != "head quarter"
                    )
                    {
                        branchCode = branch;
                        branch = string.Empty;
                    }
                }
                int creditDays = 0;
                // Only a MongoDocument carries credit days; any other IMongoDocument gives the new
                // contact 0.
                if(info is MongoDocument)
                {               
                    creditDays = ((MongoDocument)info).CreditDays;
                }
                // info is read for every field here, so this path requires a non-null info. A
                // ContactGroup of None is stored as Others.
                var newContact = new Contact()
                {
                    NameLocal = _contactName.Trim(),
                    AddressLocal = info.ContactAddress?.Trim(),
                    AddressLocalLine2 = info.ContactAddressLine2?.Trim(),
                    AddressLocalLine3 = info.ContactAddressLine3?.Trim(),
                    ContactCode = info.ContactCode,
                    Branch = branch,
                    BranchCode = branchCode,
                    CompanyTaxId = info.ContactTaxId,
                    VATRate = 0,
                    ContactPerson = info.ContactPerson,
                    Email = info.ContactEmail?.Trim(),
                    Fax = info.ContactFax,
                    Phone2 = info.ContactNumber,
                    Phone3 = null,
                    ContactType = _contactType,
                    CreatedOn = DateTime.Now,
                    ModifiedOn = DateTime.Now,
                    IsActive = true,
                    IsDelete = false,
                    ShippingAddress = info.ContactShippingAddress,
                    Phone1 = info.ContactNumberOffice,
                    ContactGroup = info.ContactGroup == ContactGroups.None ? ContactGroups.Others : info.ContactGroup,
                    DefaultCreditDays = creditDays,
                    ZipCode = info.ContactZipCode
                };

                // Creation goes through CreateUpdate, so the contact-code duplicate check, the
                // company link and index mirroring all apply.
                var _contact = CreateUpdate(CreateUpdateMode.Create, newContact);

                return _contact;
            }
            else if (_contactId != 0)
            {
                return _contactHandler.Find(c => c.Id == _contactId);
            }

            return null;
        }

        public Task<Contact> CreateUpdateAsync(CreateUpdateMode mode, Contact contact, ContactBankAccount contactBankAccount = null, bool isContactCodeChanged = false) =>
            Task.FromResult(CreateUpdate(mode, contact, contactBankAccount, isContactCodeChanged));

        public Contact CreateUpdate(CreateUpdateMode mode, Contact contact, ContactBankAccount contactBankAccount = null, bool isContactCodeChanged = false)
        {
            if (string.IsNullOrEmpty(contact.AddressLocalLine2) && string.IsNullOrEmpty(contact.AddressLocalLine3))
            {
                contact.SplitAddress(AddressLanguange.Local);
            }

            contact.ModifiedOn = DateTime.Now;
            contact.NameLocal = !string.IsNullOrWhiteSpace(contact.NameLocal) ? contact.NameLocal.Trim() : string.Empty;

            // Runs before any save, so a duplicate contact code aborts the call with nothing
            // written.
            CheckDataDuplicate(mode, contact, isContactCodeChanged);

            switch (mode)
            {
                case CreateUpdateMode.Create:
                    if (string.IsNullOrEmpty(contact.AddressLocalLine2) && string.IsNullOrEmpty(contact.AddressLocalLine3))
                    {
                        contact.SplitAddress(AddressLanguange.Local);
                    }
                    contact.LogoImage = "placeholder";
                    contact.IsActive = true;
                    contact.CreatedOn = DateTime.Now;
                    contact.IsDelete = false;
                    contact.IsDefault = false;
                    contact.ModifiedBy = _currentProfile.User.Id;
                    // The new contact gets exactly one link row to the current company. The
                    // ownership checks elsewhere in this class query that link.
                    contact.CompanyContact = new List<CompanyContacts>();
                    contact.CompanyContact.Add(new CompanyContacts()
                    {
                        ContactId = contact.Id,
                        CompanyId = _currentProfile.Company.Id
                    });
                    break;
                case CreateUpdateMode.Update:
                    // Updating always sets IsActive and clears IsDelete, so saving a soft-deleted
                    // contact through Update restores it.
                    contact.IsActive = true;
                    contact.IsDelete = false;
                    contact.ModifiedBy = _currentProfile.User.Id;
                    break;
            }

            var rowAffected = _contactHandler.Save(mode, contact);

            // A save that affects no rows throws, and the bank account and index steps below are
            // then skipped.
            if (rowAffected == 0)
            {
                throw new Exception("Cannot create/update contact");
            }

            switch (mode)
            {
                case CreateUpdateMode.Create:
                    // On create, a supplied account is tied to the contact through CompanyId, gets
                    // an empty AccountName, Savings when its type is None, and an empty string for
                    // a null AccountNumber.
                    if (contactBankAccount != null)
                    {
                        contact.ContactBankAccount = new List<ContactBankAccount>();
                        contactBankAccount.CreatedOn = DateTime.Now;
                        contactBankAccount.ModifiedOn = DateTime.Now;
                        contactBankAccount.CompanyId = contact.Id;
                        contactBankAccount.AccountName = string.Empty;

                        if (contactBankAccount.AccountType == Data.Model.BankAccountType.None)
                        {
                            contactBankAccount.AccountType = Data.Model.BankAccountType.Savings;
                        }

                        contactBankAccount.AccountNumber = contactBankAccount.AccountNumber == null ? string.Empty : contactBankAccount.AccountNumber;

                        contact.ContactBankAccount.Add(contactBankAccount);
                        _contactBankAccountHandler.Save(CreateUpdateMode.Create, contactBankAccount);
                    }
                    break;
                case CreateUpdateMode.Update:
                    // Update reads the accounts already loaded on the passed contact, so the
                    // caller must supply the contact with its ContactBankAccount collection
                    // populated.
                    var currentBankAccount = contact.ContactBankAccount.Where(c => c.CompanyId == contact.Id).ToList();

                    // No account passed while accounts exist means the contact's accounts are
                    // cleared: each one is soft-deleted, none is removed.
                    if (contactBankAccount == null && currentBankAccount.Count() > 0)
                    {
                        currentBankAccount.ToList().ForEach(a =>
                        {
                            a.IsDelete = true;
                            a.ModifiedOn = DateTime.Now;
                        });
                        _contactBankAccountHandler.Save(CreateUpdateMode.Update, currentBankAccount.ToArray());
                    }
                    else
                    {
                        // Reconciles the passed account with the loaded ones. Example with active
                        // A (bank 1, "111") and deleted B (bank 2, "222"): passing bank 2 "222"
                        // revives B and soft-deletes A; passing bank 1 "111" only updates A's
                        // branch and type; passing bank 3 "333" soft-deletes A and inserts a new
                        // row. When no account is passed and none are loaded, the list is empty
                        // and no branch below applies.
                        ContactBankAccount inActiveBankAccount = currentBankAccount.Where(c => c.IsDelete == true && c.BankId == contactBankAccount.BankId && c.AccountNumber == contactBankAccount.AccountNumber).FirstOrDefault();
                        ContactBankAccount activeBankAccount = currentBankAccount.Where(c => c.IsDelete == false).FirstOrDefault();
                        if (contactBankAccount != null && inActiveBankAccount != null)
                        {
                            inActiveBankAccount.IsDelete = false;
                            inActiveBankAccount.AccountNumber = contactBankAccount.AccountNumber;
                            inActiveBankAccount.Branch = contactBankAccount.Branch;
                            inActiveBankAccount.AccountType = contactBankAccount.AccountType;
                            inActiveBankAccount.ModifiedOn = DateTime.Now;
                            _contactBankAccountHandler.Save(CreateUpdateMode.Update, inActiveBankAccount);

                            // Soft-deletes every other loaded account whose bank or number differs
                            // from the revived one, leaving it the only live account, then saves
                            // the whole loaded set.
                            currentBankAccount.Where(c => c.BankId != inActiveBankAccount.BankId || c.AccountNumber != inActiveBankAccount.AccountNumber).ToList()
                                .ForEach(a =>
                                {
                                    a.IsDelete = true;
                                    a.ModifiedOn = DateTime.Now;
                                });
                            _contactBankAccountHandler.Save(CreateUpdateMode.Update, currentBankAccount.ToArray());
                        }
                        else if (contactBankAccount != null && activeBankAccount != null && activeBankAccount.BankId == contactBankAccount.BankId && activeBankAccount.AccountNumber == contactBankAccount.AccountNumber)
                        {
                            activeBankAccount.Branch = contactBankAccount.Branch;
                            activeBankAccount.AccountType = contactBankAccount.AccountType;
                            activeBankAccount.ModifiedOn = DateTime.Now;
                            _contactBankAccountHandler.Save(CreateUpdateMode.Update, activeBankAccount);
                        }
                        else if (
                            contactBankAccount != null && activeBankAccount != null &&
                            (activeBankAccount.BankId != contactBankAccount.BankId || activeBankAccount.AccountNumber != contactBankAccount.AccountNumber)
                            )
                        {
                            activeBankAccount.IsDelete = true;
                            activeBankAccount.ModifiedOn = DateTime.Now;
                            _contactBankAccountHandler.Save(CreateUpdateMode.Update, activeBankAccount);

                            contactBankAccount.CompanyId = contact.Id;
                            contactBankAccount.ModifiedOn = DateTime.Now;
                            contactBankAccount.CreatedOn = DateTime.Now;
                            contactBankAccount.AccountName = string.Empty;
                            contactBankAccount.AccountNumber = contactBankAccount.AccountNumber == null ? string.Empty : contactBankAccount.AccountNumber;
                            _contactBankAccountHandler.Save(CreateUpdateMode.Create, contactBankAccount);
                        }
                        else if (contactBankAccount != null && activeBankAccount == null)
                        {
                            contactBankAccount.CompanyId = contact.Id;
                            contactBankAccount.ModifiedOn = DateTime.Now;
                            contactBankAccount.CreatedOn = DateTime.Now;
                            contactBankAccount.AccountName = string.Empty;
                            contactBankAccount.AccountNumber = contactBankAccount.AccountNumber == null ? string.Empty : contactBankAccount.AccountNumber;
                            _contactBankAccountHandler.Save(CreateUpdateMode.Create, contactBankAccount);
                        }
                    }
                    break;
            }
            // Index mirroring uses the passed account and its bank, plus the contact's gallery
            // with media, to build the index document. The database write has already succeeded at
            // this point.
            if (rowAffected > 0 && _contactESHandler.IsTakeEs())
            {
                var bank = contactBankAccount == null ? null : FindBank(contactBankAccount.BankId);
                var gallery = _galleryHandler.Find(c => c.Id == contact.GalleryId, c => c.Media);
                var contactEs = contact.ToContactESModel(contactBankAccount, bank, gallery, _currentProfile.Company.Id);
                switch (mode)
                {
                    case CreateUpdateMode.Create:
                        _contactESHandler.Add(contactEs);
                        break;
                    case CreateUpdateMode.Update:
                        _contactESHandler.Update(contactEs);
                        break;
                }
            }

            return contact;
        }

        protected virtual void CheckDataDuplicate(CreateUpdateMode mode, Contact contact, bool isContactCodeChanged)
        {
            if (!string.IsNullOrWhiteSpace(contact.ContactCode))
            {
                // The code is checked on every create, but on update only when the caller reports
                // it changed. An unchanged code is never re-validated.
                if ((mode == CreateUpdateMode.Update && isContactCodeChanged) || (mode == CreateUpdateMode.Create))
                {
                    var _tempCode = contact.ContactCode.Trim();
                    var codeCheck = FindContactCode(_tempCode);
                    if (codeCheck != null && mode == CreateUpdateMode.Create)
                    {
                        // On create, any existing contact with the trimmed code is a duplicate. On
                        // update, a match counts only when it belongs to a different contact, so a
                        // contact may keep its own code. For example, updating contact 5 to code
                        // "C01" throws only if "C01" is held by a contact other than 5.
                        throw new Exception("ERROR.CONTACT_CODE_DUPLICATE");
                    }
                    else if (codeCheck != null && mode == CreateUpdateMode.Update && codeCheck.Id != contact.Id)
                    {
                        throw new Exception("ERROR.CONTACT_CODE_DUPLICATE");
                    }
                }
            }
        }

        protected virtual ContactView FindContactCode(string contactCode)
        {
            if (_contactESHandler.IsTakeEs())
            {
                return _contactESHandler.FindCode(contactCode).ToContactView();
            }
            // The database lookup compares the code exactly, within the current company, and
            // ignores soft-deleted contacts, so a deleted contact's code can be reused.
            return _contactViewHandler.Find(c => c.ContactCode.Equals(contactCode) && c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false);
        }

        public bool RemoveContact(long id, out ContactTypes type)
        {
            // Blocks on the asynchronous removal and splits its tuple into the return value and
            // the out type.
            var result = RemoveContactAsync(id).GetAwaiter().GetResult();
            type = result.Item2;
            return result.Item1;
        }

        public async Task<Tuple<bool, ContactTypes>> RemoveContactAsync(long id)
        {
            // Requires a link to the current company first. A contact that is linked but already
            // soft-deleted fails the second lookup and gets the same ContactIdNotFound error.
            if (!_companyContactHandler.GetQuery(c =>
                    c.ContactId == id
                    && c.CompanyId == _currentProfile.Company.Id
                ).Any()
            )
            {
                throw new FlowAdvanceException(
                    ExceptionCode.ContactIdNotFound,
                    Data.Exceptions.MessageTypes.MSG,
                    ExceptionCode.ContactIdNotFound.ToString(),
                    null
                );
            }

            var contact = _contactHandler.GetQuery(c => c.Id == id && c.IsDelete == false).FirstOrDefault();

            if (contact == null)
            {
                throw new FlowAdvanceException(
                    ExceptionCode.ContactIdNotFound,
                    Data.Exceptions.MessageTypes.MSG,
                    ExceptionCode.ContactIdNotFound.ToString(),
                    null
                );
            }

            // Removal is a soft delete: the row stays, flagged inactive and deleted, with the
            // modifying user recorded.
            contact.IsActive = false;
            contact.IsDelete = true;
            contact.ModifiedOn = DateTime.Now;
            contact.ModifiedBy = _currentProfile.User.Id;
            var type = contact.ContactType;
            var rowAffected = _contactHandler.Save(CreateUpdateMode.Update, contact);

            // The index entry is removed only when the database update affected a row, keeping the
            // two sources aligned.
            if (rowAffected > 0 && _contactESHandler.IsTakeEs())
            {
                await _contactESHandler.DeleteAsync(id);
            }
            // Returns whether the row was saved together with the contact's type as read before
            // the save.
            return new Tuple<bool, ContactTypes>((rowAffected > 0), type);
        }

        private List<Bank> FindBank() => _bankHandler.FindList().ToList();

        private Bank FindBank(long id) => _bankHandler.Find(f => f.Id == id);

        private List<ContactBankAccount> FindContactBankAccount(IEnumerable<ContactView> contact)
        {
            var contactIds = contact.Select(s => s.Id).ToList();
            return _contactBankAccountHandler.FindList(c => contactIds.Contains(c.CompanyId) && c.IsDelete == false).ToList();
        }

        public List<ContactBankAccount> GetBankAccountList(long companyId)
        {
            // The id is compared with the account's CompanyId, which holds the contact's id, and
            // soft-deleted accounts are included.
            return _contactBankAccountHandler.FindList(c => c.CompanyId == companyId).ToList();
        }

        public bool CreateBankAccount(ContactBankAccount contactBankAccount)
        {
            // The duplicate check covers soft-deleted rows too, so re-adding a flagged-deleted
            // account with the same bank, number and owner throws AccountAlreadyExist.
            if (_contactBankAccountHandler.FindList(c => c.AccountNumber == contactBankAccount.AccountNumber && c.CompanyId == contactBankAccount.CompanyId && c.BankId == contactBankAccount.BankId).Count() > 0) // CompanyId is contactId
            {
                throw new Data.Exceptions.FlowDataException(Data.Exceptions.BankExceptionCode.AccountAlreadyExist);
            }
            // When no owner id is set, the current company's Id is stored in CompanyId.
            if (contactBankAccount.CompanyId == 0)
            {
                contactBankAccount.CompanyId = _currentProfile.Company.Id;
            }
            contactBankAccount.CreatedOn = DateTime.Now;
            contactBankAccount.ModifiedOn = DateTime.Now;
            return _contactBankAccountHandler.Save(CreateUpdateMode.Create, contactBankAccount) > 0;
        }

        public bool UpdateBankAccount(ContactBankAccount contactBankAccount)
        {
            contactBankAccount.ModifiedOn = DateTime.Now;
            return _contactBankAccountHandler.Save(CreateUpdateMode.Update, contactBankAccount) > 0;
        }

        public bool RemoveBankAccount(ContactBankAccount contactBankAccount)
        {
            // Removes the row through the handler's Delete, unlike CreateUpdate, which only flags
            // accounts with IsDelete.
            return _contactBankAccountHandler.Delete(contactBankAccount) > 0;
        }

        public List<BsonDocument> RDSearchTaxCompany(string value, TaxSearchTypes TaxSearchType)
        {
            return new List<BsonDocument>();
        }

        private SimpleQuery FilterESModel(SimpleQuery simpleQuery)
        {
            // Rewrites any filter column named contacttype, in any letter case, to lowercase in
            // place, so "ContactType" becomes "contacttype". The caller's query object is changed
            // as well as returned.
            simpleQuery.Filter.Where(c => c.ColumnName.ToLower().Equals("contacttype")).ToList().ForEach(f => f.ColumnName = "contacttype");
            return simpleQuery;
        }
    }
}
