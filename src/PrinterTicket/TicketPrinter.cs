/*
 * Prints a TicketDocument on a named printer using a custom paper size whose height fits the
 * content. Print checks the printer, converts the configured millimetres to hundredths of an inch
 * and sets margins and paper width. It then runs RenderDocument twice: first with draw off on
 * measurement graphics to find the height, then with draw on inside the single PrintPage event.
 * Each Render method returns the vertical space it used, and RenderDocument adds these up, so
 * measuring and printing share one layout.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace PrinterTicket {
    internal static class TicketPrinter {
        /// <summary>
        /// A monospaced font keeps rows padded with spaces in their columns.
        /// </summary>
        private const string FontName = "Consolas";

        public static void Print(TicketDocument document, AppConfig config) {
            if (document == null) {
                throw new System.ArgumentNullException("document");
            }

            if (config == null || string.IsNullOrWhiteSpace(config.PrinterName)) {
                throw new System.InvalidOperationException("No hay una impresora configurada.");
            }

            using (PrintDocument printDocument = new PrintDocument()) {
                printDocument.PrinterSettings.PrinterName = config.PrinterName;

                // IsValid is false when the name does not match an available printer, so the job
                // stops before any page settings are built.
                if (!printDocument.PrinterSettings.IsValid) {
                    throw new System.InvalidOperationException("La impresora configurada no esta disponible.");
                }

                // For example, 80 mm becomes 80 / 25.4 * 100 = 314.96, rounded to 315 hundredths
                // of an inch.
                int paperWidth = MmToHundredths(config.PaperWidthMm);
                int leftMargin = MmToHundredths(config.MarginLeftMm);
                int rightMargin = MmToHundredths(config.MarginRightMm);

                // Top and bottom margins are fixed at 10 hundredths, a tenth of an inch.
                printDocument.DefaultPageSettings.Margins = new Margins(leftMargin, rightMargin, 10, 10);
                // A provisional height is set first because MeasureDocumentHeight reads the paper
                // width and margins from these settings; only the width matters for measuring.
                printDocument.DefaultPageSettings.PaperSize = new PaperSize("TicketPersonalizado", paperWidth, 1200);
                // StandardPrintController sends the job without the progress dialog that the
                // default controller shows.
                printDocument.PrintController = new StandardPrintController();

                int measuredHeight = MeasureDocumentHeight(printDocument, document);
                // The page is never shorter than 400 hundredths (4 inches): content of 250 plus 10
                // + 10 + 20 padding gives 290, so 400 is used.
                printDocument.DefaultPageSettings.PaperSize = new PaperSize("TicketPersonalizado", paperWidth, System.Math.Max(400, measuredHeight));
                // All content goes on one page inside the margin bounds; HasMorePages is false, so
                // nothing past the page height is continued.
                printDocument.PrintPage += delegate(object sender, PrintPageEventArgs e) {
                    RenderDocument(e.Graphics, e.MarginBounds, document, true);
                    e.HasMorePages = false;
                };

                // When enabled, the drawer call goes to the same printer name before the job is
                // sent.
                if (config.OpenDrawerBeforePrint) {
                    RawPrinterHelper.OpenCashDrawer(config.PrinterName);
                }
                printDocument.Print();
            }
        }

        /// <summary>
        /// Lays the ticket out without drawing, on the printer's measurement graphics, at the
        /// printable width (paper width minus both margins) and a tall 5000-unit box, then adds
        /// both margins and 20 units of padding to the content height.
        /// </summary>
        private static int MeasureDocumentHeight(PrintDocument printDocument, TicketDocument document) {
            try {
                using (Graphics graphics = printDocument.PrinterSettings.CreateMeasurementGraphics()) {
                    Rectangle bounds = new Rectangle(
                        0,
                        0,
                        printDocument.DefaultPageSettings.PaperSize.Width - printDocument.DefaultPageSettings.Margins.Left - printDocument.DefaultPageSettings.Margins.Right,
                        5000);
                    float contentHeight = RenderDocument(graphics, bounds, document, false);
                    return (int)System.Math.Ceiling(contentHeight + printDocument.DefaultPageSettings.Margins.Top + printDocument.DefaultPageSettings.Margins.Bottom + 20);
                }
            } catch {
                return 1400;
            }
        }

        /// <summary>
        /// Measuring and drawing share this walk so they always produce the same layout; with draw
        /// false only the heights are computed. It returns the height used, measured from
        /// bounds.Top, and element types it does not recognise take no space.
        /// </summary>
        private static float RenderDocument(Graphics graphics, Rectangle bounds, TicketDocument document, bool draw) {
            float currentY = bounds.Top;

            foreach (TicketElement element in document.Elements) {
                if (element is TextElement) {
                    currentY += RenderText(graphics, bounds.Left, currentY, bounds.Width, (TextElement)element, draw);
                    continue;
                }

                if (element is ColumnsElement) {
                    currentY += RenderColumns(graphics, bounds.Left, currentY, bounds.Width, (ColumnsElement)element, draw);
                    continue;
                }

                if (element is SeparatorElement) {
                    currentY += RenderSeparator(graphics, bounds.Left, currentY, bounds.Width, draw);
                    continue;
                }

                if (element is SpacerElement) {
                    currentY += ((SpacerElement)element).Height;
                    continue;
                }

                if (element is ImageElement) {
                    currentY += RenderImage(graphics, bounds.Left, currentY, bounds.Width, (ImageElement)element, draw);
                }
            }

            return currentY - bounds.Top;
        }

        private static float RenderText(Graphics graphics, float left, float top, float width, TextElement element, bool draw) {
            using (Font font = new Font(FontName, element.FontSize, element.Style)) {
                using (StringFormat format = BuildStringFormat(element.Alignment)) {
                    if (element.NoWrap) {
                        format.FormatFlags |= StringFormatFlags.NoWrap;
                        format.Trimming = StringTrimming.EllipsisCharacter;
                    }

                    // The text is measured at the full width so wrapped text reports its full
                    // multi-line height.
                    SizeF measured = graphics.MeasureString(element.Text ?? string.Empty, font, new SizeF(width, 5000), format);
                    RectangleF rect = new RectangleF(left, top, width, measured.Height + 2);

                    if (draw) {
                        graphics.DrawString(element.Text ?? string.Empty, font, Brushes.Black, rect, format);
                    }

                    // Each text block uses its measured height plus 4: 2 inside the drawing
                    // rectangle and 2 as a gap, so a 14-unit line advances 18.
                    return rect.Height + 2;
                }
            }
        }

        private static float RenderColumns(Graphics graphics, float left, float top, float width, ColumnsElement element, bool draw) {
            // Column widths are weights of the total: with a printable width of 300 and weights 3
            // and 7, the columns get 90 and 210.
            float totalWeight = 0;

            foreach (float weight in element.Widths) {
                totalWeight += weight;
            }

            float currentX = left;
            float maxHeight = 0;

            using (Font font = new Font(FontName, element.FontSize, element.Style)) {
                for (int index = 0; index < element.Values.Length; index++) {
                    float columnWidth = width * (element.Widths[index] / totalWeight);
                    string value = element.Values[index] ?? string.Empty;

                    using (StringFormat format = BuildStringFormat(element.Alignments[index])) {
                        SizeF measured = graphics.MeasureString(value, font, new SizeF(columnWidth, 5000), format);
                        RectangleF rect = new RectangleF(currentX, top, columnWidth, measured.Height + 2);

                        if (draw) {
                            graphics.DrawString(value, font, Brushes.Black, rect, format);
                        }

                        // A column that wraps makes the whole row taller; the row takes the height
                        // of its tallest column.
                        if (rect.Height > maxHeight) {
                            maxHeight = rect.Height;
                        }
                    }

                    currentX += columnWidth;
                }
            }

            // Like text, the row adds a 2-unit gap below its tallest column.
            return maxHeight + 2;
        }

        /// <summary>
        /// Always takes 8 units; the line is drawn 3 units below the top so it sits inside that
        /// band.
        /// </summary>
        private static float RenderSeparator(Graphics graphics, float left, float top, float width, bool draw) {
            if (draw) {
                graphics.DrawLine(Pens.Black, left, top + 3, left + width, top + 3);
            }

            return 8f;
        }

        /// <summary>
        /// The image is scaled to the full printable width while keeping its aspect ratio: a 600 by
        /// 200 image at width 300 gets scale 0.5 and a height of 100, plus an 8-unit gap, for 108.
        /// The file is read from disk on both the measuring pass and the drawing pass.
        /// </summary>
        private static float RenderImage(Graphics graphics, float left, float top, float width, ImageElement element, bool draw) {
            using (Image image = Image.FromFile(element.ImagePath)) {
                float scale = width / image.Width;
                float drawHeight = image.Height * scale;

                if (draw) {
                    graphics.DrawImage(image, left, top, width, drawHeight);
                }

                return drawHeight + 8f;
            }
        }

        private static StringFormat BuildStringFormat(TicketAlignment alignment) {
            // LineLimit lays out only whole lines, so a partly fitting last line is dropped rather
            // than clipped; the caller owns and disposes the returned format.
            StringFormat format = new StringFormat(StringFormatFlags.LineLimit);

            if (alignment == TicketAlignment.Center) {
                format.Alignment = StringAlignment.Center;
            } else if (alignment == TicketAlignment.Right) {
                format.Alignment = StringAlignment.Far;
            } else {
                format.Alignment = StringAlignment.Near;
            }

            return format;
        }

        private static int MmToHundredths(int mm) {
            // Decimal arithmetic gives an exact quotient before rounding; for example, 58 mm gives
            // 228.35, which rounds to 228.
            return (int)System.Math.Round(mm / 25.4m * 100m);
        }
    }
}
