/*
 * A modal dialog that edits an AppConfig: the constructor builds a three-column, six-row table of
 * inputs, fills the printer list from the installed printers and draws the first logo preview.
 * Both action buttons go through TryBuildConfigFromInputs, which turns the inputs into a fresh
 * AppConfig. The test button prints a sample ticket through TicketDocument and TicketPrinter with
 * that temporary object and saves nothing. Save copies the values into the config the form was
 * given, calls Save and closes with DialogResult.OK. The logo preview holds its own Bitmap copy,
 * which is disposed on each refresh and when the form closes.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace PrinterTicket {
    internal class PrinterSettingsForm : System.Windows.Forms.Form {
        /// <summary>
        /// The instance that SaveButton_Click writes into and saves; when the caller passed a
        /// non-null config, the caller sees the new values on its own object after the dialog
        /// closes.
        /// </summary>
        private readonly AppConfig _config;
        private readonly System.Windows.Forms.ComboBox _printerCombo;
        private readonly System.Windows.Forms.NumericUpDown _paperWidthInput;
        private readonly System.Windows.Forms.NumericUpDown _marginLeftInput;
        private readonly System.Windows.Forms.NumericUpDown _marginRightInput;
        private readonly System.Windows.Forms.TextBox _logoPathTextBox;
        private readonly System.Windows.Forms.CheckBox _openDrawerCheckBox;
        private readonly System.Windows.Forms.PictureBox _logoPreview;
        private readonly System.Windows.Forms.Label _logoPreviewStatus;

        public PrinterSettingsForm(AppConfig config) {
            // With a null argument the form edits a new default AppConfig that the caller holds no
            // reference to, though Save is still called on it.
            _config = config ?? new AppConfig();

            this.Text = "Configuracion de impresora";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new System.Drawing.Size(860, 520);

            System.Windows.Forms.Label title = new System.Windows.Forms.Label();
            title.Text = "Configura tu ticket termico";
            title.Dock = System.Windows.Forms.DockStyle.Top;
            title.Font = new System.Drawing.Font("Segoe UI", 14f, System.Drawing.FontStyle.Bold);
            title.Height = 44;

            System.Windows.Forms.Label subtitle = new System.Windows.Forms.Label();
            subtitle.Text = "Puedes elegir impresora, ancho real del papel, margenes y un logo opcional.";
            subtitle.Dock = System.Windows.Forms.DockStyle.Top;
            subtitle.Height = 50;

            // Column 0 is a fixed 150-pixel label column, column 1 stretches for the inputs, and
            // column 2 is a fixed 250-pixel column for the preview, the browse button and the
            // button stack.
            System.Windows.Forms.TableLayoutPanel formLayout = new System.Windows.Forms.TableLayoutPanel();
            formLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            formLayout.ColumnCount = 3;
            formLayout.RowCount = 6;
            formLayout.Padding = new System.Windows.Forms.Padding(16);
            formLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150f));
            formLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            formLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 250f));

            // Rows 0 to 4 (printer, width, left margin, right margin, logo) are 48 pixels each;
            // the sixth row is taller so the three stacked 34-pixel buttons fit beside the
            // checkbox.
            for (int i = 0; i < 5; i++) {
                formLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48f));
            }
            formLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 124f));

            _printerCombo = new System.Windows.Forms.ComboBox();
            _printerCombo.Dock = System.Windows.Forms.DockStyle.Fill;
            // DropDownList lets the user pick only names that LoadPrinters added, so SelectedItem
            // is either null or an installed printer name.
            _printerCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

            _paperWidthInput = new System.Windows.Forms.NumericUpDown();
            _paperWidthInput.Dock = System.Windows.Forms.DockStyle.Left;
            // Minimum and Maximum must be set before Value, because NumericUpDown throws when
            // Value falls outside its range; with the default maximum of 100, a saved width of 110
            // would throw if assigned first. A saved width outside 48 to 120 still makes this
            // constructor throw.
            _paperWidthInput.Minimum = 48;
            _paperWidthInput.Maximum = 120;
            _paperWidthInput.Value = _config.PaperWidthMm;
            _paperWidthInput.Width = 120;

            _marginLeftInput = new System.Windows.Forms.NumericUpDown();
            _marginLeftInput.Dock = System.Windows.Forms.DockStyle.Left;
            // Margins accept 0 to 20 mm, and a saved margin outside that range throws on the Value
            // assignment below for the same reason as the width.
            _marginLeftInput.Minimum = 0;
            _marginLeftInput.Maximum = 20;
            _marginLeftInput.Value = _config.MarginLeftMm;
            _marginLeftInput.Width = 120;

            _marginRightInput = new System.Windows.Forms.NumericUpDown();
            _marginRightInput.Dock = System.Windows.Forms.DockStyle.Left;
            _marginRightInput.Minimum = 0;
            _marginRightInput.Maximum = 20;
            _marginRightInput.Value = _config.MarginRightMm;
            _marginRightInput.Width = 120;

            _logoPathTextBox = new System.Windows.Forms.TextBox();
            _logoPathTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            // The text is assigned before the TextChanged handler is attached, so
            // RefreshLogoPreview does not run here while _logoPreview is still null; the first
            // preview is drawn explicitly at the end of the constructor.
            _logoPathTextBox.Text = _config.LogoPath ?? string.Empty;
            // Every change, whether typed or set by the browse dialog, reloads the preview, so
            // typing a path checks the file on each keystroke.
            _logoPathTextBox.TextChanged += delegate { RefreshLogoPreview(); };

            _openDrawerCheckBox = new System.Windows.Forms.CheckBox();
            _openDrawerCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            _openDrawerCheckBox.Text = "Abrir cajon antes de imprimir";
            _openDrawerCheckBox.Checked = _config.OpenDrawerBeforePrint;
            _openDrawerCheckBox.AutoSize = true;

            System.Windows.Forms.Button browseButton = new System.Windows.Forms.Button();
            browseButton.Text = "Buscar...";
            browseButton.Dock = System.Windows.Forms.DockStyle.Fill;
            browseButton.Click += new System.EventHandler(BrowseLogoButton_Click);

            System.Windows.Forms.Button saveButton = new System.Windows.Forms.Button();
            saveButton.Text = "Guardar y continuar";
            saveButton.Width = 170;
            saveButton.Height = 34;
            saveButton.Click += new System.EventHandler(SaveButton_Click);

            System.Windows.Forms.Button testButton = new System.Windows.Forms.Button();
            testButton.Text = "Pagina de prueba";
            testButton.Width = 170;
            testButton.Height = 34;
            testButton.Click += new System.EventHandler(TestButton_Click);

            System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button();
            cancelButton.Text = "Cerrar";
            cancelButton.Width = 170;
            cancelButton.Height = 34;
            // Closing a modal dialog without setting DialogResult leaves the result as Cancel,
            // which tells the caller nothing was saved.
            cancelButton.Click += delegate { this.Close(); };

            System.Windows.Forms.FlowLayoutPanel optionsPanel = new System.Windows.Forms.FlowLayoutPanel();
            optionsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            optionsPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            optionsPanel.WrapContents = false;
            optionsPanel.AutoSize = false;
            optionsPanel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            optionsPanel.Controls.Add(saveButton);
            optionsPanel.Controls.Add(testButton);
            optionsPanel.Controls.Add(cancelButton);

            // Enter runs the save handler and Escape runs the close handler.
            this.AcceptButton = saveButton;
            this.CancelButton = cancelButton;

            System.Windows.Forms.GroupBox previewGroup = new System.Windows.Forms.GroupBox();
            previewGroup.Text = "Vista previa del logo";
            previewGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            previewGroup.Padding = new System.Windows.Forms.Padding(10);

            System.Windows.Forms.Panel previewSurface = new System.Windows.Forms.Panel();
            previewSurface.Dock = System.Windows.Forms.DockStyle.Fill;
            previewSurface.BackColor = System.Drawing.Color.White;

            _logoPreview = new System.Windows.Forms.PictureBox();
            _logoPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            // Zoom scales the logo to fit the box while keeping its aspect ratio.
            _logoPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            _logoPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

            _logoPreviewStatus = new System.Windows.Forms.Label();
            _logoPreviewStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            _logoPreviewStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _logoPreviewStatus.ForeColor = System.Drawing.Color.DimGray;
            _logoPreviewStatus.BackColor = System.Drawing.Color.White;
            _logoPreviewStatus.Text = "Selecciona una imagen";

            // The picture box and the status label fill the same white panel; RefreshLogoPreview
            // keeps exactly one of them visible.
            previewSurface.Controls.Add(_logoPreview);
            previewSurface.Controls.Add(_logoPreviewStatus);
            previewGroup.Controls.Add(previewSurface);

            formLayout.Controls.Add(BuildLabel("Impresora"), 0, 0);
            formLayout.Controls.Add(_printerCombo, 1, 0);
            // The printer list spans the input and right columns because row 0 has nothing else in
            // column 2.
            formLayout.SetColumnSpan(_printerCombo, 2);

            formLayout.Controls.Add(BuildLabel("Ancho papel (mm)"), 0, 1);
            formLayout.Controls.Add(_paperWidthInput, 1, 1);
            // The preview spans rows 1 to 3, beside the three narrow numeric inputs.
            formLayout.Controls.Add(previewGroup, 2, 1);
            formLayout.SetRowSpan(previewGroup, 3);

            formLayout.Controls.Add(BuildLabel("Margen izquierdo"), 0, 2);
            formLayout.Controls.Add(_marginLeftInput, 1, 2);

            formLayout.Controls.Add(BuildLabel("Margen derecho"), 0, 3);
            formLayout.Controls.Add(_marginRightInput, 1, 3);

            formLayout.Controls.Add(BuildLabel("Logo"), 0, 4);
            formLayout.Controls.Add(_logoPathTextBox, 1, 4);
            formLayout.Controls.Add(browseButton, 2, 4);

            formLayout.Controls.Add(BuildLabel("Opciones"), 0, 5);
            formLayout.Controls.Add(_openDrawerCheckBox, 1, 5);
            formLayout.Controls.Add(optionsPanel, 2, 5);

            // The Fill table is added first and the title last, so docking places the title at the
            // very top, the subtitle under it, and the table in the remaining space.
            this.Controls.Add(formLayout);
            this.Controls.Add(subtitle);
            this.Controls.Add(title);

            // The printer list is loaded after all controls exist; the preview is refreshed by
            // hand because setting the logo text earlier raised no event.
            LoadPrinters();
            RefreshLogoPreview();
        }

        /// <summary>
        /// Builds a row caption that fills its table cell with the text left-aligned and vertically
        /// centred.
        /// </summary>
        private static System.Windows.Forms.Label BuildLabel(string text) {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.Text = text;
            label.Dock = System.Windows.Forms.DockStyle.Fill;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            return label;
        }

        private void LoadPrinters() {
            // Clearing first keeps a repeated call from listing printers twice.
            _printerCombo.Items.Clear();

            foreach (string printerName in PrinterSettings.InstalledPrinters) {
                _printerCombo.Items.Add(printerName);
            }

            // With no printers installed nothing is selected, so SelectedItem stays null and both
            // Save and the test print stop at the warning in TryBuildConfigFromInputs.
            if (_printerCombo.Items.Count == 0) {
                return;
            }

            // The saved printer is selected only when its name is still installed; otherwise the
            // first printer is selected, so saving then replaces a missing saved printer with that
            // first one.
            if (!string.IsNullOrWhiteSpace(_config.PrinterName) && _printerCombo.Items.Contains(_config.PrinterName)) {
                _printerCombo.SelectedItem = _config.PrinterName;
            } else {
                _printerCombo.SelectedIndex = 0;
            }
        }

        private void BrowseLogoButton_Click(object sender, System.EventArgs e) {
            // Only an OK result changes the path, and setting the text raises TextChanged, which
            // refreshes the preview. The filter limits what the dialog shows, but the text box
            // itself accepts any path.
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog()) {
                dialog.Filter = "Imagenes|*.png;*.jpg;*.jpeg;*.bmp";
                dialog.CheckFileExists = true;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    _logoPathTextBox.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Prints a sample ticket with the values currently on screen, without saving them, so
        /// widths and margins can be calibrated before committing.
        /// </summary>
        private void TestButton_Click(object sender, System.EventArgs e) {
            AppConfig tempConfig;

            // Passing false lets a missing logo file through; AddLogo then skips it and the sample
            // prints without a logo.
            if (!TryBuildConfigFromInputs(false, out tempConfig)) {
                return;
            }

            // The drawer is forced off for the test print whatever the checkbox says, so a test
            // never triggers the drawer call in TicketPrinter.
            tempConfig.OpenDrawerBeforePrint = false;

            // Any failure while building or printing, such as an unavailable printer, is shown in
            // an error box instead of leaving the click handler.
            try {
                TicketDocument document = new TicketDocument();
                document.AddLogo(tempConfig.LogoPath);
                document.AddText("PRUEBA DE IMPRESION", TicketAlignment.Center, 14f, System.Drawing.FontStyle.Bold);
                document.AddText("PrinterTicket", TicketAlignment.Center, 10f, System.Drawing.FontStyle.Bold);
                document.AddSpacer(8f);
                // Weights 3 and 7 give the label 30 % of the printable width and the value 70 %,
                // with the value right-aligned against the right margin.
                document.AddColumns(new string[] { "Impresora", tempConfig.PrinterName }, new float[] { 3f, 7f }, new TicketAlignment[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
                document.AddColumns(new string[] { "Ancho", tempConfig.PaperWidthMm + " mm" }, new float[] { 3f, 7f }, new TicketAlignment[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
                document.AddColumns(new string[] { "Margen izq.", tempConfig.MarginLeftMm + " mm" }, new float[] { 3f, 7f }, new TicketAlignment[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
                document.AddColumns(new string[] { "Margen der.", tempConfig.MarginRightMm + " mm" }, new float[] { 3f, 7f }, new TicketAlignment[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
                document.AddColumns(new string[] { "Fecha", System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") }, new float[] { 3f, 7f }, new TicketAlignment[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
                document.AddSeparator();
                // These rows are aligned with spaces, which only line up because TicketPrinter
                // draws all text in a monospaced font; on narrow paper they wrap.
                document.AddText("Cant Descripcion                P.Unit", TicketAlignment.Left, 8.2f, System.Drawing.FontStyle.Bold);
                document.AddSeparator();
                document.AddText("   1 Producto de prueba            25.00", TicketAlignment.Left, 8f);
                document.AddText("   2 Linea para revisar ajuste     10.00", TicketAlignment.Left, 8f);
                document.AddSeparator();
                // Weights 6 and 4 split the width 60 % for the caption and 40 % for the amount.
                document.AddColumns(new string[] { "Subtotal", "45.00" }, new float[] { 6f, 4f }, new TicketAlignment[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
                document.AddColumns(new string[] { "ISV", "0.00" }, new float[] { 6f, 4f }, new TicketAlignment[] { TicketAlignment.Left, TicketAlignment.Right }, 8.5f);
                document.AddText("TOTAL L. 45.00", TicketAlignment.Center, 12f, System.Drawing.FontStyle.Bold);
                document.AddSpacer(8f);
                document.AddText("Si este ticket sale bien,", TicketAlignment.Center, 8.5f);
                document.AddText("la configuracion ya quedo calibrada.", TicketAlignment.Center, 8.5f);

                // Only tempConfig is used here; _config and the saved settings stay as they were.
                TicketPrinter.Print(document, tempConfig);
            } catch (System.Exception ex) {
                System.Windows.Forms.MessageBox.Show(ex.Message, "PrinterTicket", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void SaveButton_Click(object sender, System.EventArgs e) {
            AppConfig config;

            // Passing true rejects a logo path that does not exist, so only an empty logo or an
            // existing file is saved.
            if (!TryBuildConfigFromInputs(true, out config)) {
                return;
            }

            // Values are copied field by field into the existing object rather than replacing it,
            // so the caller's reference gets them.
            _config.PrinterName = config.PrinterName;
            _config.PaperWidthMm = config.PaperWidthMm;
            _config.MarginLeftMm = config.MarginLeftMm;
            _config.MarginRightMm = config.MarginRightMm;
            _config.LogoPath = config.LogoPath;
            _config.OpenDrawerBeforePrint = config.OpenDrawerBeforePrint;
            _config.Save();

            // Setting OK before closing is how a ShowDialog caller learns that the settings were
            // saved.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Returns false after showing a warning, leaving config null; on success returns a new
        /// AppConfig built from the inputs.
        /// </summary>
        private bool TryBuildConfigFromInputs(bool requireExistingLogo, out AppConfig config) {
            config = null;

            if (_printerCombo.SelectedItem == null) {
                System.Windows.Forms.MessageBox.Show("Selecciona una impresora para continuar.", "PrinterTicket", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            // A blank or whitespace path becomes null, and any other path is trimmed, so "
            // logo.png " is stored as "logo.png".
            string logoPath = string.IsNullOrWhiteSpace(_logoPathTextBox.Text) ? null : _logoPathTextBox.Text.Trim();

            // An empty logo always passes; the file check runs only when the caller asks for it
            // and a path was given.
            if (requireExistingLogo && !string.IsNullOrWhiteSpace(logoPath) && !System.IO.File.Exists(logoPath)) {
                System.Windows.Forms.MessageBox.Show("La ruta del logo no existe.", "PrinterTicket", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            config = new AppConfig();
            config.PrinterName = _printerCombo.SelectedItem.ToString();
            // The NumericUpDown values are decimals and are converted to whole millimetres here.
            config.PaperWidthMm = System.Convert.ToInt32(_paperWidthInput.Value);
            config.MarginLeftMm = System.Convert.ToInt32(_marginLeftInput.Value);
            config.MarginRightMm = System.Convert.ToInt32(_marginRightInput.Value);
            config.LogoPath = logoPath;
            config.OpenDrawerBeforePrint = _openDrawerCheckBox.Checked;
            // The form does not edit ConfigPath, so it is carried over from the current config.
            config.ConfigPath = _config.ConfigPath;
            return true;
        }

        private void RefreshLogoPreview() {
            // The previous preview is detached before Dispose so the picture box never holds a
            // disposed image while painting.
            if (_logoPreview.Image != null) {
                System.Drawing.Image oldImage = _logoPreview.Image;
                _logoPreview.Image = null;
                oldImage.Dispose();
            }

            // Uses the same blank-to-null and trim rule as TryBuildConfigFromInputs, so the
            // preview matches what would be saved.
            string logoPath = string.IsNullOrWhiteSpace(_logoPathTextBox.Text) ? null : _logoPathTextBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(logoPath)) {
                _logoPreview.Visible = false;
                _logoPreviewStatus.Visible = true;
                _logoPreviewStatus.Text = "Selecciona una imagen para ver la vista previa";
                return;
            }

            if (!System.IO.File.Exists(logoPath)) {
                _logoPreview.Visible = false;
                _logoPreviewStatus.Visible = true;
                _logoPreviewStatus.Text = "No se encontro la imagen indicada";
                return;
            }

            try {
                // Image.FromFile keeps the file locked while the image is alive, so the picture is
                // copied into a new Bitmap and the source disposed, releasing the file while the
                // preview still shows it.
                using (System.Drawing.Image source = System.Drawing.Image.FromFile(logoPath)) {
                    _logoPreview.Image = new System.Drawing.Bitmap(source);
                }

                _logoPreview.Visible = true;
                _logoPreviewStatus.Visible = false;
            } catch {
                _logoPreview.Visible = false;
                _logoPreviewStatus.Visible = true;
                _logoPreviewStatus.Text = "No se pudo cargar la imagen";
            }
        }

        /// <summary>
        /// Releases the preview bitmap that the form created itself; the null check covers the case
        /// where no logo was ever shown.
        /// </summary>
        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e) {
            if (_logoPreview.Image != null) {
                _logoPreview.Image.Dispose();
                _logoPreview.Image = null;
            }

            base.OnFormClosed(e);
        }
    }
}
