/*
 * Turns a Base64 string that holds raw Deflate-compressed bytes back into text: it decodes the
 * Base64, inflates the bytes through a DeflateStream into a memory buffer, then reads that buffer
 * as UTF-8.
 */
namespace PrinterTicket {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    internal class GZ {
        public static string Descomprimir(string texto) {
            byte[] data = Convert.FromBase64String(texto);
            using (DeflateStream deflateStream = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress)) {
                using (MemoryStream output = new MemoryStream()) {
                    deflateStream.CopyTo(output);
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }
    }
}
