/*
 * Keeps uploaded files on disk under one media folder. A file's type folder depends only on its
 * extension, and each upload is written once for every sub path key in the settings. Files can be
 * written directly from a stream, or copied from a per-prefix temp folder that ClearTempFiles
 * later removes as a whole. Deletion works either by settings and file name, or by a path relative
 * to the application root.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Dallanix.Data;

namespace Core.Util
{
    /// <summary>
    /// Stores uploaded files on disk under the media folder (setting "MediaFolder"), as
    /// {PathPrefix}{type folder}{sub path}{file name}, e.g. "42/images/thumbs/a.png".
    /// </summary>
    public static class FileUploadHelper
    {
        /// <summary>
        /// Describes a stored file. FilePath and ThumbPath are relative to MediaFolder.
        /// </summary>
        public class UploadedFileInfo
        {
            public string FileName { get; set; }
            public string OriginalName { get; set; }
            public MediaTypes MediaType { get; set; }
            public string FilePath { get; set; }
            public string ThumbPath { get; set; }
        }

        /// <summary>
        /// Only the keys of SubPaths are read in this class; the values are not consulted here.
        /// </summary>
        public class UploadConfiguration
        {
            public Point Point { get; set; }
            public int Compression { get; set; }
        }

        public class FileUploadSettings
        {
            public FileUploadSettings()
            {
                // Starts empty, not null, so the loops over SubPaths.Keys write nothing instead of
                // throwing when no sub paths are set.
                SubPaths = new Dictionary<string, UploadConfiguration>();
            }

            public string PathPrefix { get; set; }
            public Dictionary<string, UploadConfiguration> SubPaths { get; set; }
            public string ThumbPath { get; set; }
        }

        /// <summary>The media folder on disk, ending with a separator.</summary>
        public static string MediaFolder
        {
            get
            {
                // An unset or empty setting falls back to the "Media" folder.
                var folder = ConfigurationManager.GetAppSetting("MediaFolder");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = "Media";
                }
                // A relative setting is resolved against the application base directory, while an
                // absolute one is kept as given.
                folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, folder));
                // A trailing "/" is added so that callers can append parts by plain concatenation.
                return folder.EndsWith("/") ? folder : folder + "/";
            }
        }

        /// <summary>
        /// The match is case-insensitive because of ToLowerInvariant. A null name, a missing
        /// extension, or any extension not listed is treated as Image.
        /// </summary>
        public static MediaTypes getMediaType(string fileName)
        {
            switch (Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant())
            {
                case ".pdf":
                    return MediaTypes.PDF;
                case ".xls":
                case ".xlsx":
                case ".csv":
                    return MediaTypes.Excel;
                case ".ppt":
                case ".pptx":
                    return MediaTypes.PowerPoint;
                case ".doc":
                case ".docx":
                    return MediaTypes.Word;
                default:
                    return MediaTypes.Image;
            }
        }

        /// <summary>
        /// Each folder ends with "/", so the parts can be joined by concatenation.
        /// </summary>
        internal static string GetTypeFolder(MediaTypes mediaType)
        {
            switch (mediaType)
            {
                case MediaTypes.PDF:
                    return "pdfs/";
                case MediaTypes.Excel:
                    return "excels/";
                case MediaTypes.PowerPoint:
                    return "pptxs/";
                case MediaTypes.Word:
                    return "docs/";
                default:
                    return "images/";
            }
        }

        /// <summary>Saves the stream under a new unique name in every sub path of the settings.</summary>
        public static UploadedFileInfo UploadFile(Stream stream, FileUploadSettings settings, string originalName)
        {
            var mediaType = getMediaType(originalName);
            // The new name is a 32-hex-digit GUID plus the lowercased original extension; with no
            // original name, it has no extension and counts as an image.
            var fileName = Guid.NewGuid().ToString("N") + Path.GetExtension(originalName ?? string.Empty).ToLowerInvariant();
            byte[] content;
            // The stream is read once, from its current position, into memory, so the same bytes
            // can be written to every sub path.
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                content = buffer.ToArray();
            }
            // With no sub paths, nothing is written to disk, yet the returned info still describes
            // the file.
            foreach (var subPath in settings.SubPaths.Keys)
            {
                var target = GetFullPath(settings.PathPrefix, mediaType, subPath, fileName);
                // Missing folders are created first, so a new prefix or sub path does not cause a
                // failed write.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, content);
            }
            // The returned paths include no sub path. For example, prefix "42/", ThumbPath
            // "thumbs/" and name "ab.png" give "42/images/ab.png" and "42/images/thumbs/ab.png".
            // These point at written files only when SubPaths has the keys "" and "thumbs/".
            var folder = (settings.PathPrefix ?? string.Empty) + GetTypeFolder(mediaType);
            return new UploadedFileInfo
            {
                FileName = fileName,
                OriginalName = originalName,
                MediaType = mediaType,
                FilePath = folder + fileName,
                ThumbPath = folder + (settings.ThumbPath ?? string.Empty) + fileName
            };
        }

        /// <summary>
        /// Moves files uploaded beforehand into the temp folder of the path prefix to every sub
        /// path of the settings.
        /// </summary>
        public static void SaveUploadedFile(List<UploadedFileInfo> files, FileUploadSettings settings)
        {
            foreach (var file in files)
            {
                // The temp copy sits under {MediaFolder}temp/{prefix} by its stored name.
                var source = Path.Combine(GetTempFolder(settings.PathPrefix), file.FileName);
                // A file with no temp copy is skipped without an error.
                if (!File.Exists(source))
                {
                    continue;
                }
                foreach (var subPath in settings.SubPaths.Keys)
                {
                    var target = GetFullPath(settings.PathPrefix, file.MediaType, subPath, file.FileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // The file is copied, not moved, and any existing target is overwritten; the
                    // temp copy stays until ClearTempFiles runs.
                    File.Copy(source, target, true);
                }
            }
        }

        public static void ClearTempFiles(string pathPrefix)
        {
            // With a null or empty prefix, this is the whole temp folder, so the temp files of
            // every prefix are deleted.
            var folder = GetTempFolder(pathPrefix);
            if (Directory.Exists(folder))
            {
                // The deletion is recursive, taking every file and subfolder below.
                Directory.Delete(folder, true);
            }
        }

        public static void DeletFile(FileUploadSettings settings, string fileName)
        {
            // The type folder is worked out from the extension, just as it was on upload, so the
            // same name finds the same files.
            var mediaType = getMediaType(fileName);
            foreach (var subPath in settings.SubPaths.Keys)
            {
                var target = GetFullPath(settings.PathPrefix, mediaType, subPath, fileName);
                // Sub paths where the file is absent are skipped quietly.
                if (File.Exists(target))
                {
                    File.Delete(target);
                }
            }
        }

        /// <summary>Deletes a file given by its path from the application root (e.g. "/Media/1/a.png").</summary>
        public static bool DeletFile(string path)
        {
            // The path is resolved against the application base directory, not MediaFolder.
            // Leading slashes are trimmed because Path.Combine would otherwise keep the rooted
            // path and drop the base.
            var target = Path.Combine(AppContext.BaseDirectory, path.TrimStart('/'));
            if (!File.Exists(target))
            {
                return false;
            }
            File.Delete(target);
            return true;
        }

        /// <summary>
        /// With MediaFolder "/app/Media/", prefix "42/", an image, sub path "thumbs/" and "a.png",
        /// this gives "/app/Media/42/images/thumbs/a.png".
        /// </summary>
        private static string GetFullPath(string pathPrefix, MediaTypes mediaType, string subPath, string fileName)
        {
            return MediaFolder + (pathPrefix ?? string.Empty) + GetTypeFolder(mediaType) + (subPath ?? string.Empty) + fileName;
        }

        /// <summary>
        /// The prefix goes after "temp/", so each prefix gets its own temp folder under one shared
        /// root.
        /// </summary>
        private static string GetTempFolder(string pathPrefix)
        {
            return MediaFolder + "temp/" + (pathPrefix ?? string.Empty);
        }
    }
}
