namespace Dallanix.Data
{
    public partial class PackageList
    {
        public int Id { get; set; }
        public string PackageName { get; set; }
        /// <summary>
        /// JSON text of a <see cref="Dallanix.Data.PackageConfiguration"/>.
        /// </summary>
        public string Configuration { get; set; }
    }
}
