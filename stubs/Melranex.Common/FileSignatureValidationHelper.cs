// Stand-in for the maker's shared library Melranex.Common (not served): checks that a file carries a
// valid Authenticode signature (WinVerifyTrust) by the described certificate. Elsewhere than on
// Windows no signature can be checked, so every file is refused.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Melranex.Common.Validation.FileSigning
{
    public static class FileSignatureValidationHelper
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// True only when Windows trusts the file's signature and the signer's certificate has the
        /// thumbprint and holds the subject name of certificateInfo.
        /// </summary>
        public static bool IsValid(string path, CertificateInfo certificateInfo)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path) || certificateInfo == null || !File.Exists(path))
            {
                return false;
            }

            if (!IsTrusted(path))
            {
                return false;
            }

            try
            {
                using (var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path)))
                {
                    return string.Equals(signer.Thumbprint, certificateInfo.Thumbprint, StringComparison.OrdinalIgnoreCase)
                        && signer.Subject.IndexOf(certificateInfo.SubjectName, StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }

        private static bool IsTrusted(string path)
        {
            var fileInfo = new WinTrustFileInfo
            {
                cbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
                pcwszFilePath = path,
            };
            var filePointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
            var dataPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustData>());
            try
            {
                Marshal.StructureToPtr(fileInfo, filePointer, false);
                var data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf<WinTrustData>(),
                    dwUIChoice = 2, // no UI
                    dwUnionChoice = 1, // a file
                    pFile = filePointer,
                };
                Marshal.StructureToPtr(data, dataPointer, false);
                var action = GenericVerifyV2;
                return WinVerifyTrust(IntPtr.Zero, ref action, dataPointer) == 0;
            }
            finally
            {
                Marshal.DestroyStructure<WinTrustFileInfo>(filePointer);
                Marshal.FreeHGlobal(filePointer);
                Marshal.FreeHGlobal(dataPointer);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)] public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid actionId, IntPtr data);
    }
}
