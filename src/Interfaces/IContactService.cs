/*
 * Declares contact operations: ContactResult lists by id, query or search, ContactView and Contact
 * lookups, and create or update with an optional bank account. It also covers attachment upload,
 * delete and download, contact removal and gallery creation. Several calls come as a synchronous
 * method paired with a Task-returning twin.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Logic.Models;
using Nancy;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    public interface IContactService
    {
        ISimpleListResult<ContactResult> FindResultBy(long id);

        Task<ISimpleListResult<ContactResult>> FindResultByAsync(long id);

        /// <summary>
        /// id is nullable here, unlike in the overload that takes only an id.
        /// </summary>
        ISimpleListResult<ContactResult> FindResultBy(SimpleQuery _searchQuery, long? id);

        Task<ISimpleListResult<ContactResult>> FindResultByAsync(SimpleQuery _searchQuery, long? id);

        SimpleList<ContactView> FindBy(SimpleQuery searchQuery);

        ISimpleListResult<ContactResult> FindDeleteItemById(long id);

        Task<ISimpleListResult<ContactResult>> FindDeleteItemByIdAsync(long id);

        /// <summary>
        /// exp filters as an expression tree. navigationProperties is a params array, so none, one
        /// or many related members may be listed.
        /// </summary>
        IList<ContactView> GetList(Expression<System.Func<ContactView, bool>> exp, params Expression<System.Func<ContactView, object>>[] navigationProperties);

        ISimpleListResult<ContactResult> Search(string query, SimpleQuery option);

        Task<ISimpleListResult<ContactResult>> SearchAsync(string query, SimpleQuery option);

        Contact GetContact(long id, params Expression<System.Func<Contact, object>>[] navigationProperties);

        Contact HandleContact(string _contactName, ContactTypes _contactType, long _contactId, IMongoDocument info);

        /// <summary>
        /// contactBankAccount defaults to null and isContactCodeChanged defaults to false, so a
        /// call with only mode and contact uses both defaults.
        /// </summary>
        Contact CreateUpdate(CreateUpdateMode mode, Contact contact, ContactBankAccount contactBankAccount = null, bool isContactCodeChanged = false);

        Task<Contact> CreateUpdateAsync(CreateUpdateMode mode, Contact contact, ContactBankAccount contactBankAccount = null, bool isContactCodeChanged = false);

        Contact GetContactById(long id);

        IList<Media> UploadContactAttachment(long contactId, List<HttpFile> files);
        Task<IList<Media>> UploadContactAttachmentAsync(long contactId, List<HttpFile> files);

        bool DeleteContactAttachment(long contactId, long mediaId, string fileName);

        Task<bool> DeleteContactAttachmentAsync(long contactId, long mediaId, string fileName);

        /// <summary>
        /// The file comes back as the returned Stream, and its name comes back through the out
        /// parameter.
        /// </summary>
        Stream DowloadDocumentAttachment(long mediaId, out string filename);

        /// <summary>
        /// The Obsolete attribute has error set to true, so any call to RemoveContact fails to
        /// compile. An async method cannot have out parameters, so RemoveContactAsync returns the
        /// bool and ContactTypes together as a Tuple.
        /// </summary>
        [System.Obsolete("use RemoveContactAsync(long id, out ContactTypes type)", true)]
        bool RemoveContact(long id, out ContactTypes type);

        Task<System.Tuple<bool, ContactTypes>> RemoveContactAsync(long id);

        Gallery CreateGallery(IList<Media> _fileInfo);
    }
}
