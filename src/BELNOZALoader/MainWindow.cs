/*
 * Lets the user pick a firmware archive by file dialog, typed path, drag and drop or command-line
 * argument, checks it with CbzFile and reads its manifest to learn the module type, which decides
 * whether loading is allowed and which FirmwareLoader subclass is built. The load button sets up
 * that loader from the shared serial settings, the mode radio buttons and the menu toggles, saves
 * the user settings and runs LoadFirmware on a thread-pool thread. The loader's events are posted
 * back to the UI thread with BeginInvoke to drive the progress bar, the status label and the
 * re-enabling of the form. The same SerialSettings object is edited by the combo boxes and the
 * advanced dialog, and the Settings menu also adds or removes the shell file association for the
 * firmware extension.
 */
using System;

using System.Drawing;
using System.IO.Ports;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using VelveNix;
using VelveNix.belnoza311;
using SerialLib;

namespace BELNOZALoader {
    public partial class MainWindow : Form {

        /// <summary>
        /// Shared serial settings, changed in place by the combo box handlers and the advanced
        /// dialog and written to the user settings on each load; the loader gets its own
        /// SerialSettings built from it.
        /// </summary>
        public SerialSettings ss;
        /// <summary>
        /// A new dialog is created on every call to showAdvancedSerialPortSettings.
        /// </summary>
        private AdvancedSerialSettings advancedSettings;

        /// <summary>
        /// Texts shown in lbl_fileInfo for a rejected path, for an unrecognised module, and as the
        /// prefix before the manifest version.
        /// </summary>
        private const string invalidPath = "Invalid path or .cbz file!";
        private const string unknownModule = "Unknown module in manifest!";
        private const string version = "Version:";


        /// <summary>
        /// Set up at the end of the constructor; the Settings menu item toggles it between created
        /// and removed.
        /// </summary>
        private FileAssociation cbzExt = new FileAssociation();

        /// <summary>
        /// Written only by txt_fileName_TextChanged; picks the loader class in bt_load_Click, where
        /// UNKNOWN makes the click return without loading.
        /// </summary>
        private ModuleType mModuleType = ModuleType.UNKNOWN;

        /// <summary>
        /// The parameterless constructor assigns LastPath to the text box, so the given filename is
        /// set afterwards and replaces it, which again runs validation through TextChanged.
        /// </summary>
        public MainWindow(String filename)
            : this() {
            txt_fileName.Text = filename;
        }

