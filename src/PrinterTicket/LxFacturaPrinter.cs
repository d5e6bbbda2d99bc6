/*
 * Prints one invoice onto a letter-size form by placing each value at a fixed spot measured in
 * millimetres. The static Print entry point builds a single-use instance, sets up a PrintDocument
 * and hands page drawing to OnPrintPage. On each page OnPrintPage draws the header, then up to
 * MaxRows detail rows, and draws the totals only on the page where the last detail row is drawn.
 * The _detailIndex field carries the position in the detail list from one page event to the next.
 * The nested layout classes hold every coordinate, and TextBox.At moves a template box to each row
 * or wrapped line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace PrinterTicket
{
    /// <summary>
    /// Each instance is used for one print job, because _detailIndex is never reset after the job.
    /// </summary>
    internal sealed class LxFacturaPrinter
    {
        private readonly clsDocs.Sale _sale;
        private readonly clsDocs.Cobro _cobro;
        private readonly List<clsDocs.Detail> _details;
        private readonly string _printerName;
        private readonly Layout _layout = new Layout();

        /// <summary>
        /// Index of the next detail row to draw. It advances across PrintPage events, so a second
        /// page continues where the first one stopped.
        /// </summary>
        private int _detailIndex;

        private LxFacturaPrinter(
            string printerName,
            clsDocs.Sale sale,
            clsDocs.Cobro cobro,
            List<clsDocs.Detail> details)
        {
            _printerName = printerName;
            // Null arguments are replaced with empty objects, so the drawing code never needs null
            // checks on the sale, the cobro or the list.
            _sale = sale ?? new clsDocs.Sale();
            _cobro = cobro ?? new clsDocs.Cobro();
            _details = details ?? new List<clsDocs.Detail>();
        }

        public static void Print(
            string printerName,
            clsDocs.Sale sale,
            clsDocs.Cobro cobro,
            List<clsDocs.Detail> details)
        {
            // A new instance is created for each call, so every print job starts again at detail
            // row zero.
            LxFacturaPrinter printer = new LxFacturaPrinter(printerName, sale, cobro, details);
            printer.Print();
        }

        private void Print()
        {
            using (PrintDocument document = new PrintDocument())
            {
                document.PrinterSettings.PrinterName = _printerName;
                // Both parts are cleaned and joined with no separator. ComposeFacturaSerie, by
                // contrast, puts a space between them.
                document.DocumentName = "Factura " + Clean(_sale.sarfacnum) + Clean(_sale.factnum);
                document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                document.DefaultPageSettings.Landscape = false;
                // Formato solicitado: 21.59 cm x 27.94 cm. Los puntos de impresora usan pulgadas: 1 cm = 0.393700787 pulgadas.
                document.DefaultPageSettings.PaperSize = new PaperSize("Letter", 850, 1100);
                document.OriginAtMargins = false;
                // StandardPrintController prints without showing the default print-progress
                // dialog.
                document.PrintController = new StandardPrintController();
                document.PrintPage += OnPrintPage;
                // Print raises PrintPage until a handler sets HasMorePages to false. The using
                // block disposes the document after that.
                document.Print();
            }
        }

        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            // All layout numbers are millimetres from here on. Font sizes stay in points because
            // DrawText creates each font with GraphicsUnit.Point.
            e.Graphics.PageUnit = GraphicsUnit.Millimeter;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            // The header is drawn on every page, not only on the first.
            DrawHeader(e.Graphics);

            int rowsOnPage = 0;
            // With 45 details and MaxRows 20, the pages hold rows 1–20, 21–40 and 41–45. When
            // there are no details, the loop is skipped and the first page goes straight to the
            // totals.
            while (_detailIndex < _details.Count && rowsOnPage < _layout.Detail.MaxRows)
            {
                DrawDetailRow(e.Graphics, _details[_detailIndex], _detailIndex, rowsOnPage);
                _detailIndex++;
                rowsOnPage++;
            }

            // Totals appear only on the page that finishes the list, or on the first page when the
            // list is empty.
            if (_detailIndex >= _details.Count)
            {
                DrawTotals(e.Graphics);
            }

            e.HasMorePages = _detailIndex < _details.Count;
        }

        private void DrawHeader(Graphics graphics)
        {
            DrawText(graphics, ComposeFacturaSerie(), _layout.Header.FacturaSerie);
            DrawText(graphics, FormatDate(_sale.fecha), _layout.Header.Fecha);
            DrawText(graphics, _cobro.tipo, _layout.Header.TipoFactura);
            DrawText(graphics, _sale.rtn, _layout.Header.Rtn);
            DrawText(graphics, _sale.hora, _layout.Header.Hora);
            DrawText(graphics, _sale.factnum, _layout.Header.NumeroFactura);
            DrawText(graphics, _sale.nombre, _layout.Header.Cliente);
            DrawMultilineText(graphics, _sale.direccion, _layout.Header.Direccion, 2, 34);
            // Falls back to the cobro user when the sale's vendedor is blank.
            DrawText(graphics, FirstNotEmpty(_sale.vendedor, _cobro.usuario), _layout.Header.Vendedor);
            DrawText(graphics, FormatDate(_sale.fechavence), _layout.Header.Vence);
        }

        private void DrawDetailRow(Graphics graphics, clsDocs.Detail detail, int detailIndex, int rowIndexOnPage)
        {
            // Rows are stacked at 7 mm steps from 102 mm, so row 0 sits at 102 mm and row 19 at
            // 235 mm.
            float top = _layout.Detail.Top + rowIndexOnPage * _layout.Detail.RowHeight;
            float fontSize = _layout.Detail.FontSize;

            // The printed row number is one-based and counts across pages, so the first row of
            // page two shows 21.
            DrawText(graphics, (detailIndex + 1).ToString(), _layout.Detail.Index.At(top, fontSize));
            DrawText(graphics, detail.itemnum, _layout.Detail.ItemNum.At(top, fontSize));
            DrawText(graphics, FormatQty(detail.cantidad), _layout.Detail.Cantidad.At(top, fontSize));
            DrawText(graphics, detail.pt, _layout.Detail.Pt.At(top, fontSize));
            DrawText(graphics, FormatMoney(detail.descvl), _layout.Detail.Descuento.At(top, fontSize));
            // FormatMoney returns only the number, so the currency prefix is added here.
            DrawText(graphics, "L. " + FormatMoney(detail.preciounit), _layout.Detail.PrecioUnitario.At(top, fontSize));
            DrawText(graphics, "L. " + FormatMoney(detail.total), _layout.Detail.Total.At(top, fontSize));
            DrawMultilineText(graphics, detail.descripcion, _layout.Detail.Descripcion.At(top, fontSize, _layout.Detail.RowHeight), _layout.Detail.DescripcionMaxLines, _layout.Detail.DescripcionCharsPerLine);
        }

        private void DrawTotals(Graphics graphics)
        {
            // The gravado subtotal is the sum of the two rated subtotals and the exento amount.
            // For example, 100 + 50 + 10 gives 160.00.
            decimal gravado = _sale.subtotal15 + _sale.subtotal18 + _sale.excento;

            DrawMultilineText(graphics, _sale.totallps, _layout.Totals.TotalLetras, 3, 70);
            DrawText(graphics, FormatMoney(gravado), _layout.Totals.SubtotalGravado);
            // impoexo is held as a string, so ParseDecimal turns blank or unparsable text into
            // 0.00.
            DrawText(graphics, FormatMoney(ParseDecimal(_sale.impoexo)), _layout.Totals.ImpoExo);
            DrawText(graphics, FormatMoney(_sale.excento), _layout.Totals.Exento);
            DrawText(graphics, FormatMoney(_sale.subtotal15), _layout.Totals.Subtotal15);
            DrawText(graphics, FormatMoney(_sale.subtotal18), _layout.Totals.Subtotal18);
            DrawText(graphics, FormatMoney(_sale.isv15), _layout.Totals.Isv15);
            DrawText(graphics, FormatMoney(_sale.isv18), _layout.Totals.Isv18);
            DrawText(graphics, FormatMoney(_sale.total), _layout.Totals.Total);
        }

        /// <summary>
        /// A new Font and StringFormat are created and disposed for every string drawn.
        /// </summary>
        private void DrawText(Graphics graphics, string text, TextBox box)
        {
            using (Font font = new Font("Courier New", box.FontSize, FontStyle.Regular, GraphicsUnit.Point))
            {
                using (StringFormat format = new StringFormat())
                {
                    format.LineAlignment = StringAlignment.Near;
                    // Only boxes with NoWrap set are cut to a single line with an ellipsis. Every
                    // other box may wrap inside its rectangle.
                    format.Trimming = box.NoWrap ? StringTrimming.EllipsisCharacter : StringTrimming.None;
                    // NoClip lets text that overflows the rectangle still be drawn rather than
                    // being cut at its edge.
                    format.FormatFlags = box.NoWrap
                        ? StringFormatFlags.NoClip | StringFormatFlags.NoWrap
                        : StringFormatFlags.NoClip;
                    format.Alignment = box.Alignment;

                    RectangleF rectangle = new RectangleF(box.Left, box.Top, box.Width, box.Height);
                    // Clean is applied here, so every caller may pass null or text with line
                    // breaks.
                    graphics.DrawString(Clean(text), font, Brushes.Black, rectangle, format);
                }
            }
        }

        /// <summary>
        /// Line breaking is done by WrapText on character counts. Each line is then drawn as its
        /// own box, one LineHeight below the previous line.
        /// </summary>
        private void DrawMultilineText(Graphics graphics, string text, TextBox box, int maxLines, int charsPerLine)
        {
            List<string> lines = WrapText(text, charsPerLine, maxLines);
            float y = box.Top;

            foreach (string line in lines)
            {
                // Each line gets a box as tall as LineHeight, so the lines do not overlap.
                DrawText(graphics, line, box.At(y, box.FontSize, box.LineHeight));
                y += box.LineHeight;
            }
        }

        private string ComposeFacturaSerie()
        {
            // Trim removes the joining space when either part is blank.
            return (Clean(_sale.sarfacnum) + " " + Clean(_sale.factnum)).Trim();
        }

        private static string FirstNotEmpty(params string[] values)
        {
            // Returns the first argument that is not null or whitespace, or an empty string when
            // all of them are.
            return Array.Find(values, value => !string.IsNullOrWhiteSpace(value)) ?? string.Empty;
        }

        private static string Clean(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Line breaks become spaces, and runs of spaces collapse to one. So "a\r\n  b" becomes
            // "a b".
            return string.Join(" ", value.Replace("\r", " ").Replace("\n", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static string FormatDate(string value)
        {
            DateTime parsed;
            // Parsing uses the current culture. Text that cannot be parsed is printed as it is,
            // after cleaning, and null prints as empty.
            if (DateTime.TryParse(value, out parsed))
            {
                return parsed.ToString("dd-MM-yyyy");
            }

            return Clean(value);
        }

        private static string FormatMoney(decimal value)
        {
            // N2 uses the current culture's separators, for example 1234.5 becomes "1,234.50"
            // under a comma-grouping culture.
            return value.ToString("N2");
        }

        private static string FormatQty(decimal value)
        {
            // Whole quantities print with no decimals and fractional ones with two, so 3 prints
            // "3" and 2.5 prints "2.50".
            return value == decimal.Truncate(value) ? value.ToString("N0") : value.ToString("N2");
        }

        private static decimal ParseDecimal(string value)
        {
            decimal parsed;
            return decimal.TryParse(value, out parsed) ? parsed : 0m;
        }

        private static List<string> WrapText(string value, int charsPerLine, int maxLines)
        {
            string clean = Clean(value);
            // Blank input yields one empty line, so callers always get at least one entry to draw.
            if (string.IsNullOrEmpty(clean))
            {
                return new List<string> { string.Empty };
            }

            string[] words = clean.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> lines = new List<string>();
            string current = string.Empty;

            foreach (string word in words)
            {
                string candidate = string.IsNullOrEmpty(current) ? word : current + " " + word;
                // Words are added greedily. With a limit of 10, "alpha beta gamma" gives "alpha
                // beta" and then "gamma".
                if (candidate.Length <= charsPerLine)
                {
                    current = candidate;
                    continue;
                }

                if (!string.IsNullOrEmpty(current))
                {
                    lines.Add(current);
                    // Stops as soon as maxLines lines are full, and any words left over are
                    // dropped.
                    if (lines.Count >= maxLines)
                    {
                        return lines;
                    }
                }

                // A single word longer than the limit is cut to its first charsPerLine characters.
                current = word.Length > charsPerLine ? word.Substring(0, charsPerLine) : word;
            }

            // The unfinished last line is kept only while there is still room under maxLines.
            if (!string.IsNullOrEmpty(current) && lines.Count < maxLines)
            {
                lines.Add(current);
            }

            return lines;
        }

        private sealed class Layout
        {
            public Layout()
            {
                Header = new HeaderLayout();
                Detail = new DetailLayout();
                Totals = new TotalsLayout();
            }

            public HeaderLayout Header { get; }
            public DetailLayout Detail { get; }
            public TotalsLayout Totals { get; }
        }

        private sealed class HeaderLayout
        {
            /// <summary>
            /// Only this box sets NoWrap. Its 5 mm line height matches its box height.
            /// </summary>
            public TextBox FacturaSerie { get; } = new TextBox(147f, 38f, 46f, 5f, 11f, StringAlignment.Near, 5f, true);
            public TextBox Fecha { get; } = new TextBox(133f, 47f, 30f, 5f, 10.5f, StringAlignment.Near);
            public TextBox TipoFactura { get; } = new TextBox(128f, 57f, 36f, 5f, 10.5f, StringAlignment.Near);
            public TextBox Rtn { get; } = new TextBox(164f, 57f, 30f, 5f, 10.5f, StringAlignment.Near);
            public TextBox Hora { get; } = new TextBox(124f, 72f, 22f, 5f, 10.5f, StringAlignment.Near);
            public TextBox NumeroFactura { get; } = new TextBox(177f, 72f, 20f, 5f, 10.5f, StringAlignment.Near);
            public TextBox Cliente { get; } = new TextBox(24f, 80f, 116f, 5f, 10.5f, StringAlignment.Near);
            /// <summary>
            /// The address box is used through DrawMultilineText with 2 lines of 34 characters,
            /// placed 4 mm apart.
            /// </summary>
            public TextBox Direccion { get; } = new TextBox(24f, 87f, 114f, 4f, 9.8f, StringAlignment.Near, 4f);
            public TextBox Vendedor { get; } = new TextBox(135f, 82f, 34f, 5f, 10.5f, StringAlignment.Near);
            public TextBox Vence { get; } = new TextBox(167f, 82f, 24f, 5f, 10.5f, StringAlignment.Near);
        }

        private sealed class DetailLayout
        {
            /// <summary>
            /// Detail template boxes below have Top 0 because DrawDetailRow replaces it with each
            /// row's computed top.
            /// </summary>
            public float Top { get; } = 102f;
            public float RowHeight { get; } = 7f;
            public int MaxRows { get; } = 20;
            public float FontSize { get; } = 9.2f;
            public int DescripcionCharsPerLine { get; } = 38;
            public int DescripcionMaxLines { get; } = 2;
            public TextBox Index { get; } = new TextBox(3f, 0f, 7f, 5f, 9.2f, StringAlignment.Center);
            public TextBox ItemNum { get; } = new TextBox(8f, 0f, 20f, 5f, 9.2f, StringAlignment.Center);
            public TextBox Cantidad { get; } = new TextBox(31f, 0f, 16f, 5f, 9.2f, StringAlignment.Center);
            public TextBox Descripcion { get; } = new TextBox(51f, 0f, 58f, 3.2f, 9.2f, StringAlignment.Near, 3.2f);
            public TextBox Pt { get; } = new TextBox(108f, 0f, 11f, 5f, 9.2f, StringAlignment.Far);
            public TextBox Descuento { get; } = new TextBox(122f, 0f, 15f, 5f, 9.2f, StringAlignment.Far);
            public TextBox PrecioUnitario { get; } = new TextBox(141f, 0f, 23f, 5f, 9.2f, StringAlignment.Far);
            public TextBox Total { get; } = new TextBox(171f, 0f, 24f, 5f, 9.2f, StringAlignment.Far);
        }

        private sealed class TotalsLayout
        {
            /// <summary>
            /// The amount-in-words box takes up to 3 lines of 70 characters, spaced 4 mm apart.
            /// </summary>
            public TextBox TotalLetras { get; } = new TextBox(8f, 207f, 122f, 4f, 8.6f, StringAlignment.Near, 4f);
            public TextBox SubtotalGravado { get; } = new TextBox(173f, 194.5f, 24f, 5f, 10.5f, StringAlignment.Far);
            public TextBox ImpoExo { get; } = new TextBox(173f, 200.5f, 24f, 5f, 10.5f, StringAlignment.Far);
            public TextBox Exento { get; } = new TextBox(173f, 210.5f, 24f, 5f, 10.5f, StringAlignment.Far);
            public TextBox Subtotal15 { get; } = new TextBox(173f, 218.5f, 24f, 5f, 10.5f, StringAlignment.Far);
            public TextBox Subtotal18 { get; } = new TextBox(173f, 225.5f, 24f, 5f, 10.5f, StringAlignment.Far);
            public TextBox Isv15 { get; } = new TextBox(173f, 231.5f, 24f, 5f, 10.5f, StringAlignment.Far);
            public TextBox Isv18 { get; } = new TextBox(173f, 237.5f, 24f, 5f, 10.5f, StringAlignment.Far);
            public TextBox Total { get; } = new TextBox(173f, 243.5f, 24f, 5f, 10.5f, StringAlignment.Far);
        }

        /// <summary>
        /// An immutable rectangle in millimetres, with a font size in points, an alignment, a
        /// wrapped-line spacing and a wrap mode.
        /// </summary>
        private sealed class TextBox
        {
            /// <summary>
            /// Without an explicit line height, the box height is used as the line spacing.
            /// </summary>
            public TextBox(float left, float top, float width, float height, float fontSize, StringAlignment alignment)
                : this(left, top, width, height, fontSize, alignment, height)
            {
            }

            public TextBox(float left, float top, float width, float height, float fontSize, StringAlignment alignment, float lineHeight)
                : this(left, top, width, height, fontSize, alignment, lineHeight, false)
            {
            }

            public TextBox(float left, float top, float width, float height, float fontSize, StringAlignment alignment, float lineHeight, bool noWrap)
            {
                Left = left;
                Top = top;
                Width = width;
                Height = height;
                FontSize = fontSize;
                Alignment = alignment;
                LineHeight = lineHeight;
                NoWrap = noWrap;
            }

            public float Left { get; }
            public float Top { get; }
            public float Width { get; }
            public float Height { get; }
            public float FontSize { get; }
            public StringAlignment Alignment { get; }
            public float LineHeight { get; }
            public bool NoWrap { get; }

            /// <summary>
            /// Returns a copy moved to a new top with a new font size. Left, width, height,
            /// alignment, line spacing and wrap mode are kept.
            /// </summary>
            public TextBox At(float top, float fontSize)
            {
                return new TextBox(Left, top, Width, Height, fontSize, Alignment, LineHeight, NoWrap);
            }

            /// <summary>
            /// Like the two-argument At, but the height is also replaced.
            /// </summary>
            public TextBox At(float top, float fontSize, float height)
            {
                return new TextBox(Left, top, Width, height, fontSize, Alignment, LineHeight, NoWrap);
            }
        }
    }
}
