using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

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
        /// The text of the last message box that PrintedText closed, or null.
        /// </summary>
        public static string Box;

        /// <summary>
        /// Runs the action and returns the text of each PDF that cups-pdf wrote for it, waiting
        /// up to 30 seconds for one when expectPdf is set and 5 otherwise. A message box that the action
        /// shows is closed and its text kept in Box, so no test waits on one.
        /// </summary>
        public static List<string> PrintedText(Action action, bool expectPdf = true) {
            Directory.CreateDirectory(PdfFolder);
            // cups-pdf names a file after the job title, so a later job may overwrite an earlier
            // file: a file counts as new when it is written after the action starts.
            DateTime start = DateTime.Now;
            File.Delete(DrawerFile);
            Box = null;
            using (WhenOpen<Form>(box => { Box = (string)Field(box, "msgbox_text"); box.Close(); }, "MessageBoxForm")) {
                action();
            }

            DateTime deadline = DateTime.Now.AddSeconds(expectPdf ? 30 : 5);
            List<string> texts = new List<string>();
            while (DateTime.Now < deadline) {
                string[] fresh = Directory.GetFiles(PdfFolder, "*.pdf").Where(f => File.GetLastWriteTime(f) >= start).ToArray();
                if (fresh.Length > 0) {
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

        /// <summary>
        /// Once a form of type T opens on this thread's message loop, hands it to the action, so a
        /// test can work a modal window as a person would. Mono's message box is found by its
        /// type name, MessageBoxForm.
        /// </summary>
        public static System.Windows.Forms.Timer WhenOpen<T>(Action<T> action, string typeName = null) where T : Form {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => typeName == null || f.GetType().Name == typeName);
                if (form != null && form.Visible) {
                    timer.Dispose();
                    action(form);
                }
            };
            timer.Start();
            return timer;
        }

        public static void Click(Control parent, string text) {
            foreach (Control control in parent.Controls) {
                if (control is Button && control.Text == text) {
                    ((Button)control).PerformClick();
                    return;
                }
                Click(control, text);
            }
        }

        public static object Field(object target, string name) {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(Type type, string name, params object[] args) {
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        public static string Setting(string file) {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        public static byte[] DrawerBytes() {
            return File.Exists(DrawerFile) ? File.ReadAllBytes(DrawerFile) : new byte[0];
        }
    }
}
