using System.Collections.Generic;
using Xunit;

namespace PrinterTicket.Tests {
    public class FacturaTests {
        internal const string Header = "{\"fecha\":\"14/12/2026\",\"hora\":\"10:30\",\"nombre\":\"Juan Perez\",\"sarfacnum\":\"000-001-01-\",\"factnum\":\"00000123\",\"subtotal15\":100,\"isv15\":15,\"total\":115,\"recnum\":\"77\",\"id\":\"12\",\"mesa\":\"4\"}";
        internal const string Details = "[{\"cantidad\":2,\"descripcion\":\"Cafe grande\",\"preciounit\":50}]";
        internal const string Payment = "{\"tipo\":\"Contado\",\"usuario\":\"ana\",\"formapago\":\"Efectivo\",\"efvorecibido\":200,\"cambio\":85}";
        internal const string Company = "{\"empresa\":\"Cafeteria La Esquina\",\"telefono\":\"2222-0000\"}";

        [Fact]
        public void FacturaMessagePrintsTheInvoiceAndKicksTheDrawerFirst() {
            string message = TicketJobs.Message(Header, Details, Payment, Company, "Factura");

            List<string> pdfs = TicketJobs.PrintedText(() => clsDocs.parseData(TicketJobs.Config(), GZ.Descomprimir(message)));

            string pdf = Assert.Single(pdfs);
            Assert.Contains("Cafeteria La Esq", pdf);
            Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, TicketJobs.DrawerBytes());
        }
    }
}
