namespace ZALLAFEN.PrivacyFence.Util
{
    public static class PrivacyFenceInfo
    {
        /// <summary>
        /// The product's version, taken from this library's assembly version.
        /// </summary>
        public static string Version
        {
            get { return typeof(PrivacyFenceInfo).Assembly.GetName().Version.ToString(); }
        }
    }
}
