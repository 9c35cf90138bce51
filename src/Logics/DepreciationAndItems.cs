/*
 * Holds one depreciation record together with its detail rows as one value.
 */
using System.Collections.Generic;
using Dallanix.Data.Models;

namespace Dallanix.Logic.Logics
{
   internal class DepreciationAndItems
    {
        public Depreciation Depreciation { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until assigned.
        /// </summary>
        public List<DepreciationDetail> DepreciationDetails { get; set; }
        
    }
}
