/*
 * Calls clsDocs helpers by name through TicketJobs.Call to check the item line width, how cells
 * are fitted, and number formatting. It also checks the letter invoice layout and that
 * Descomprimir refuses text that is not base64.
 */
using System;
using Xunit;

namespace PrinterTicket.Tests {
    public class RuleTests {
        private static object Docs(string name, params object[] args) {
            return TicketJobs.Call(typeof(clsDocs), name, args);
        }

        /// <summary>
        /// The 48 mm case has only 8 mm between its margins, yet it still expects 22.
        /// </summary>
        [Theory]
        [InlineData(80, 2, 2, 42)]
        [InlineData(58, 2, 2, 29)]
        [InlineData(48, 20, 20, 22)]
        public void ItemLineWidthFollowsPaperAndMargins(int paper, int left, int right, int expected) {
            AppConfig config = new AppConfig { PaperWidthMm = paper, MarginLeftMm = left, MarginRightMm = right };

            Assert.Equal(expected, Docs("GetDetailLineWidth", config));
        }

        [Fact]
        public void EveryItemLineIsExactlyTheLineWidth() {
            string cut = (string)Docs("BuildDetailLine", "12345", "Cafe\ngrande con leche y canela", "12345678901", 22);
            string padded = (string)Docs("BuildDetailLine", "1", "Te", "5.00", 42);

            // The quantity column is 4 wide, the price column 10, and a space separates each
            // column. The description gets the rest: 42 - 16 = 26 here, and 22 - 16 = 6 above.
            // There "Cafe\ngrande…" becomes "Cafe g", with the line break turned into a space.
            Assert.Equal("1234 Cafe g 1234567890", cut);
            Assert.Equal("   1 " + "Te".PadRight(26) + " " + "5.00".PadLeft(10), padded);
        }

        [Fact]
        public void CellsFallBackToShorterFormatsThenCut() {
            // Quantities must fit in four characters. 123.45 loses its decimals to become "123",
            // and 12345 is cut to "1234".
            Assert.Equal("1.5", Docs("FormatDetailQuantity", 1.5m));
            Assert.Equal("123", Docs("FormatDetailQuantity", 123.45m));
            Assert.Equal("1234", Docs("FormatDetailQuantity", 12345m));
        }

        [Fact]
        public void FormatoStripsThousandsCommasAndPrintsZeroForNothingReadable() {
            Assert.Equal("1,234.50", Docs("Formato", "1,234.5"));
            Assert.Equal("0.00", Docs("Formato", "  "));
            Assert.Equal("0.00", Docs("Formato", "abc"));
        }

        [Fact]
        public void LetterInvoicePrintsTheAddressUnderTheClient() {
            clsDocs.Sale sale = new clsDocs.Sale { nombre = "JUAN PEREZ", direccion = "COLONIA PALMIRA" };
            string pdf = Assert.Single(TicketJobs.PrintedText(() => LxFacturaPrinter.Print(TicketJobs.Printer, sale, null, null)));
            string[] lines = pdf.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal("JUAN PEREZ", lines[0].Trim());
            Assert.StartsWith("COLONIA", lines[1]);
        }

        [Fact]
        public void DescomprimirRefusesTextThatIsNotBase64() {
            Assert.Throws<FormatException>(() => GZ.Descomprimir("esto no es base64!"));
        }
    }
}
