/*
 * Holds receipt-printer settings and reads and writes them as JSON in the application base
 * directory. Load deserializes the file, uses defaults when it is missing or unreadable, and takes
 * the printer name from printer.txt when the JSON has none. It then resets out-of-range paper
 * width and margins. Save writes both the JSON and the plain-text printer name. HasValidPrinter
 * matches the name against installed printers, ignoring case.
 */
using Newtonsoft.Json;
using System;
using System.Drawing.Printing;
using System.IO;

namespace PrinterTicket
{
    internal class AppConfig
    {
        public string PrinterName { get; set; }
        public string LogoPath { get; set; }
        public int PaperWidthMm { get; set; } = 80;
        public int MarginLeftMm { get; set; } = 2;
        public int MarginRightMm { get; set; } = 2;
        public bool OpenDrawerBeforePrint { get; set; } = true;

        /// <summary>
        /// Kept out of the JSON so the file never stores its own location; Load sets it on every
        /// call.
        /// </summary>
        [JsonIgnore]
        public string ConfigPath { get; set; }

        public bool HasValidPrinter()
        {
            if (string.IsNullOrWhiteSpace(PrinterName))
                return false;

            foreach (string installed in PrinterSettings.InstalledPrinters)
            {
                if (string.Equals(installed, PrinterName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public void Save()
        {
            // An instance made with new instead of Load has no path yet, so Save falls back to the
            // default file.
            if (string.IsNullOrWhiteSpace(ConfigPath))
                ConfigPath = GetDefaultConfigPath();

            string json = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(ConfigPath, json);

            // printer.txt keeps the printer name for older versions that read it.
            File.WriteAllText(GetLegacyPrinterPath(), PrinterName ?? string.Empty);
        }

        public static AppConfig Load()
        {
            string path = GetDefaultConfigPath();
            AppConfig cfg = null;

            if (File.Exists(path))
            {
                // Malformed JSON or a read failure is treated like a missing file, so defaults are
                // used instead of an exception.
                try
                {
                    cfg = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(path));
                }
                catch
                {
                    cfg = null;
                }
            }

            if (cfg == null)
                cfg = new AppConfig();

            cfg.ConfigPath = path;

            // Falls back to the old printer.txt when the JSON holds no printer.
            if (string.IsNullOrWhiteSpace(cfg.PrinterName))
            {
                string legacy = GetLegacyPrinterPath();
                if (File.Exists(legacy))
                    cfg.PrinterName = File.ReadAllText(legacy).Trim();
            }

            // A width of 40 or 150 becomes 80, while 58 stays. Margins have no upper limit; only
            // negative values go back to 2.
            if (cfg.PaperWidthMm < 48 || cfg.PaperWidthMm > 120)
                cfg.PaperWidthMm = 80;
            if (cfg.MarginLeftMm < 0)
                cfg.MarginLeftMm = 2;
            if (cfg.MarginRightMm < 0)
                cfg.MarginRightMm = 2;

            return cfg;
        }

        private static string GetDefaultConfigPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer-settings.json");
        }

        private static string GetLegacyPrinterPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.txt");
        }
    }
}
