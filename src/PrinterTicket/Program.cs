using System;
using System.Windows.Forms;

namespace PrinterTicket {
    internal static class Program {
        /// <summary>
        /// With no argument only the settings window opens. With a message, a missing printer is
        /// asked for first, and closing that window without saving prints nothing.
        /// </summary>
        [STAThread]
        private static void Main(string[] args) {
            AppConfig config = AppConfig.Load();

            if (args.Length == 0) {
                new PrinterSettingsForm(config).ShowDialog();
                return;
            }

            if (!config.HasValidPrinter() && new PrinterSettingsForm(config).ShowDialog() != DialogResult.OK) {
                return;
            }

            clsDocs.parseData(config, GZ.Descomprimir(args[0]));
        }
    }
}
