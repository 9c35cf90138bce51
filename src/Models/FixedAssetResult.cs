/*
 * Fixed asset record extended with its image and attachment media, action name and number pairs,
 * and a status text.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using System.Collections.Generic;
using Dallanix.Logic.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dallanix.Logic.Models
{
    public class FixedAssetResult : FixedAsset
    {
        public Media AssetImageResult { get; set; }
        public List<Media> Attachments { get; set; }
        public List<KeyValuePair<string, int>> actions { get; set; }
        public string StatusString { get; set; }
    }
}
