namespace Protocols2
{
    /// <summary>
    /// protocol class
    /// </summary>
    public class ecProtocol : ARM.ecObject
    {
        /// <summary>
        /// overriden
        /// ToString string base type return
        /// </summary>
        /// <returns>string base type value</returns>
        public override string ToString()
        {
            // The display name comes from the shared resource strings, so it follows the resource
            // culture rather than being fixed here.
            return ARM.Properties.CommonResource.cProtocol;
        }
    }
}
