/*
 * Asks Windows, through WinVerifyTrust, whether a file's Authenticode signature is valid and
 * trusted. VerifyEmbeddedSignature copies the path into a WinTrustFileInfo in unmanaged memory and
 * points a WinTrustData at it. A zero return counts as trusted; any other code, an unsigned file
 * included, gives false.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALLAFEN.PrivacyFence.Util
{
    /// <summary>
    /// Authenticode check of a file through wintrust.dll's WinVerifyTrust (Windows only).
    /// </summary>
    public static class WinTrust
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// As named, the check shows no UI, skips revocation checks and takes a file as its
        /// subject.
        /// </summary>
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            /// <summary>
            /// cbStruct carries the marshalled size of each structure, and Sequential layout keeps
            /// the fields in declared order for the native side.
            /// </summary>
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustData
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice = WTD_UI_NONE;
            public uint fdwRevocationChecks = WTD_REVOKE_NONE;
            public uint dwUnionChoice = WTD_CHOICE_FILE;
            public IntPtr pFile;
            public uint dwStateAction = 0;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public string pwszURLReference = null;
            public uint dwProvFlags = 0;
            public uint dwUIContext = 0;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);

        /// <summary>
        /// True when the file carries an embedded signature that Windows trusts.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            var fileInfo = new WinTrustFileInfo { pcwszFilePath = fileName };
            IntPtr pFileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFileInfo, false);
                var data = new WinTrustData { pFile = pFileInfo };
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
                // made, before the block itself is freed.
                Marshal.DestroyStructure(pFileInfo, typeof(WinTrustFileInfo));
                Marshal.FreeCoTaskMem(pFileInfo);
            }
        }
    }
}
