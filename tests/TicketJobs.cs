using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PrinterTicket.Tests {
    /// <summary>
    /// Runs jobs against the Ticket cups-pdf queue and the winspool.Drv stand-in.
    /// </summary>
    internal static class TicketJobs {
        public const string Printer = "Ticket";

        public static string PdfFolder {
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF"); }
        }

        public static string DrawerFile {
            get {
                string dir = Environment.GetEnvironmentVariable("WINSPOOL_DIR");
                return Path.Combine(string.IsNullOrEmpty(dir) ? "/tmp/winspool" : dir, Printer + ".raw");
            }
        }

        /// <summary>
        /// Builds a message the way the front end does: the parts joined by '|', UTF-8, raw
        /// Deflate, Base64.
        /// </summary>
        public static string Message(params string[] parts) {
            byte[] text = Encoding.UTF8.GetBytes(string.Join("|", parts));
            using (MemoryStream output = new MemoryStream()) {
                using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal, true)) {
                    deflate.Write(text, 0, text.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static AppConfig Config(bool openDrawer = true) {
            return new AppConfig { PrinterName = Printer, OpenDrawerBeforePrint = openDrawer };
        }

        /// <summary>
        /// Runs the action and returns the text of each PDF that cups-pdf wrote for it, waiting
        /// up to 30 seconds for at least one when expectPdf is set.
        /// </summary>
        public static List<string> PrintedText(Action action, bool expectPdf = true) {
            Directory.CreateDirectory(PdfFolder);
            // cups-pdf names a file after the job title, so a later job may overwrite an earlier
            // file: a file counts as new when it is written after the action starts.
            DateTime start = DateTime.Now;
            File.Delete(DrawerFile);
            action();

            DateTime deadline = DateTime.Now.AddSeconds(expectPdf ? 30 : 5);
            List<string> texts = new List<string>();
            while (DateTime.Now < deadline) {
                string[] fresh = Directory.GetFiles(PdfFolder, "*.pdf").Where(f => File.GetLastWriteTime(f) >= start).ToArray();
                if (fresh.Length > 0 && expectPdf) {
                    Thread.Sleep(1000);
                    foreach (string pdf in fresh) {
                        texts.Add(PdfText(pdf));
                    }
                    return texts;
                }
                Thread.Sleep(250);
            }
            return texts;
        }

        public static string PdfText(string pdf) {
            ProcessStartInfo info = new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info)) {
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        public static byte[] DrawerBytes() {
            return File.Exists(DrawerFile) ? File.ReadAllBytes(DrawerFile) : new byte[0];
        }
    }
}
