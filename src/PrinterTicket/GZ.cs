namespace PrinterTicket {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    internal class GZ {
        /// <summary>
        /// Decodes Base64 text holding raw Deflate bytes and returns the UTF-8 string inside.
        /// </summary>
        public static string Descomprimir(String texto) {
            Byte[] bytes;
            // Input is Base64 of raw Deflate data with no gzip or zlib header, and the output is
            // read as UTF-8; bad Base64 throws FormatException before any stream is created.
            Byte[] data = Convert.FromBase64String(texto);
            MemoryStream stream = new MemoryStream(data);
            DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress); ;
            try {
                using (MemoryStream output = new MemoryStream()) {
                    deflateStream.CopyTo(output);
                    bytes = output.ToArray();
                }
                string jsonString = Encoding.UTF8.GetString(bytes);
                return jsonString;
            }
            finally { if (deflateStream != null) ((IDisposable)deflateStream).Dispose(); }
        }
    }
}
