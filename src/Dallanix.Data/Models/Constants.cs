using Core.Util;

namespace Dallanix.Data.Models
{
    public static class Constants
    {
        /// <summary>
        /// The standard VAT rate in percent, from the "VATRate" app setting.
        /// </summary>
        public static int VATRate
        {
            get { return int.Parse(ConfigurationManager.GetAppSetting("VATRate")); }
        }
    }
}
