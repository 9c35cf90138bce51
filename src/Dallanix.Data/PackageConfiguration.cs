/*
 * Holds a package's settings as decoded from the JSON text in PackageList.Configuration. Modules
 * lists the DallaNixModules values the package carries.
 */
using System.Collections.Generic;

namespace Dallanix.Data
{
    /// <summary>
    /// Deserialized from <see cref="PackageList.Configuration"/>.
    /// </summary>
    public class PackageConfiguration
    {
        public int Id { get; set; }
        public bool IsPremiumPackage { get; set; }
        public bool IsFreeTrialExpired { get; set; }
        public float Price { get; set; }
        public int Days { get; set; }
        public List<DallaNixModules> Modules { get; set; }
    }
}
