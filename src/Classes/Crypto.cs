/*
 * GZip-compresses a byte array into a new array and inflates it back, each time through a
 * MemoryStream.
 */
using System.IO;
using System.IO.Compression;

namespace IxdeFen.Classes
{
    /// <summary>
    /// Gzips the language cookie's bytes for Cookies.Salvar and gives them back for Cookies.Buscar.
    /// </summary>
    public class Crypto
    {
        public byte[] Compress(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                // Read only after the inner using has disposed the GZipStream, which writes its
                // last block and footer; reading earlier yields data Decompress cannot fully
                // restore.
                return ms.ToArray();
            }
        }

        public byte[] Decompress(byte[] data)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream ms = new MemoryStream())
            {
                zip.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
