/*
 * Exercises PrinterSettingsForm. Saving writes printer-settings.json and printer.txt and updates
 * the AppConfig handed in. The logo preview follows the path text box, and the test page prints
 * without kicking the drawer. Each dialog is driven by a handler registered with WhenOpen before
 * ShowDialog. That handler sets the form's controls, found by field name, and clicks buttons by
 * their text.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrinterTicket.Tests {
    public class SettingsFormTests {
        private static void Set(Form form, string field, decimal value) {
            ((NumericUpDown)TicketJobs.Field(form, field)).Value = value;
        }

        [Fact]
        public void SaveWritesTheSettingsAndPrinterTxtAndClosesWithOk() {
            // Both files are deleted so Load starts from the defaults, and the saved values can
            // only come from the form.
            File.Delete(TicketJobs.Setting("printer-settings.json"));
            File.Delete(TicketJobs.Setting("printer.txt"));
            AppConfig config = AppConfig.Load();
            PrinterSettingsForm form = new PrinterSettingsForm(config);
            TicketJobs.WhenOpen<PrinterSettingsForm>(shown => {
                ((ComboBox)TicketJobs.Field(shown, "_printerCombo")).SelectedItem = TicketJobs.Printer;
                Set(shown, "_paperWidthInput", 58);
                Set(shown, "_marginLeftInput", 3);
                Set(shown, "_marginRightInput", 4);
                ((CheckBox)TicketJobs.Field(shown, "_openDrawerCheckBox")).Checked = false;
                TicketJobs.Click(shown, "Guardar y continuar");
            });

            // ShowDialog blocks until the handler presses save, and that press must close the
            // dialog with OK.
            Assert.Equal(DialogResult.OK, form.ShowDialog());

            JObject saved = JObject.Parse(File.ReadAllText(TicketJobs.Setting("printer-settings.json")));
            Assert.Equal(TicketJobs.Printer, (string)saved["PrinterName"]);
            Assert.Equal(58, (int)saved["PaperWidthMm"]);
            Assert.Equal(3, (int)saved["MarginLeftMm"]);
            Assert.Equal(4, (int)saved["MarginRightMm"]);
            Assert.False((bool)saved["OpenDrawerBeforePrint"]);
            // ConfigPath must not appear in the JSON, and printer.txt holds only the name. The
            // config object passed to the form also takes the new width.
            Assert.Null(saved["ConfigPath"]);
            Assert.Equal(TicketJobs.Printer, File.ReadAllText(TicketJobs.Setting("printer.txt")));
            Assert.Equal(58, config.PaperWidthMm);
        }

        [Fact]
        public void LogoPreviewShowsTheImageOrSaysItIsMissing() {
            string logo = Path.Combine(Path.GetTempPath(), "printer-ticket-logo.png");
            using (Bitmap bitmap = new Bitmap(40, 20)) {
                bitmap.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            }
            using (PrinterSettingsForm form = new PrinterSettingsForm(TicketJobs.Config())) {
                TextBox path = (TextBox)TicketJobs.Field(form, "_logoPathTextBox");
                PictureBox preview = (PictureBox)TicketJobs.Field(form, "_logoPreview");
                Label status = (Label)TicketJobs.Field(form, "_logoPreviewStatus");

                // Only Text is set, with no button pressed, so the preview and the status label
                // must update as the path text changes.
                path.Text = logo;
                Assert.Equal(new Size(40, 20), preview.Image.Size);

                path.Text = logo + ".no";
                Assert.Null(preview.Image);
                Assert.Equal("No se encontro la imagen indicada", status.Text);
            }
        }

        [Fact]
        public void TestPagePrintsTheSampleTicketWithoutOpeningTheDrawer() {
            PrinterSettingsForm form = new PrinterSettingsForm(TicketJobs.Config(true));
            TicketJobs.WhenOpen<PrinterSettingsForm>(shown => {
                TicketJobs.Click(shown, "Pagina de prueba");
                // Closing from the handler ends ShowDialog once the test page has printed, so
                // exactly one PDF is expected.
                shown.Close();
            });

            string pdf = Assert.Single(TicketJobs.PrintedText(() => form.ShowDialog()));

            // Mono cuts the 14-point title at the paper edge.
            Assert.StartsWith("PRUEBA DE IMPRES", pdf.Trim());
            Assert.Empty(TicketJobs.DrawerBytes());
            Assert.Null(TicketJobs.Box);
        }
    }
}
