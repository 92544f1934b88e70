using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ZALLAFEN.PrivacyFence.Util
{
    /// <summary>
    /// Reads the signer of a signed file through the crypto API (Windows only).
    /// </summary>
    public static class WinCrypt
    {
        /// <summary>
        /// The signer's name, or empty when the file is unsigned.
        /// </summary>
        public static string GetPublisher(string fileName)
        {
            try
            {
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(fileName));
                return certificate.GetNameInfo(X509NameType.SimpleName, false);
            }
            catch (CryptographicException)
            {
                return String.Empty;
            }
        }
    }
}
