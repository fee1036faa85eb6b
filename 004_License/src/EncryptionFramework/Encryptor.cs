using System.Security.Cryptography;
using System.Text;

namespace EncryptionFramework
{
    /// <summary>
    /// One-way, keyed encryption of a text (HMAC-SHA256). The same text and key give the same result on every
    /// machine, written in upper-case hex digits (letters and digits only), so it can be compared and used in registry key names.
    /// </summary>
    public class Encryptor
    {
        /// <summary>
        /// A null text or key counts as empty.
        /// </summary>
        public string encrypt(string text, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? "")))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                var result = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    result.Append(b.ToString("X2"));
                }
                return result.ToString();
            }
        }
    }
}
