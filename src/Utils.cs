/*
 * Helpers shared by the activation program and its tests: copying platform-specific files beside
 * the program, deriving a stable computer identifier, reporting the OS, and a symmetric AES string
 * transform. Every call uses the same fixed key and IV fields. A string encrypted by one process
 * therefore decrypts in any other process that uses this class, which is how the tests read what
 * the program sends to the license server.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace BrimeRo.License
{
    public static class Utils
    {
        /// <summary>
        /// Selects the direction of AESEncryptDecryptStr; any value other than Encryption takes the
        /// decryption path.
        /// </summary>
        public enum EncryptType
        {
            Encryption,
            Decryption
        }

        /// <summary>
        /// These are 32 ASCII bytes, so Aes uses it as a 256-bit key; changing it breaks decryption
        /// of every string made with the old value.
        /// </summary>
        private static readonly byte[] aesKey = Encoding.ASCII.GetBytes("BrimeRoActivateLicenseAppInfoKey");
        /// <summary>
        /// These are 16 bytes, exactly one AES block, which is the IV length Aes requires.
        /// </summary>
        private static readonly byte[] aesIV = Encoding.ASCII.GetBytes("BrimeRoLicenseIV");

        /// <summary>
        /// Copies the files of the platform subfolder (x64 or win32) into the program folder.
        /// </summary>
        public static bool CopyOSPlatformDependentFiles(ref string lastError)
        {
            string appFolder = AppDomain.CurrentDomain.BaseDirectory;
            string platformFolder = Path.Combine(appFolder, Environment.Is64BitProcess ? "x64" : "win32");
            // A missing platform folder is not an error: nothing is copied and the method reports
            // success.
            if (!Directory.Exists(platformFolder))
            {
                return true;
            }

            try
            {
                foreach (string fileName in Directory.GetFiles(platformFolder))
                {
                    // Overwrites any file of the same name; a failure partway leaves the earlier
                    // files copied and returns false with lastError set.
                    File.Copy(fileName, Path.Combine(appFolder, Path.GetFileName(fileName)), true);
                }
            }
            catch (Exception ex)
            {
                lastError = "Copy platform dependent files failed with error " + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The MD5 hash of the machine name and the network adapters' MAC addresses.
        /// </summary>
        public static Guid GetComputerGuid()
        {
            string identity = Environment.MachineName;
            // Each adapter adds ";" and its MAC as hex digits without separators, so the id
            // depends on which adapters exist and their enumeration order.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                identity += ";" + adapter.GetPhysicalAddress().ToString();
            }

            using (MD5 md5 = MD5.Create())
            {
                // MD5 always yields 16 bytes, the exact length the Guid byte-array constructor
                // requires.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identity)));
            }
        }

        public static string GetOsName()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string AESEncryptDecryptStr(string text, EncryptType encryptType)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = aesIV;
                if (encryptType == EncryptType.Encryption)
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    // Aes defaults to CBC with PKCS7 padding, so a 5-byte string becomes one
                    // 16-byte block, which Base64 renders as 24 characters.
                    return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                }

                // The input must be Base64 produced by the encryption branch; bad Base64 or bad
                // padding throws instead of returning.
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
