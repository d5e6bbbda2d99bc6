/*
 * Checks how AppConfig.Load combines printer-settings.json with the older printer.txt, and how it
 * puts defaults back in place of bad values.
 */
using System.IO;
using Xunit;

namespace PrinterTicket.Tests {
    public class AppConfigTests {
        /// <summary>
        /// printer.txt is always deleted first, so a file left over from an earlier test can never
        /// supply the printer name.
        /// </summary>
        private static AppConfig Load(string json, string legacyPrinter = null) {
            File.WriteAllText(TicketJobs.Setting("printer-settings.json"), json);
            File.Delete(TicketJobs.Setting("printer.txt"));
            if (legacyPrinter != null) {
                File.WriteAllText(TicketJobs.Setting("printer.txt"), legacyPrinter);
            }
            return AppConfig.Load();
        }

        [Fact]
        public void APrinterMissingFromTheJsonIsReadFromPrinterTxt() {
            AppConfig config = Load("{\"PaperWidthMm\":58}", " Ticket\r\n");

            Assert.Equal("Ticket", config.PrinterName);
            Assert.Equal(58, config.PaperWidthMm);
            Assert.True(config.HasValidPrinter());
        }

        [Fact]
        public void OutOfRangeWidthAndNegativeMarginsGoBackToTheDefaults() {
            // A width of 130 mm is expected to come back as 80, and both negative margins as 2.
            AppConfig config = Load("{\"PrinterName\":\"Ticket\",\"PaperWidthMm\":130,\"MarginLeftMm\":-1,\"MarginRightMm\":-3}");

            Assert.Equal(80, config.PaperWidthMm);
            Assert.Equal(2, config.MarginLeftMm);
            Assert.Equal(2, config.MarginRightMm);
        }

        [Fact]
        public void UnreadableJsonGivesTheDefaults() {
            // Malformed JSON must not throw. Every setting takes its default, and with no printer
            // name HasValidPrinter is false.
            AppConfig config = Load("{ esto no es json");

            Assert.Null(config.PrinterName);
            Assert.Equal(80, config.PaperWidthMm);
            Assert.Equal(2, config.MarginLeftMm);
            Assert.True(config.OpenDrawerBeforePrint);
            Assert.False(config.HasValidPrinter());
        }
    }
}
