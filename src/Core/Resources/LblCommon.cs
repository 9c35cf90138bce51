/*
 * Holds one ResourceManager over the LblCommon resources embedded in this assembly; it is created
 * on first access and reused afterwards, for example by TranslateResource.
 */
using System.Resources;

namespace Core.Resources
{
    /// <summary>Shared labels (month names) from LblCommon.resx.</summary>
    public class LblCommon
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// The constructor is internal, so outside code reaches these resources only through the
        /// static property.
        /// </summary>
        internal LblCommon()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Core.Resources.LblCommon", typeof(LblCommon).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
