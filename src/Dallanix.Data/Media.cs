using System;

namespace Dallanix.Data
{
    public partial class Media
    {
        public int Id { get; set; }
        public long GalleryId { get; set; }
        public long CompanyId { get; set; }
        public long UserId { get; set; }
        public string Url { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public int MediaType { get; set; }
        public int? OrderNumber { get; set; }
        public bool IsDisplay { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedOn { get; set; }

        // Not written out with the media (the gallery lists it): a listed document's attachments
        // are sent to the client and the websocket queue without looping back.
        [Newtonsoft.Json.JsonIgnore]
        public virtual Gallery Gallery { get; set; }
    }
}
