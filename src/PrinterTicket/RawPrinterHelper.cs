/*
 * Opens a cash drawer by spooling a fixed ESC/POS command to a named printer as a one-off RAW
 * print job through the winspool API. OpenCashDrawer passes the command bytes to SendBytes.
 * SendBytes opens the printer, starts a level-1 document, writes the bytes inside a single page,
 * and then closes each stage in reverse order. Each stage runs only if the one before it
 * succeeded. The printer handle is closed in a finally block, and the caller never gets an
 * exception or a result.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinterTicket {
    /// <summary>
    /// Sends raw bytes to a printer through the Windows spooler, bypassing the driver, so ESC/POS
    /// commands reach the ticket printer as they are.
    /// </summary>
    internal static class RawPrinterHelper {
        /// <summary>
        /// ESC p 0 25 250: pulse on drawer pin 2, 25 * 2 ms on and 250 * 2 ms off.
        /// </summary>
        private static readonly byte[] CashDrawerKick = new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA };

        /// <summary>
        /// Sequential layout and this field order must match the native DOC_INFO_1 structure.
        /// Because this is a class, it is marshalled as a pointer to that structure, which is what
        /// StartDocPrinter expects at level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DocInfo1 {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDatatype;
        }

        /// <summary>
        /// ExactSpelling stops the runtime from looking for suffixed names, so the Ansi entry
        /// points are named outright to agree with the Ansi string marshalling.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern int StartDocPrinter(IntPtr printer, int level, [In] DocInfo1 docInfo);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

        public static void OpenCashDrawer(string printerName) {
            SendBytes(printerName, CashDrawerKick);
        }

        /// <summary>
        /// Spools the bytes as one RAW job; a step the spooler refuses ends the job quietly.
        /// </summary>
        private static void SendBytes(string printerName, byte[] bytes) {
            IntPtr printer;
            if (!OpenPrinter(printerName, out printer, IntPtr.Zero)) {
                return;
            }

            try {
                DocInfo1 docInfo = new DocInfo1 { pDocName = "PrinterTicket RAW", pDatatype = "RAW" };
                // StartDocPrinter returns the new job's id, or zero when the spooler refuses the
                // document. Leaving pOutputFile null sends the job to the printer instead of to a
                // file.
                if (StartDocPrinter(printer, 1, docInfo) != 0) {
                    if (StartPagePrinter(printer)) {
                        int written;
                        WritePrinter(printer, bytes, bytes.Length, out written);
                        EndPagePrinter(printer);
                    }
                    EndDocPrinter(printer);
                }
            } finally {
                ClosePrinter(printer);
            }
        }
    }
}
