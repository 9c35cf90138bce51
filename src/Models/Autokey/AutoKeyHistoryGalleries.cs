/*
 * Wraps an array of gallery entries under one property named list.
 */
using Dallanix.Data.Models;

namespace Dallanix.Logic.Models.Autokey
{
    public class AutoKeyHistoryGalleries
    {
        public AutoKeyHistoryGallery[] list { get; set; }
    }
}