        /// <summary>
        /// When the requested family is not installed the Font reports another name, so comparing
        /// f.Name tells whether Segoe UI was found before the form font is replaced.
        /// </summary>
        private void SetFont() {
            string fontToUse = "Segoe UI";
            Font f = new Font(fontToUse, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
            if(f.Name == fontToUse) {
                this.Font = f;
            } else {
                this.Font = new Font("Microsoft Sans Serif;", 8.25f, FontStyle.Regular, GraphicsUnit.Point);
            }
        }
        public MainWindow() {
            InitializeComponent();
            SetFont();

            // Taken after the font is set, so the form cannot be shrunk below the size it has now.
            MinimumSize = this.Size;


            lbl_fileInfo.Text = "";
            // The designer leaves the text box empty, so load controls normally start disabled;
            // they are enabled once LastPath is assigned below and passes validation.
            if(txt_fileName.Text == "") {
                disableLoadGUI();
            } else {
                txt_fileName_TextChanged(null, null);
            }

            toolStripStatusLabel1.Text = "";
            // Title shows the product name and assembly version.
            this.Text = Application.ProductName + " " + Info.GetAssemblyVersion();

            // Sets the themecolors for the menu.
            menuStrip1.Renderer = new ToolStripProfessionalRenderer(new TanColorTable());
            this.MinimumSize = this.Size;


            // Load serial settings
            
            ss = Properties.Settings.Default.SerialSettings;

            // First run with no stored settings: the defaults are saved at once, so later reads of
            // the setting find a value.
            if (ss == null) {
                ss = new SerialSettings();
                ss.Comport = "COM1";
                ss.Baudrate = 57600;
                ss.Databits = 8;
                ss.Parity = Parity.None;
                ss.Stopbits = StopBits.One;
                ss.Handshake = Handshake.RequestToSend;
                Properties.Settings.Default.SerialSettings = ss;
                Properties.Settings.Default.Save();
            }


            // Only ports reported now are listed; if the stored port is missing nothing is
            // selected and ss.Comport keeps the stored name. Selecting a match fires
            // SelectedIndexChanged, which writes the same name back into ss.
            foreach (string name in SmartSerialPort.GetPortNames()) {
                cb_comPortBasic.Items.Add(name);
                if (name.Equals(ss.Comport)) {
                    cb_comPortBasic.SelectedItem = name;
                }
            }

            // First holds the numeric rate compared with ss.Baudrate; selecting the matching entry
            // writes that same rate back through cb_baudRateBasic_SelectedIndexChanged.
            foreach (SerialLib.Tuple<int, String> tup in SerialSettingsConfig.Baudrates) {
                tup.ToStringFirst = false;
                cb_baudRateBasic.Items.Add(tup);
                if (ss.Baudrate == tup.First) {
                    cb_baudRateBasic.SelectedItem = tup;
                }
            }

            tsmi_maximizeLoadBaudRate.ToolTipText = Properties.Resources.MaximizeBaudRateToolTip;

            // Get latest/last CBZ file that was loaded
            txt_fileName.Text = Properties.Settings.Default.LastPath;
            // Assigning the text fires TextChanged, so the last used file is checked and the load
            // controls enabled only if it is still a valid archive.
            tsmi_maximizeLoadBaudRate.Checked = Properties.Settings.Default.MaximizeLoadSpeed;

            // The open command passes the chosen file as an argument, which reaches the filename
            // constructor.
            cbzExt.Extension = Properties.Resources.CbzFileEnding;
            cbzExt.FullName = "eltaTo firmware file";
            cbzExt.ProperName = "cbz file";
            // The shell replaces %1 with the path of the file being opened. Both paths are quoted,
            // so that spaces in them do not split the command line.
            cbzExt.AddCommand("open", "\"" + Application.ExecutablePath + "\" \"%1\"");
            // Menu text and check mark follow whether the association exists now.
            updateFileExtMenuItem();
        }

        /// <summary>
        /// If GetDirectoryName throws on the current text, the dialog opens on the Desktop;
        /// CheckFileExists rejects names that do not exist.
        /// </summary>
        private void bt_chooseFile_Click(object sender, EventArgs e) {
            openFileDialog1.Filter = String.Format("WLAN SPA firmware files (*.{0})|*.{0}", Properties.Resources.CbzFileEnding);
            try {
                openFileDialog1.InitialDirectory = Path.GetDirectoryName(txt_fileName.Text);
            } catch (Exception) {
                openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            openFileDialog1.FileName = "";
            openFileDialog1.CheckFileExists = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                // TextChanged does not fire when the text is unchanged, so clearing it first makes
                // re-picking the same file read and validate it again.
                txt_fileName.Text = "";
                txt_fileName.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Unlike DisableUI, file selection and the menu toggles stay usable, so the user can still
        /// choose another file.
        /// </summary>
        private void disableLoadGUI() {
            gb_Mode.Enabled = false;
            gb_SerialSettings.Enabled = false;
            tsmi_advancedComPortSettings.Enabled = false;
            bt_load.Enabled = false;
        }

        private void enableLoadGUI() {
            gb_Mode.Enabled = true;
            gb_SerialSettings.Enabled = true;
            tsmi_advancedComPortSettings.Enabled = true;
            bt_load.Enabled = true;
        }

        /// <summary>
        /// Runs on every edit of the path; nothing is read from the archive until VerifyCbzFile
        /// accepts it.
        /// </summary>
        private void txt_fileName_TextChanged(object sender, EventArgs e) {
            if (!CbzFile.VerifyCbzFile(txt_fileName.Text)) {
                lbl_fileInfo.Text = invalidPath;
                lbl_fileInfo.ForeColor = Color.Red;
                disableLoadGUI();
                return;
            }

            Manifest tmpManifest = CbzFile.GetManifest(txt_fileName.Text);
            // Shows the module string, then "Version:" and the manifest version, separated by a
            // comma.
            lbl_fileInfo.Text = tmpManifest.ModuleString + ", " + version + " " + tmpManifest.Version;
            lbl_fileInfo.ForeColor = Color.Black;

            mModuleType = tmpManifest.ModuleType;

            
            // A readable archive with an unknown module still blocks loading, and its manifest
            // text is replaced by the error.
            if (mModuleType != ModuleType.UNKNOWN) {
                enableLoadGUI();
            } else {
                disableLoadGUI();
                lbl_fileInfo.ForeColor = Color.Red;
                lbl_fileInfo.Text = unknownModule;
            }
        }

        /// <summary>
        /// Set only by the Ctrl+P handler around a direct call to bt_load_Click; both places clear
        /// it so the next Load button press is not a production load.
        /// </summary>
        private bool productionMode = false;

        /// <summary>
        /// Mode precedence: NORMAL by default, RESCUE if its radio button is checked, and
        /// PRODUCTION overrides both.
        /// </summary>
        private void bt_load_Click(object sender, EventArgs e) {
            FirmwareLoader fwl = null;

            if (mModuleType == ModuleType.BELNOZA311G) {
                fwl = new FirmwareLoaderBelnoza311();
            } else if (mModuleType == ModuleType.SYTAREN) {
                fwl = new VelveNix.sytaren.FirmwareLoaderSytaren();
            } else {
                return;
            }

            fwl.LoadMode = LoadingMode.NORMAL;

            if (rb_RescueMode.Checked) {
                fwl.LoadMode = LoadingMode.RESCUE;
            }

            if (productionMode) {
                fwl.LoadMode = LoadingMode.PRODUCTION;
                productionMode = false;
            }

            // All handlers are attached before LoadFirmware is queued, so no event from the load
            // is missed.
            fwl.Synchronizing += new EventHandler(Synchronizing);

            fwl.CbzFileName = txt_fileName.Text;
            fwl.SerialSettings = new SerialSettings(ss);
            fwl.MaximizeLoadSpeed = tsmi_maximizeLoadBaudRate.Checked;
            fwl.EraseFlashMemory = tsmi_eraseFlashMemory.Checked;
            fwl.FirmwareDownloadStart += new FirmwareLoader.FirmwareDownloadStartEventHandler(FirmwareDownloadStart);
            fwl.FirmwareDownloadStop += new EventHandler(FirmwareDownloadStop);
            fwl.FirmwareDownloading += new FirmwareLoader.FirmwareDownloadingEventHandler(FirmwareDownloading);
            fwl.FirmwareDownloadStatus += new FirmwareLoader.FirmwareDownloadStatusEventHandler(FirmwareDownloadStatus);

            // Clears the bar left by a previous run before the new one starts.
            pb_fwDownload.Value = 0;

            // The whole form stays locked until FirmwareDownloadStop runs EnableUI.
            DisableUI();

            // Save settings
            Properties.Settings.Default.LastPath = txt_fileName.Text;
            Properties.Settings.Default.MaximizeLoadSpeed = tsmi_maximizeLoadBaudRate.Checked;
            Properties.Settings.Default.SerialSettings = ss;
            // A failed save is only written to the console; the load still starts.
            try {
                Properties.Settings.Default.Save();
            } catch (Exception exc) {
                Console.WriteLine(exc);
            }
            // LoadFirmware runs on a thread-pool thread, so the handlers below can be called off
            // the UI thread.
            ThreadPool.QueueUserWorkItem(fwl.LoadFirmware);
        }

        /// <summary>
        /// Shows a running marquee while the loader synchronises; FirmwareDownloadStart switches
        /// the bar back to blocks.
        /// </summary>
        private void Synchronizing(object sender, EventArgs e) {
            
            // BeginInvoke reposts the same call to the UI thread and returns at once, so the
            // worker thread does not wait for the form.
            if (this.InvokeRequired) {
                BeginInvoke(new EventHandler(Synchronizing), sender, e);
                return;
            }
            pb_fwDownload.Style = ProgressBarStyle.Marquee;
            pb_fwDownload.MarqueeAnimationSpeed = 50;
            
        }

        private void FirmwareDownloadStart(object sender, FirmwareDownloadStartEventArgs e) {
            
            if (this.InvokeRequired) {
                BeginInvoke(new FirmwareLoader.FirmwareDownloadStartEventHandler(FirmwareDownloadStart),
                    sender, e);
                return;
            }

            pb_fwDownload.Style = ProgressBarStyle.Blocks;
            // Each FirmwareDownloading event adds stepSize to the value; for fwSize 1000 and
            // stepSize 100, ten events fill the bar.
            pb_fwDownload.Maximum = e.fwSize;
            
        }

        /// <summary>
        /// EnableUI is called only here, so the form stays locked until the loader raises this
        /// event.
        /// </summary>
        private void FirmwareDownloadStop(object sender, EventArgs e) {
            if (this.InvokeRequired) {
                BeginInvoke(new EventHandler(FirmwareDownloadStop),
                    sender, e);
                return;
            }
            EnableUI();
            pb_fwDownload.Value = 0;
        }

        private void FirmwareDownloading(object sender, FirmwareDownloadingEventArgs e) {
            if (this.InvokeRequired) {
                BeginInvoke(new FirmwareLoader.FirmwareDownloadingEventHandler(FirmwareDownloading),
                    sender, e);
                return;
            }
            // Step is set on every event because each event carries its own step size.
            pb_fwDownload.Step = e.stepSize;
            pb_fwDownload.PerformStep();
        }

        private void FirmwareDownloadStatus(object sender, FirmwareDownloadStatusEventArgs e) {
            
            if (this.InvokeRequired) {
                BeginInvoke(new FirmwareLoader.FirmwareDownloadStatusEventHandler(FirmwareDownloadStatus),
                    sender, e);
                return;
            }
            
            toolStripStatusLabel1.Text = e.statusMsg;
            // A failure turns the status text red and empties the bar; any other status turns it
            // back to black.
            if (e.smode == StatusMode.FAILED) {
                toolStripStatusLabel1.ForeColor = Color.Red;
                pb_fwDownload.Style = ProgressBarStyle.Blocks;
                pb_fwDownload.Value = 0;

            } else {
                toolStripStatusLabel1.ForeColor = Color.Black;
            }
        }

        private void bt_Advanced_Click(object sender, EventArgs e) {
            showAdvancedSerialPortSettings();
        }

        /// <summary>
        /// The dialog receives ss; afterwards the combo boxes are set to match ss, and each
        /// selection writes the value back through its change handler. A port no longer listed
        /// leaves the selection as it was.
        /// </summary>
        private void showAdvancedSerialPortSettings() {
            advancedSettings = new AdvancedSerialSettings(ss);
            advancedSettings.ShowDialog(this);
            foreach (String com in cb_comPortBasic.Items) {
                if (com.Equals(ss.Comport)) {
                    cb_comPortBasic.SelectedItem = com;
                    break;
                }
            }
            foreach (SerialLib.Tuple<int, String> tup in cb_baudRateBasic.Items) {
                tup.ToStringFirst = false;
                if (ss.Baudrate == tup.First) {
                    cb_baudRateBasic.SelectedItem = tup;
                }
            }
        }

        private void cb_comPortBasic_SelectedIndexChanged(object sender, EventArgs e) {
            ss.Comport = cb_comPortBasic.SelectedItem.ToString();
        }

        private void cb_baudRateBasic_SelectedIndexChanged(object sender, EventArgs e) {
            // First is the numeric baud rate stored in the settings.
            ss.Baudrate = ((SerialLib.Tuple<int, String>)cb_baudRateBasic.SelectedItem).First;
        }

        /// <summary>
        /// Only a dropped file that VerifyCbzFile accepts gets the copy cursor; otherwise the drop
        /// is refused.
        /// </summary>
        private void MainWindow_DragEnter(object sender, DragEventArgs e) {
            bool fileOK = CbzFile.VerifyCbzFile(GetFilenameFromDragEvent(e));

            if (e.Data.GetDataPresent(DataFormats.FileDrop) && fileOK) {
                e.Effect = DragDropEffects.Copy;
            } else {
                e.Effect = DragDropEffects.None;
            }
        }

        private void MainWindow_DragDrop(object sender, DragEventArgs e) {
            txt_fileName.Text = GetFilenameFromDragEvent(e);
        }

        /// <summary>
        /// Returns the first dropped path, or an empty string when there is no file list or reading
        /// it throws.
        /// </summary>
        private string GetFilenameFromDragEvent(DragEventArgs e) {
            string txtName = "";
            try {
                Array data = ((Array)e.Data.GetData(DataFormats.FileDrop));
                if (data != null) {
                    txtName = data.GetValue(0).ToString();
                }
            } catch (Exception) {

            }
            return txtName;
        }


        /// <summary>
        /// Locks file selection and both menu toggles as well, unlike disableLoadGUI, so nothing
        /// can change during a load.
        /// </summary>
        void DisableUI() {
            gb_FileSelect.Enabled = false;
            gb_Mode.Enabled = false;
            gb_SerialSettings.Enabled = false;
            tsmi_advancedComPortSettings.Enabled = false;
            bt_load.Enabled = false;
            tsmi_maximizeLoadBaudRate.Enabled = false;
            tsmi_eraseFlashMemory.Enabled = false;
        }

        void EnableUI() {
            gb_FileSelect.Enabled = true;
            gb_Mode.Enabled = true;
            gb_SerialSettings.Enabled = true;
            tsmi_advancedComPortSettings.Enabled = true;
            bt_load.Enabled = true;
            tsmi_maximizeLoadBaudRate.Enabled = true;
            tsmi_eraseFlashMemory.Enabled = true;
        }

        /// <summary>
        /// Rescue mode locks the baud rate and the advanced settings; the port can still be chosen.
        /// </summary>
        void RescueModeGUIUpdate(bool rescueOn) {
            if (rescueOn) {
                cb_baudRateBasic.Enabled = false;
                bt_Advanced.Enabled = false;
                tsmi_advancedComPortSettings.Enabled = false;
            } else {
                cb_baudRateBasic.Enabled = true;
                bt_Advanced.Enabled = true;
                tsmi_advancedComPortSettings.Enabled = true;
            }
        }

        void rb_RescueMode_CheckedChanged(object sender, EventArgs e) {
            RescueModeGUIUpdate(rb_RescueMode.Checked);
        }

        private void pictureBox1_Click(object sender, EventArgs e) {
            ShowAboutBox();
        }

        #region MenuStrip Stuff

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {

        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e) {
            ShowAboutBox();
        }

        private void ShowAboutBox() {
            AboutBox ab = new AboutBox();
            ab.ShowDialog(this);
        }
        #endregion

        private void MainWindow_Load(object sender, EventArgs e) {

        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
            Application.Exit();
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e) {
            ShowAboutBox();
        }

        private void advancedComPortSettingsToolStripMenuItem_Click(object sender, EventArgs e) {
            showAdvancedSerialPortSettings();
        }

        /// <summary>
        /// CheckOnClick has already flipped the check when this runs, so Checked means it was just
        /// switched on; anything but Yes in FlashWarning clears it again, while switching it off
        /// needs no confirmation.
        /// </summary>
        private void tsmi_eraseFlashMemory_Click(object sender, EventArgs e) {
            if (tsmi_eraseFlashMemory.Checked) {
                FlashWarning fw = new FlashWarning();
                DialogResult dlr = fw.ShowDialog();
                if (dlr == DialogResult.Yes) {
                    tsmi_eraseFlashMemory.Checked = true;
                } else {
                    tsmi_eraseFlashMemory.Checked = false;
                }
            }
        }

        private void txt_fileName_MouseHover(object sender, EventArgs e) {

        }

        /// <summary>
        /// Toggles the association between created and removed, then refreshes the menu item to
        /// match.
        /// </summary>
        private void tsmi_fileExtentionRegistration_Click(object sender, EventArgs e) {
            if (cbzExt.Exists()) {
                cbzExt.Remove();
            } else {
                cbzExt.Create();
            }
            updateFileExtMenuItem();
        }

        private void updateFileExtMenuItem() {
            if (cbzExt.Exists()) {
                tsmi_fileExtentionRegistration.Text = Properties.Resources.UnregisterFileEnding;
                tsmi_fileExtentionRegistration.Checked = true;
            } else {
                tsmi_fileExtentionRegistration.Text = Properties.Resources.RegisterFileEnding;
                tsmi_fileExtentionRegistration.Checked = false;
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e) {
            
            // Ctrl+P starts a load in production mode, only where Load itself could be clicked. The
            // form receives keys first because KeyPreview is set; other keys go on to the controls.
            if (e.Modifiers == Keys.Control || e.Modifiers == Keys.ControlKey) {
                if (e.KeyCode == Keys.P && bt_load.Enabled) {
                    productionMode = true;
                    // The click handler returns once the load is queued with its LoadMode already
                    // set, so clearing the flag afterwards does not affect the running load.
                    bt_load_Click(null, null);
                    productionMode = false;
                    e.Handled = true;
                }
            }
        }
    }
}
