/*
 * A printable ticket held as data: TicketDocument keeps an ordered list of element objects that
 * its Add methods append, and TicketPrinter walks that list top to bottom, reading each element's
 * properties to measure and draw it. Nothing here draws or loads files, apart from the existence
 * check made when a logo is added.
 */
using System.Collections.Generic;
using System.Drawing;

namespace PrinterTicket {
    internal enum TicketAlignment {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Common base with no members; the printer chooses how to render an element by testing its
    /// runtime type.
    /// </summary>
    internal abstract class TicketElement {
    }

    internal class TextElement : TicketElement {
        public string Text { get; set; }
        public TicketAlignment Alignment { get; set; }
        public float FontSize { get; set; }
        public FontStyle Style { get; set; }
        /// <summary>
        /// When set, the text is kept to a single line and trimmed with an ellipsis instead of
        /// wrapping.
        /// </summary>
        public bool NoWrap { get; set; }
    }

    /// <summary>
    /// Values, Widths and Alignments are read in parallel by index; Widths are relative weights,
    /// not absolute sizes.
    /// </summary>
    internal class ColumnsElement : TicketElement {
        public string[] Values { get; set; }
        public float[] Widths { get; set; }
        public TicketAlignment[] Alignments { get; set; }
        public float FontSize { get; set; }
        public FontStyle Style { get; set; }
    }

    internal class SeparatorElement : TicketElement {
    }

    internal class SpacerElement : TicketElement {
        /// <summary>
        /// Added straight to the vertical position, in the page's drawing units, with nothing
        /// drawn.
        /// </summary>
        public float Height { get; set; }
    }

    internal class ImageElement : TicketElement {
        public string ImagePath { get; set; }
    }

    internal class TicketDocument {
        public List<TicketElement> Elements { get; private set; }

        public TicketDocument() {
            Elements = new List<TicketElement>();
        }

        /// <summary>
        /// A blank or missing path is skipped silently, so callers can pass a configured logo path
        /// unchecked; the file is only checked here and read again at print time.
        /// </summary>
        public void AddLogo(string imagePath) {
            if (string.IsNullOrWhiteSpace(imagePath) || !System.IO.File.Exists(imagePath)) {
                return;
            }

            Elements.Add(new ImageElement {
                ImagePath = imagePath
            });
        }

        public void AddText(string text, TicketAlignment alignment = TicketAlignment.Left, float fontSize = 8.5f, FontStyle style = FontStyle.Regular, bool noWrap = false) {
            // A null text is stored as an empty string, which still takes up one line of height
            // when printed.
            Elements.Add(new TextElement {
                Text = text ?? string.Empty,
                Alignment = alignment,
                FontSize = fontSize,
                Style = style,
                NoWrap = noWrap
            });
        }

        /// <summary>
        /// The arrays are stored as given with no length checks; the renderer indexes Widths and
        /// Alignments with each Values index, so both must be at least as long as Values.
        /// </summary>
        public void AddColumns(string[] values, float[] widths, TicketAlignment[] alignments, float fontSize = 8.5f, FontStyle style = FontStyle.Regular) {
            Elements.Add(new ColumnsElement {
                Values = values,
                Widths = widths,
                Alignments = alignments,
                FontSize = fontSize,
                Style = style
            });
        }

        public void AddSeparator() {
            Elements.Add(new SeparatorElement());
        }

        public void AddSpacer(float height = 8f) {
            Elements.Add(new SpacerElement {
                Height = height
            });
        }
    }
}
