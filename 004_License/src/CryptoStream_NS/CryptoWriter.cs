using System.IO;
using System.Security.Cryptography;

namespace CryptoStream_NS
{
    /// <summary>
    /// Writes text to a file encrypted with AES (CBC, PKCS7) under a 32-byte key and a 16-byte vector; CryptoReader reads it back.
    /// The file is complete only after Close.
    /// </summary>
    public class CryptoWriter
    {
        readonly StreamWriter writer;

        public CryptoWriter(byte[] key, byte[] vector, string file)
        {
            using (var aes = Aes.Create())
            {
                writer = new StreamWriter(new CryptoStream(File.Create(file), aes.CreateEncryptor(key, vector), CryptoStreamMode.Write));
            }
        }

        public void WriteLine(string line)
        {
            writer.WriteLine(line);
        }

        public void Flush()
        {
            writer.Flush();
        }

        public void Close()
        {
            writer.Close();
        }
    }
}
