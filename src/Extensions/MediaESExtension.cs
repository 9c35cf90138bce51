/*
 * Converts media records to and from search-index models. The index side keeps only Id,
 * Description and Url. The reverse direction rebuilds storage fields from the current profile and
 * a gallery id.
 */
using Dallanix.Data;
using Dallanix.Elasticsearch.Models;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix.Logic.Extensions
{
    public static class MediaESExtension
    {
        #region To Elastic Search

        public static MediaESModel ToContactESMedia(this Media media)
        {
            return new MediaESModel
            {
                Id = media.Id,
                Description = media.Description,
                Url = media.Url
            };
        }
        public static List<MediaESModel> ToContactESMedia(this List<Media> medias)
        {
            return medias.Select(m => ToContactESMedia(m)).ToList();
        }
        #endregion

        #region To Media
        /// <summary>
        /// Path is MediaFolder, then the company id, then "/contacts/images/", then Url. IsDisplay
        /// is always true, and the id is narrowed to int by a cast.
        /// </summary>
        public static Media ToContactMedia(this MediaESModel media, ICurrentProfile currentProfile, long galleryId)
        {
            return new Media
            {
                CompanyId = currentProfile.Company.Id,
                Description = media.Description,
                GalleryId = galleryId,
                Id = (int)media.Id,
                IsDisplay = true,
                Path = $"{currentProfile.MediaFolder}{currentProfile.Company.Id}/contacts/images/{media.Url}",
                Url = media.Url,
                UserId = currentProfile.User.Id
            };
        }

        public static List<Media> ToContactMedia(this List<MediaESModel> medias, ICurrentProfile currentProfile, long galleryId)
        {
            // A null list yields null rather than an empty list; the list conversion in the other
            // direction has no such check.
            if (medias == null)
            {
                return null;
            }
            return medias.Select(m => ToContactMedia(m, currentProfile, galleryId)).ToList();
        }
        #endregion
    }
}
