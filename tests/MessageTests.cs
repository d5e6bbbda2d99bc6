/*
 * Runs sample messages through clsDocs.parseData and Program.Main to check which ticket each slip
 * type prints, when the drawer command goes out, and how bad input is handled. Print joins the
 * fixed header, details, payment and company parts with the slip type through TicketJobs.Message,
 * then passes the result through GZ.Descomprimir into parseData. It returns the text of every PDF
 * printed.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PrinterTicket.Tests {
    public class MessageTests {
        /// <summary>
        /// Every test shares these parts and changes only the company part and the slip type, so
        /// any difference in output comes from those two.
        /// </summary>
        private const string Header = "{\"fecha\":\"14/12/2026\",\"hora\":\"10:30\",\"nombre\":\"Juan Perez\",\"sarfacnum\":\"000-001-01-\",\"factnum\":\"00000123\",\"subtotal15\":100,\"isv15\":15,\"total\":115,\"recnum\":\"77\",\"id\":\"12\",\"mesa\":\"4\"}";
        private const string Details = "[{\"cantidad\":2,\"descripcion\":\"Cafe grande\",\"preciounit\":50}]";
        private const string Payment = "{\"tipo\":\"Contado\",\"usuario\":\"ana\",\"formapago\":\"Efectivo\",\"efvorecibido\":200,\"cambio\":85}";
        private const string Company = "{\"empresa\":\"Cafeteria La Esquina\",\"telefono\":\"2222-0000\"}";

        private static List<string> Print(AppConfig config, string company, string type) {
            string message = TicketJobs.Message(Header, Details, Payment, company, type);
            return TicketJobs.PrintedText(() => clsDocs.parseData(config, GZ.Descomprimir(message)));
        }

        [Fact]
        public void FacturaPrintsTheInvoiceAfterKickingTheDrawer() {
            // Only this case expects the drawer kick. The slip-type cases below use Config(false)
            // and expect no drawer bytes at all.
            string pdf = Assert.Single(Print(TicketJobs.Config(), Company, "Factura"));

            Assert.Contains("Cafeteria La Esq", pdf);
            Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, TicketJobs.DrawerBytes());
        }

        /// <summary>
        /// Mono renders only the first line of a ticket: the company name where there is a header,
        /// else the slip's own title.
        /// </summary>
        [Theory]
        [InlineData("Facturacopia", Company, "Cafeteria La Esq")]
        [InlineData("Recibo", Company, "Cafeteria La Esq")]
        [InlineData("Proforma", Company, "Cafeteria La Esq")]
        [InlineData("Proforma", "", "P R O F O R M A")]
        [InlineData("Proforma", "{roto", "P R O F O R M A")]
        [InlineData("Comanda", "", "C O M A N D A")]
        public void EachSlipTypePrintsItsTicket(string type, string company, string firstLine) {
            // An empty company part and the invalid JSON "{roto" both drop the header, so the
            // slip's spaced title becomes the first line.
            string pdf = Assert.Single(Print(TicketJobs.Config(false), company, type));

            Assert.StartsWith(firstLine, pdf.Trim());
            Assert.Empty(TicketJobs.DrawerBytes());
        }

        [Fact]
        public void AMessageWithFewerThanFivePartsIsRefusedInAMessageBoxAndNothingPrints() {
            // The four parts are joined with pipes directly, with no fifth part. parseData must
            // reject the message before anything reaches the printer or the drawer.
            List<string> pdfs = TicketJobs.PrintedText(() => clsDocs.parseData(TicketJobs.Config(), Header + "|" + Details + "|" + Payment + "|Factura"), false);

            Assert.Equal("El documento recibido no tiene el formato esperado.", TicketJobs.Box);
            Assert.Empty(pdfs);
            Assert.Empty(TicketJobs.DrawerBytes());
        }

        /// <summary>
        /// With no valid printer saved, Program opens the settings window first: saving goes on to
        /// print the message, closing prints nothing.
        /// </summary>
        [Theory]
        [InlineData("Guardar y continuar", 1)]
        [InlineData("Cerrar", 0)]
        public void FirstRunAsksForThePrinterBeforePrinting(string button, int printed) {
            // An unknown printer name is saved first, so the printer check fails and Main opens
            // the settings window. The handler then picks the test printer and presses the given
            // button.
            File.WriteAllText(TicketJobs.Setting("printer-settings.json"), "{\"PrinterName\":\"NoExiste\",\"OpenDrawerBeforePrint\":false}");
            TicketJobs.WhenOpen<PrinterSettingsForm>(form => {
                ((ComboBox)TicketJobs.Field(form, "_printerCombo")).SelectedItem = TicketJobs.Printer;
                TicketJobs.Click(form, button);
            });

            List<string> pdfs = TicketJobs.PrintedText(() => TicketJobs.Call(typeof(Program), "Main", new object[] { new[] { TicketJobs.Message(Header, Details, Payment, Company, "Factura") } }), printed > 0);

            Assert.Equal(printed, pdfs.Count);
            Assert.Null(TicketJobs.Box);
        }
    }
}
