/*
 * Turns a pipe-separated message of JSON parts into a printed ticket. parseData splits the text
 * and picks the document kind from the fifth part. It deserializes the other parts with
 * Newtonsoft.Json into the nested data classes and hands them to one layout method: Factura,
 * FacturaCopia, Recibo, Proformas or Comanda. Each layout method fills a new TicketDocument in a
 * fixed top-to-bottom order, using shared helpers for the company header, payment block and
 * fixed-width product table, then passes it with the AppConfig to TicketPrinter.Print. Any
 * exception raised during a parseData call is caught there and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PrinterTicket
{
    /// <summary>
    /// Holds the payload classes and static layout methods; no instance state, so every call builds
    /// its own TicketDocument from its arguments.
    /// </summary>
    class clsDocs
    {
        /// <summary>
        /// Number of monospaced characters a detail row gets when the printable width is 76 mm;
        /// other widths scale from this ratio.
        /// </summary>
        private const int DetailBaseLineWidth = 42;
        /// <summary>
        /// Printable width, in millimetres, that DetailBaseLineWidth is defined against, and the
        /// width assumed when no config is given.
        /// </summary>
        private const int DetailBaseAvailableWidthMm = 76;
        /// <summary>
        /// Lower bound on the row width, so even very narrow or misconfigured paper leaves 22 - 4 -
        /// 10 - 2 = 6 characters for the description.
        /// </summary>
        private const int DetailMinimumLineWidth = 22;
        /// <summary>
        /// Quantity column width; FormatDetailQuantity picks a number format that fits inside it.
        /// </summary>
        private const int DetailQuantityWidth = 4;
        /// <summary>
        /// Price column width; FormatDetailPrice picks a number format that fits inside it.
        /// </summary>
        private const int DetailPriceWidth = 10;
        /// <summary>
        /// Spaces placed between adjacent columns; a row has two gaps.
        /// </summary>
        private const int DetailColumnGap = 1;
        private const float DetailFontSize = 8f;
        private const float DetailHeaderFontSize = 8.2f;

        /// <summary>
        /// Invoice payload, filled from the first message part for both "Factura" and
        /// "Facturacopia"; JSON keys are matched to these property names.
        /// </summary>
        public class Sale
        {
            public string fecha { get; set; }
            public string hora { get; set; }
            public string nombre { get; set; }
            public string rtn { get; set; }
            public string sarfacnum { get; set; }
            public string factnum { get; set; }
            public string regsag { get; set; }
            public string regexo { get; set; }
            public string ordenexo { get; set; }
            /// <summary>
            /// Amount fields are decimals, so a key missing from the JSON leaves 0 and prints as a
            /// zero amount.
            /// </summary>
            public decimal subtotal15 { get; set; }
            public decimal subtotal18 { get; set; }
            public decimal excento { get; set; }
            public decimal isv15 { get; set; }
            public decimal isv18 { get; set; }
            public decimal total { get; set; }
            /// <summary>
            /// Amount in words, printed as received; a blank value prints the fallback text
            /// instead.
            /// </summary>
            public string totallps { get; set; }
            public string cai { get; set; }
            public string rangoini { get; set; }
            public string rangofin { get; set; }
            public string fechalimite { get; set; }
            public string impoexo { get; set; }
            /// <summary>
            /// Discount kept as text rather than a decimal, so the layout methods format it through
            /// Formato instead of FormatMoney.
            /// </summary>
            public string descyreb { get; set; }
            public string direccion { get; set; }
            public string vendedor { get; set; }
            public string fechavence { get; set; }
            public List<Detail> details { get; set; }
        }

        /// <summary>
        /// Receipt payload for the "Recibo" kind; like Sale, but with a receipt number and a memo
        /// line instead of the fiscal authorization fields.
        /// </summary>
        public class Rec
        {
            public string fecha { get; set; }
            public string hora { get; set; }
            public string nombre { get; set; }
            public string rtn { get; set; }
            public string recnum { get; set; }
            public string memo { get; set; }
            public decimal subtotal15 { get; set; }
            public decimal subtotal18 { get; set; }
            public decimal excento { get; set; }
            public decimal isv15 { get; set; }
            public decimal isv18 { get; set; }
            public decimal total { get; set; }
            public string totallps { get; set; }
            public List<Detail> details { get; set; }
        }

        /// <summary>
        /// One product row from the second message part; the table prints only cantidad,
        /// descripcion and preciounit.
        /// </summary>
        public class Detail
        {
            public decimal cantidad { get; set; }
            public string itemnum { get; set; }
            public string descripcion { get; set; }
            public decimal preciounit { get; set; }
            public decimal isv { get; set; }
            public decimal descvl { get; set; }
            public string isvprc { get; set; }
            public decimal total { get; set; }
            public string pt { get; set; }
        }

        /// <summary>
        /// Payment data from the third message part; efvorecibido and cambio are printed as the
        /// cash received and change lines.
        /// </summary>
        public class Cobro
        {
            public string tipo { get; set; }
            public string usuario { get; set; }
            public string formapago { get; set; }
            public decimal efvorecibido { get; set; }
            public decimal cambio { get; set; }
        }

        /// <summary>
        /// Company data from the fourth message part, printed by AddCompanyHeader.
        /// </summary>
        public class Empresa
        {
            public string empresa { get; set; }
            public string dueno { get; set; }
            public string principal { get; set; }
            public string email { get; set; }
            public string direccion { get; set; }
            public string direccion1 { get; set; }
            public string direccion2 { get; set; }
            public string telefono { get; set; }
            public string rtn { get; set; }
        }

        /// <summary>
        /// Pro-forma payload; it has waiter and table fields but no payment or fiscal fields.
        /// </summary>
        public class Proforma
        {
            public string fecha { get; set; }
            public string hora { get; set; }
            public string nombre { get; set; }
            public decimal subtotal15 { get; set; }
            public decimal subtotal18 { get; set; }
            public decimal excento { get; set; }
            public decimal isv15 { get; set; }
            public decimal isv18 { get; set; }
            public decimal total { get; set; }
            public string meseronombre { get; set; }
            public string mesa { get; set; }
            public string id { get; set; }
        }

        /// <summary>
        /// Kitchen-order payload; only id and nombre reach the printed ticket.
        /// </summary>
        public class Com
        {
            public string fecha { get; set; }
            public string hora { get; set; }
            public string nombre { get; set; }
            public string id { get; set; }
        }

        /// <summary>
        /// Expects part 0 = document JSON, part 1 = detail list JSON, part 2 = Cobro JSON, part 3 =
        /// Empresa JSON, part 4 = kind name; the kind must match exactly, case included, and an
        /// unknown kind prints nothing and shows no message.
        /// </summary>
        public static void parseData(AppConfig config, string jsontext)
        {
            try
            {
                // Empty parts are kept, so an empty part between two pipes keeps every later part at
                // its own index.
                string[] splitted = jsontext.Split(new string[] { "|" }, StringSplitOptions.None);
                // A message with fewer than five parts cannot hold the kind name, so it is
                // rejected here; the throw lands in the catch below and becomes a message box.
                if (splitted.Length < 5)
                {
                    throw new InvalidOperationException("El documento recibido no tiene el formato esperado.");
                }
                // The first chain covers the two invoice kinds; all kind names compared in this
                // method are distinct, so at most one branch runs per message.
                if (splitted[4] == "Factura")
                {
                    Sale sale = JsonConvert.DeserializeObject<Sale>(splitted[0]);
                    Cobro pago = JsonConvert.DeserializeObject<Cobro>(splitted[2]);
                    Empresa emp = JsonConvert.DeserializeObject<Empresa>(splitted[3]);
                    List<Detail> details = JsonConvert.DeserializeObject<List<Detail>>(splitted[1]);
                    Factura(sale, pago, emp, details, config);
                }
                else if (splitted[4] == "Facturacopia")
                {
                    Sale sale = JsonConvert.DeserializeObject<Sale>(splitted[0]);
                    Cobro pago = JsonConvert.DeserializeObject<Cobro>(splitted[2]);
                    Empresa emp = JsonConvert.DeserializeObject<Empresa>(splitted[3]);
                    List<Detail> details = JsonConvert.DeserializeObject<List<Detail>>(splitted[1]);
                    FacturaCopia(sale, pago, emp, details, config);
                }
                // Pro-forma messages need only parts 0 and 1; the company part is optional, and
                // Proformas falls back to the logo alone when it is null.
                if (splitted[4] == "Proforma")
                {
                    Proforma profor = JsonConvert.DeserializeObject<Proforma>(splitted[0]);
                    List<Detail> details = JsonConvert.DeserializeObject<List<Detail>>(splitted[1]);
                    // TryDeserialize turns a blank or malformed company part into null instead of
                    // an exception, unlike the other kinds, where a bad part aborts the print.
                    Empresa empresa = splitted.Length > 3 ? TryDeserialize<Empresa>(splitted[3]) : null;
                    Proformas(profor, empresa, details, config);

                }
                else if (splitted[4] == "Recibo")
                {
                    Rec reci = JsonConvert.DeserializeObject<Rec>(splitted[0]);
                    Cobro pago = JsonConvert.DeserializeObject<Cobro>(splitted[2]);
                    Empresa emp = JsonConvert.DeserializeObject<Empresa>(splitted[3]);
                    List<Detail> details = JsonConvert.DeserializeObject<List<Detail>>(splitted[1]);
                    Recibo(reci, pago, emp, details, config);
                }
                else if (splitted[4] == "Comanda")
                {
                    // Comanda reads only parts 0 and 1; parts 2 and 3 may hold anything.
                    Com coma = JsonConvert.DeserializeObject<Com>(splitted[0]);
                    List<Detail> details = JsonConvert.DeserializeObject<List<Detail>>(splitted[1]);
                    Comanda(coma, details, config);
                }

            }
            catch (Exception ex)
            {
                // Every failure in parsing, layout or printing ends here; nothing is rethrown, so
                // the caller always sees a normal return.
                MessageBox.Show(ex.Message, "PrinterTicket", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Culture used for every number printed on a ticket, so its group and decimal separators
        /// decide the printed output.
        /// </summary>
        private static readonly CultureInfo HN = new CultureInfo("es-HN");

        /// <summary>
        /// Parses with the invariant culture after stripping commas, then formats with two decimals
        /// in es-HN; for example "1,250.5" becomes 1250.5 before formatting, and text that does not
        /// parse prints as zero, because TryParse leaves 0 in decVal.
        /// </summary>
        private static string Formato(string valor)
        {
            // Null, empty or whitespace input returns the literal "0.00" without going through the
            // culture formatting.
            if (string.IsNullOrWhiteSpace(valor))
            {
                return "0.00";
            }

            decimal decVal;
            decimal.TryParse(valor.Replace(",", string.Empty), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out decVal);
            return decVal.ToString("N2", HN);
        }

        /// <summary>
        /// Prefixes the currency label "L. " to the amount formatted with two decimals and es-HN
        /// separators.
        /// </summary>
        private static string FormatMoney(decimal value)
        {
            return "L. " + value.ToString("N2", HN);
        }

        /// <summary>
        /// Returns null for blank input or for any deserialization exception, so the caller can
        /// treat a missing part and a broken part the same way.
        /// </summary>
        private static T TryDeserialize<T>(string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Whitespace-only text counts as missing; any other value is trimmed, so padded values
        /// print without surrounding spaces.
        /// </summary>
        private static string TextOrDefault(string value, string fallback = "N/D")
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        /// <summary>
        /// empresa and config must be non-null, since their properties are read directly; prints
        /// the logo, then the bold name, three address lines and the contact lines, each falling
        /// back to a placeholder when blank.
        /// </summary>
        private static void AddCompanyHeader(TicketDocument ticket, Empresa empresa, AppConfig config)
        {
            ticket.AddLogo(config.LogoPath);
            ticket.AddText(TextOrDefault(empresa.empresa, "EMPRESA"), TicketAlignment.Center, 14f, System.Drawing.FontStyle.Bold);
            ticket.AddText(TextOrDefault(empresa.direccion, "N/D"), TicketAlignment.Center, 8.5f);
            ticket.AddText(TextOrDefault(empresa.direccion1, "N/D"), TicketAlignment.Center, 8.5f);
            ticket.AddText(TextOrDefault(empresa.direccion2, "N/D"), TicketAlignment.Center, 8.5f);
            ticket.AddText("Telefono: " + TextOrDefault(empresa.telefono, "N/D"), TicketAlignment.Center, 8.5f);
            ticket.AddText("RTN: " + TextOrDefault(empresa.rtn, "N/D"), TicketAlignment.Center, 8.5f);
            ticket.AddText("Correo: " + TextOrDefault(empresa.email, "N/D"), TicketAlignment.Center, 8.5f);
            ticket.AddSpacer(8f);
        }

        /// <summary>
        /// The header goes through the same BuildDetailLine as the rows, with the same final flag,
        /// so header labels sit exactly over their columns at any paper width.
        /// </summary>
        private static void AddDetailTable(TicketDocument ticket, List<Detail> details, AppConfig config)
        {
            int lineWidth = GetDetailLineWidth(config);
            ticket.AddText(BuildDetailLine("Cant", "Descripcion", "P.Unit", lineWidth),
                TicketAlignment.Left, DetailHeaderFontSize, System.Drawing.FontStyle.Bold, true);
            ticket.AddSeparator();
            // A null or empty list still prints the header, then a placeholder line and the
            // closing separator, so the totals below always follow a separator.
            if (details == null || details.Count == 0)
            {
                ticket.AddText("Sin productos registrados", TicketAlignment.Center, 8.5f);
                ticket.AddSeparator();
                return;
            }

            // Each product is one line; a description longer than the description column is cut,
            // not wrapped.
            foreach (Detail detalle in details)
            {
                ticket.AddText(
                    BuildDetailLine(
                        FormatDetailQuantity(detalle.cantidad),
                        CleanText(detalle.descripcion),
                        FormatDetailPrice(detalle.preciounit),
                        lineWidth),
                    TicketAlignment.Left,
                    DetailFontSize,
                    System.Drawing.FontStyle.Regular,
                    true);
            }
            ticket.AddSeparator();
        }

        /// <summary>
        /// cobro must be non-null; prints four label/value rows with a 4:6 width split, the last
        /// row showing the document label passed in by the caller.
        /// </summary>
        private static void AddPaymentInfo(TicketDocument ticket, Cobro cobro, string tipoDocumento)
        {
            ticket.AddColumns(new[] { "Forma pago", TextOrDefault(cobro.formapago) }, new[] { 4f, 6f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Tipo", TextOrDefault(cobro.tipo) }, new[] { 4f, 6f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Cajero", TextOrDefault(cobro.usuario) }, new[] { 4f, 6f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Documento", TextOrDefault(tipoDocumento) }, new[] { 4f, 6f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
        }

        /// <summary>
        /// Null becomes empty; CR and LF become spaces so a description cannot break one
        /// fixed-width row into several printed lines.
        /// </summary>
        private static string CleanText(string value)
        {
            return (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
        }

        /// <summary>
        /// Lays out quantity right-aligned in 4 characters, a gap, the description left-aligned and
        /// padded, a gap, and the price right-aligned in 10. At 42 characters that is 4 + 1 + 26 +
        /// 1 + 10; the header's "Cant" fills its 4 exactly and "P.Unit" is padded to 10.
        /// </summary>
        private static string BuildDetailLine(string quantity, string description, string price, int lineWidth)
        {
            int descriptionWidth = GetDetailDescriptionWidth(lineWidth);
            return FitRight(quantity, DetailQuantityWidth)
                + new string(' ', DetailColumnGap)
                + FitLeft(description, descriptionWidth)
                + new string(' ', DetailColumnGap)
                + FitRight(price, DetailPriceWidth);
        }

        /// <summary>
        /// Scales the 42-character row to the printable width: paper width minus both margins. A
        /// null config uses 76 mm and gives 42.
        /// </summary>
        private static int GetDetailLineWidth(AppConfig config)
        {
            int availableMm = DetailBaseAvailableWidthMm;
            if (config != null)
            {
                // For example 58 mm paper with 2 mm margins on each side gives 54 mm, and floor(54
                // * 42 / 76) = 29 characters.
                availableMm = config.PaperWidthMm - config.MarginLeftMm - config.MarginRightMm;
            }

            // The double cast keeps 42 / 76 from becoming integer division, which would yield 0
            // for every width.
            int proportionalWidth = (int)Math.Floor(availableMm * (double)DetailBaseLineWidth / DetailBaseAvailableWidthMm);
            // Margins that leave little or even negative room give a small or negative proportion,
            // which is raised to 22 here.
            return Math.Max(DetailMinimumLineWidth, proportionalWidth);
        }

        /// <summary>
        /// Whatever the quantity, price and two gaps leave: 42 gives 26 and 29 gives 13. The floor
        /// of 4 is never reached, because line widths start at 22.
        /// </summary>
        private static int GetDetailDescriptionWidth(int lineWidth)
        {
            return Math.Max(
                4,
                lineWidth - DetailQuantityWidth - DetailPriceWidth - (DetailColumnGap * 2));
        }

        /// <summary>
        /// Tries two decimals, then one, then none, keeping the first that fits in 4 characters;
        /// for example 123.75 is 6 characters with two decimals and 5 with one, so it prints
        /// rounded as 124.
        /// </summary>
        private static string FormatDetailQuantity(decimal quantity)
        {
            return FormatDecimalForCell(quantity, DetailQuantityWidth, "0.##", "0.#", "0");
        }

        /// <summary>
        /// Tries two decimals, then one, then none, within 10 characters. The formats carry no
        /// group separators, so 123456789.5 is 12 and 11 characters with decimals and prints
        /// rounded as 123456790.
        /// </summary>
        private static string FormatDetailPrice(decimal price)
        {
            return FormatDecimalForCell(price, DetailPriceWidth, "0.00", "0.0", "0");
        }

        /// <summary>
        /// The first format in the given order that fits wins. If none fits, the full-precision
        /// form is used, and when that is still too long only its first maxLength characters are
        /// kept. A minus sign counts toward the length.
        /// </summary>
        private static string FormatDecimalForCell(decimal value, int maxLength, params string[] formats)
        {
            foreach (string format in formats)
            {
                string formatted = value.ToString(format, HN);
                if (formatted.Length <= maxLength)
                {
                    return formatted;
                }
            }

            string fallback = value.ToString("0.################", HN);
            return fallback.Length <= maxLength
                ? fallback
                : fallback.Substring(0, maxLength);
        }

        /// <summary>
        /// Cleans the text, cuts it to the width and pads it on the right, so every call returns
        /// exactly width characters.
        /// </summary>
        private static string FitLeft(string value, int width)
        {
            string clean = CleanText(value);
            if (clean.Length > width)
            {
                clean = clean.Substring(0, width);
            }
            return clean.PadRight(width);
        }

        /// <summary>
        /// Same as FitLeft but pads on the left, so numbers line up on their right edge.
        /// </summary>
        private static string FitRight(string value, int width)
        {
            string clean = CleanText(value);
            if (clean.Length > width)
            {
                clean = clean.Substring(0, width);
            }
            return clean.PadLeft(width);
        }

        /// <summary>
        /// sale, cobro, empresa and config must be non-null. It prints the company header, fiscal
        /// authorization block, invoice number, date and time, payment rows, customer, product
        /// table, subtotals and taxes, total, cash and change, amount in words and footer, in that
        /// order.
        /// </summary>
        public static void Factura(Sale sale, Cobro cobro, Empresa empresa, List<Detail> details, AppConfig config, int paperSize = 80)
        {
            TicketDocument ticket = new TicketDocument();
            AddCompanyHeader(ticket, empresa, config);

            ticket.AddText("CAI", TicketAlignment.Center, 8.5f, System.Drawing.FontStyle.Bold);
            ticket.AddText(TextOrDefault(sale.cai), TicketAlignment.Center, 8.5f);
            ticket.AddText("RANGO AUTORIZADO DE FACTURAS", TicketAlignment.Center, 8.5f, System.Drawing.FontStyle.Bold);
            ticket.AddText("Rango desde " + TextOrDefault(sale.rangoini, "0"), TicketAlignment.Center, 8.5f);
            ticket.AddText("Rango hasta " + TextOrDefault(sale.rangofin, "0"), TicketAlignment.Center, 8.5f);
            ticket.AddText("Fecha limite emision " + TextOrDefault(sale.fechalimite), TicketAlignment.Center, 8.5f);
            ticket.AddText("Orden exenta: " + TextOrDefault(sale.ordenexo, "0"), TicketAlignment.Center, 8.5f);
            ticket.AddText("Registro exonerado: " + TextOrDefault(sale.regexo, "0"), TicketAlignment.Center, 8.5f);
            ticket.AddText("Identificativo SAG: " + TextOrDefault(sale.regsag, "0"), TicketAlignment.Center, 8.5f);
            ticket.AddSpacer(8f);

            // The two number parts are joined with no separator, so both blank gives "FACTURA
            // #000-000-00000000".
            ticket.AddText("FACTURA #" + TextOrDefault(sale.sarfacnum, "000-000-") + TextOrDefault(sale.factnum, "00000000"), TicketAlignment.Center, 10f, System.Drawing.FontStyle.Bold);
            ticket.AddColumns(new[] { "Fecha", TextOrDefault(sale.fecha) }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Hora", TextOrDefault(sale.hora, "00:00") }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            AddPaymentInfo(ticket, cobro, "Factura");
            ticket.AddText("Cliente: " + TextOrDefault(sale.nombre, "CLIENTE CONTADO"), TicketAlignment.Left, 8.5f);
            ticket.AddText("RTN: " + TextOrDefault(sale.rtn, "00000000000000"), TicketAlignment.Left, 8.5f);
            ticket.AddSeparator();
            AddDetailTable(ticket, details, config);

            ticket.AddColumns(new[] { "SubTotal exento", FormatMoney(sale.excento) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 15%", FormatMoney(sale.subtotal15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 18%", FormatMoney(sale.subtotal18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 15%", FormatMoney(sale.isv15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 18%", FormatMoney(sale.isv18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            // Only this row goes through Formato, because descyreb is text; the other amounts are
            // decimals.
            ticket.AddColumns(new[] { "Desc/Reb", "L. " + Formato(sale.descyreb) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText("TOTAL " + FormatMoney(sale.total), TicketAlignment.Center, 12f, System.Drawing.FontStyle.Bold);
            ticket.AddColumns(new[] { "Efectivo", FormatMoney(cobro.efvorecibido) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Cambio", FormatMoney(cobro.cambio) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText(TextOrDefault(sale.totallps, "CERO LEMPIRAS EXACTOS"), TicketAlignment.Center, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText("Gracias por su preferencia", TicketAlignment.Center, 8.5f, System.Drawing.FontStyle.Bold);
            ticket.AddText("Original - Cliente / Copia - Obligatorio tributario", TicketAlignment.Center, 7.7f);

            // Printing starts only after the whole document is built, so a failure in any earlier
            // step prints nothing.
            TicketPrinter.Print(ticket, config);
        }

        /// <summary>
        /// Same as Factura without the fiscal authorization block and the fiscal footer; it is
        /// marked "C O P I A" above the number and again at the end, and labelled "Factura copia"
        /// in the payment rows.
        /// </summary>
        public static void FacturaCopia(Sale sale, Cobro cobro, Empresa empresa, List<Detail> details, AppConfig config, int paperSize = 80)
        {
            TicketDocument ticket = new TicketDocument();
            AddCompanyHeader(ticket, empresa, config);

            ticket.AddText("C O P I A", TicketAlignment.Center, 10f, System.Drawing.FontStyle.Bold);
            ticket.AddText("FACTURA #" + TextOrDefault(sale.sarfacnum, "000-000-") + TextOrDefault(sale.factnum, "00000000"), TicketAlignment.Center, 10f, System.Drawing.FontStyle.Bold);
            ticket.AddColumns(new[] { "Fecha", TextOrDefault(sale.fecha) }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Hora", TextOrDefault(sale.hora, "00:00") }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            AddPaymentInfo(ticket, cobro, "Factura copia");
            ticket.AddText("Cliente: " + TextOrDefault(sale.nombre, "CLIENTE CONTADO"), TicketAlignment.Left, 8.5f);
            ticket.AddText("RTN: " + TextOrDefault(sale.rtn, "00000000000000"), TicketAlignment.Left, 8.5f);
            ticket.AddSeparator();
            AddDetailTable(ticket, details, config);

            ticket.AddColumns(new[] { "SubTotal exento", FormatMoney(sale.excento) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 15%", FormatMoney(sale.subtotal15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 18%", FormatMoney(sale.subtotal18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 15%", FormatMoney(sale.isv15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 18%", FormatMoney(sale.isv18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Desc/Reb", "L. " + Formato(sale.descyreb) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText("TOTAL " + FormatMoney(sale.total), TicketAlignment.Center, 12f, System.Drawing.FontStyle.Bold);
            ticket.AddColumns(new[] { "Efectivo", FormatMoney(cobro.efvorecibido) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Cambio", FormatMoney(cobro.cambio) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText(TextOrDefault(sale.totallps, "CERO LEMPIRAS EXACTOS"), TicketAlignment.Center, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText("Gracias por su preferencia", TicketAlignment.Center, 8.5f, System.Drawing.FontStyle.Bold);
            ticket.AddText("C O P I A", TicketAlignment.Center, 9f, System.Drawing.FontStyle.Bold);

            TicketPrinter.Print(ticket, config);
        }

        /// <summary>
        /// Follows the Factura order with the receipt number and a Concepto line from memo; it has
        /// no fiscal block and no discount row.
        /// </summary>
        public static void Recibo(Rec reci, Cobro cobro, Empresa empresa, List<Detail> details, AppConfig config, int paperSize = 80)
        {
            TicketDocument ticket = new TicketDocument();
            AddCompanyHeader(ticket, empresa, config);

            ticket.AddText("RECIBO #" + TextOrDefault(reci.recnum, "00000000"), TicketAlignment.Center, 10f, System.Drawing.FontStyle.Bold);
            ticket.AddColumns(new[] { "Fecha", TextOrDefault(reci.fecha) }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Hora", TextOrDefault(reci.hora, "00:00") }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            AddPaymentInfo(ticket, cobro, "Recibo");
            ticket.AddText("Cliente: " + TextOrDefault(reci.nombre, "CLIENTE CONTADO"), TicketAlignment.Left, 8.5f);
            ticket.AddText("RTN: " + TextOrDefault(reci.rtn, "00000000000000"), TicketAlignment.Left, 8.5f);
            ticket.AddText("Concepto: " + TextOrDefault(reci.memo), TicketAlignment.Left, 8.5f);
            ticket.AddSeparator();
            AddDetailTable(ticket, details, config);

            ticket.AddColumns(new[] { "SubTotal exento", FormatMoney(reci.excento) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 15%", FormatMoney(reci.subtotal15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 18%", FormatMoney(reci.subtotal18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 15%", FormatMoney(reci.isv15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 18%", FormatMoney(reci.isv18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText("TOTAL " + FormatMoney(reci.total), TicketAlignment.Center, 12f, System.Drawing.FontStyle.Bold);
            ticket.AddColumns(new[] { "Efectivo", FormatMoney(cobro.efvorecibido) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Cambio", FormatMoney(cobro.cambio) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText(TextOrDefault(reci.totallps, "CERO LEMPIRAS EXACTOS"), TicketAlignment.Center, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText("Gracias por su preferencia", TicketAlignment.Center, 8.5f, System.Drawing.FontStyle.Bold);
            ticket.AddText("Este es un recibo, no factura", TicketAlignment.Center, 7.7f);

            TicketPrinter.Print(ticket, config);
        }

        /// <summary>
        /// With a null company it prints only the logo above the title. There are no payment, cash
        /// or change rows, and the waiter and table appear as label/value rows.
        /// </summary>
        public static void Proformas(Proforma prof, Empresa empresa, List<Detail> details, AppConfig config, int paperSize = 80)
        {
            TicketDocument ticket = new TicketDocument();
            if (empresa != null)
            {
                AddCompanyHeader(ticket, empresa, config);
            }
            else
            {
                ticket.AddLogo(config.LogoPath);
            }

            ticket.AddText("P R O F O R M A", TicketAlignment.Center, 10f, System.Drawing.FontStyle.Bold);
            ticket.AddColumns(new[] { "Fecha", TextOrDefault(prof.fecha) }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Hora", TextOrDefault(prof.hora, "00:00") }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Mesero", TextOrDefault(prof.meseronombre) }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "Mesa", TextOrDefault(prof.mesa) }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddText("Cliente: " + TextOrDefault(prof.nombre, "CLIENTE CONTADO"), TicketAlignment.Left, 8.5f);
            ticket.AddSeparator();
            AddDetailTable(ticket, details, config);
            ticket.AddColumns(new[] { "SubTotal exento", FormatMoney(prof.excento) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 15%", FormatMoney(prof.subtotal15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "SubTotal 18%", FormatMoney(prof.subtotal18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 15%", FormatMoney(prof.isv15) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddColumns(new[] { "ISV 18%", FormatMoney(prof.isv18) }, new[] { 6f, 4f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddSpacer(8f);
            ticket.AddText("TOTAL " + FormatMoney(prof.total), TicketAlignment.Center, 12f, System.Drawing.FontStyle.Bold);
            ticket.AddSpacer(8f);
            ticket.AddText("Gracias por su preferencia", TicketAlignment.Center, 8.5f, System.Drawing.FontStyle.Bold);
            ticket.AddText("Esto no es una Factura", TicketAlignment.Center, 7.7f);

            TicketPrinter.Print(ticket, config);
        }

        /// <summary>
        /// Prints no company header and no totals, only the logo, title, order id, customer and the
        /// product lines. It builds the table itself instead of calling AddDetailTable, so it has
        /// no placeholder for an empty list.
        /// </summary>
        public static void Comanda(Com coma, List<Detail> details, AppConfig config, int paperSize = 80)
        {
            TicketDocument ticket = new TicketDocument();
            ticket.AddLogo(config.LogoPath);
            ticket.AddText("C O M A N D A", TicketAlignment.Center, 14f, System.Drawing.FontStyle.Bold);
            ticket.AddSpacer(8f);
            ticket.AddColumns(new[] { "Orden", TextOrDefault(coma.id, "0") }, new[] { 3f, 7f }, new[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
            ticket.AddText("Cliente: " + TextOrDefault(coma.nombre, "CLIENTE CONTADO"), TicketAlignment.Left, 8.5f);
            ticket.AddSeparator();
            int lineWidth = GetDetailLineWidth(config);
            ticket.AddText(BuildDetailLine("Cant", "Descripcion", "P.Unit", lineWidth),
                TicketAlignment.Left, DetailHeaderFontSize, System.Drawing.FontStyle.Bold, true);
            ticket.AddSeparator();
            // An empty list prints the header between separators with no rows; a null list throws
            // in this loop, and in a parseData call the catch there shows the message.
            foreach (Detail detalle in details)
            {
                ticket.AddText(
                    BuildDetailLine(
                        FormatDetailQuantity(detalle.cantidad),
                        CleanText(detalle.descripcion),
                        FormatDetailPrice(detalle.preciounit),
                        lineWidth),
                    TicketAlignment.Left,
                    DetailFontSize,
                    System.Drawing.FontStyle.Regular,
                    true);
            }
            // Closes the table before the footer, matching the separator AddDetailTable prints
            // after its rows.
            ticket.AddSeparator();
            ticket.AddText("Gracias por su preferencia", TicketAlignment.Center, 8.5f, System.Drawing.FontStyle.Bold);
            TicketPrinter.Print(ticket, config);
        }
    }
}
