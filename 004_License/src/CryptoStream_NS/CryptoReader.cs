using System.IO;
using System.Security.Cryptography;
using ReaderInterface;

namespace CryptoStream_NS
{
    /// <summary>
    /// Reads the text of a file written by CryptoWriter: AES (CBC, PKCS7) with a 32-byte key and a 16-byte vector.
    /// Reading a file not written with the same key and vector fails with a CryptographicException (or gives garbage).
    /// </summary>
    public class CryptoReader : AReader
    {
        readonly FileStream fileStream;
        readonly StreamReader reader;

        public CryptoReader(byte[] key, byte[] vector, string file)
        {
            using (var aes = Aes.Create())
            {
                fileStream = File.OpenRead(file);
                reader = new StreamReader(new CryptoStream(fileStream, aes.CreateDecryptor(key, vector), CryptoStreamMode.Read));
            }
        }

        public override string ReadLine()
        {
            return reader.ReadLine();
        }

        public override string ReadToEnd()
        {
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Closes the file. What was not read is left undecrypted (closing the decrypting stream itself would check the padding of the unread rest).
        /// </summary>
        public override void Close()
        {
            fileStream.Close();
        }
    }
}
