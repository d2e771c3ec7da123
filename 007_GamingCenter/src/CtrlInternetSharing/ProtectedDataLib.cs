using System.IO;
using System.Security.Cryptography;

namespace GamingCenter.CtrlInternetSharing
{
    /// <summary>
    /// Data encrypted for this machine (DPAPI): the file keeps the random entropy, the caller
    /// keeps the encrypted bytes.
    /// </summary>
    static class ProtectedDataLib
    {
        public static bool WriteEncryptDataToFile(string path, byte[] plain, out byte[] encrypted)
        {
            byte[] entropy = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(entropy);
            encrypted = ProtectedData.Protect(plain, entropy, DataProtectionScope.LocalMachine);
            File.WriteAllBytes(path, entropy);
            return true;
        }

        public static byte[] ReadDecryptDataFromFile(string path, byte[] encrypted)
        {
            return ProtectedData.Unprotect(encrypted, File.ReadAllBytes(path), DataProtectionScope.LocalMachine);
        }
    }
}
