/*
 * Drives MainWindow through its private controls and handlers on the Gui thread: start-up look,
 * reading packages, serial settings dialogs, rescue mode, the erase warning, saved settings,
 * file-type registration and the about box. The tests share Properties.Settings.Default and write
 * real user settings and HKEY_CURRENT_USER keys, so several clear SerialSettings first to start
 * from the defaults. Packages are built fresh in a temporary current directory by the package
 * makers.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using SerialLib;
using VelveNix.belnoza311;
using VelveNix.sytaren;
using Xunit;

namespace BELNOZALoader.Tests {
    public class MainWindowTests {
        /// <summary>
        /// The one synchronized settings instance; every window a test makes reads and writes it.
        /// </summary>
        private static Properties.Settings Settings { get { return Properties.Settings.Default; } }

        /// <summary>
        /// Makes a package with only the application image, the other five inputs null, and the
        /// given version string.
        /// </summary>
        private static string SytarenPackage(string dir, string version) {
            string cbz = Path.Combine(dir, "sytaren.cbz");
            Assert.True(CbzFileSytaren.CreateCBZFile(cbz, null, Files.WriteFile(dir, "app.bin", 1000, 1),
                null, null, null, null, version));
            return cbz;
        }

        [Fact]
        public void StartShowsTitleTanMenuAndLogoAndSavesDefaultSerialSettings() {
            Gui.Run(() => {
                // Clearing and saving the stored serial settings makes the window start from its
                // defaults and save them: after Reload the file holds 57600 baud and RequestToSend
                // handshake.
                Settings.SerialSettings = null;
                Settings.Save();
                using (MainWindow w = new MainWindow()) {
                    Assert.Equal("BELNOZALoader 1.0.0.0", w.Text);
                    ToolStripProfessionalRenderer r = (ToolStripProfessionalRenderer)Gui.Get<MenuStrip>(w, "menuStrip1").Renderer;
                    Assert.IsType<TanColorTable>(r.ColorTable);
                    Assert.NotNull(Gui.Get<PictureBox>(w, "pictureBox1").Image);
                    Assert.Equal("57600", Gui.Get<ComboBox>(w, "cb_baudRateBasic").Text);
                }
                // Reload re-reads the stored file, so the asserts see what the window saved, not
                // in-memory values.
                Settings.Reload();
                Assert.Equal(57600, Settings.SerialSettings.Baudrate);
                Assert.Equal(Handshake.RequestToSend, Settings.SerialSettings.Handshake);
            });
        }

        [Fact]
        public void APackageShowsItsModuleAndVersionAndEnablesLoading() {
            string dir = Files.TempDir();
            string sytaren = SytarenPackage(dir, "2.1");
            string belnoza = Path.Combine(dir, "belnoza.cbz");
            Assert.True(CbzFileBelnoza311.CreateCBZFile(belnoza, Files.WriteFile(dir, "b", 10, 1),
                Files.WriteFile(dir, "a", 10, 2), Files.WriteFile(dir, "f", 10, 3), "3.4"));
            Gui.Run(() => {
                using (MainWindow w = new MainWindow(sytaren)) {
                    Label info = Gui.Get<Label>(w, "lbl_fileInfo");
                    Assert.Equal("SYTAREN, Version: 2.1", info.Text);
                    Assert.Equal(Color.Black, info.ForeColor);
                    Assert.True(Gui.Get<Button>(w, "bt_load").Enabled);
                    Assert.True(Gui.Get<GroupBox>(w, "gb_SerialSettings").Enabled);

                    // A dropped file is checked on entry and taken on drop.
                    DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { belnoza }),
                        0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
                    // The handlers are called directly with one DragEventArgs: DragEnter sets Copy
                    // on it, and DragDrop then takes the path from its data.
                    Gui.Call(w, "MainWindow_DragEnter", w, drop);
                    Assert.Equal(DragDropEffects.Copy, drop.Effect);
                    Gui.Call(w, "MainWindow_DragDrop", w, drop);
                    Assert.Equal("BELNOZA311g, Version: 3.4", info.Text);
                    Assert.True(Gui.Get<Button>(w, "bt_load").Enabled);
                }
            });
        }

        [Fact]
        public void ABadFileOrAnUnknownModuleShowsRedAndDisablesLoading() {
            string dir = Files.TempDir();
            string good = SytarenPackage(dir, "1");
            string notCbz = Path.Combine(dir, "sytaren.zip");
            File.Copy(good, notCbz);
            string notZip = Files.WriteFile(dir, "junk.cbz", 300, 4);
            string unknown = Files.ManifestOnlyPackage(dir, "other.cbz", "module:OTHER\r\nversion:1\r\n");
            Gui.Run(() => {
                using (MainWindow w = new MainWindow(good)) {
                    TextBox path = Gui.Get<TextBox>(w, "txt_fileName");
                    Label info = Gui.Get<Label>(w, "lbl_fileInfo");
                    // Setting the good path first makes each bad path a real change of text, so
                    // the checks run again for each case: a missing file, a valid package named
                    // .zip, and random bytes named .cbz.
                    foreach (string bad in new[] { Path.Combine(dir, "missing.cbz"), notCbz, notZip }) {
                        path.Text = good;
                        path.Text = bad;
                        Assert.Equal("Invalid path or .cbz file!", info.Text);
                        Assert.Equal(Color.Red, info.ForeColor);
                        Assert.False(Gui.Get<Button>(w, "bt_load").Enabled);
                    }
                    // The path box gets its editing keys, and Ctrl+P loads nothing while Load is off.
                    KeyEventArgs delete = new KeyEventArgs(Keys.Delete);
                    // Delete is left unhandled for the path box; Ctrl+P while Load is off leaves
                    // the file group enabled, so no load began.
                    Gui.Call(w, "OnKeyDown", delete);
                    Assert.False(delete.Handled);
                    Gui.Call(w, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.P));
                    Assert.True(Gui.Get<GroupBox>(w, "gb_FileSelect").Enabled);
                    path.Text = good;
                    // A readable package whose module line names no known module gets its own
                    // message, and the mode group goes off along with Load.
                    path.Text = unknown;
                    Assert.Equal("Unknown module in manifest!", info.Text);
                    Assert.Equal(Color.Red, info.ForeColor);
                    Assert.False(Gui.Get<Button>(w, "bt_load").Enabled);
                    Assert.False(Gui.Get<GroupBox>(w, "gb_Mode").Enabled);
                }
            });
        }

        [Fact]
        public void AdvancedDialogOkChangesTheSettingsAndCancelDoesNot() {
            string cbz = SytarenPackage(Files.TempDir(), "1");
            Gui.Run(() => {
                // Cleared in memory only, not saved, so the window starts from default serial
                // settings.
                Settings.SerialSettings = null;
                using (MainWindow w = new MainWindow(cbz)) {
                    w.Show();
                    // The answer is queued before the click because the click returns only once
                    // the dialog closes. Lists come back in the order AddRow added them, so index
                    // 1 is the baud rate and 3 the parity.
                    Gui.Answer<AdvancedSerialSettings>(d => {
                        ComboBox[] boxes = Gui.Controls<ComboBox>(d).ToArray();
                        boxes[1].SelectedItem = 115200;
                        boxes[3].SelectedItem = Parity.Even;
                        Gui.Click(d, "OK");
                    });
                    Gui.Call(w, "bt_Advanced_Click", null, EventArgs.Empty);
                    Assert.Equal("115200", Gui.Get<ComboBox>(w, "cb_baudRateBasic").Text);
                    Assert.Equal(115200, w.ss.Baudrate);
                    Assert.Equal(Parity.Even, w.ss.Parity);

                    // Cancel goes through the menu item instead of the button; the 9600 picked
                    // must not reach w.ss.
                    Gui.Answer<AdvancedSerialSettings>(d => {
                        Gui.Controls<ComboBox>(d).ElementAt(1).SelectedItem = 9600;
                        Gui.Click(d, "Cancel");
                    });
                    Gui.Get<ToolStripMenuItem>(w, "tsmi_advancedComPortSettings").PerformClick();
                    Assert.Equal("115200", Gui.Get<ComboBox>(w, "cb_baudRateBasic").Text);
                    Assert.Equal(115200, w.ss.Baudrate);
                }
            });
        }

        [Fact]
        public void RescueModeDisablesTheBaudRateAndAdvancedSettings() {
            string cbz = SytarenPackage(Files.TempDir(), "1");
            Gui.Run(() => {
                using (MainWindow w = new MainWindow(cbz)) {
                    // In rescue mode the baud list, the advanced button and its menu item turn
                    // off; normal mode turns the first two back on.
                    Gui.Get<RadioButton>(w, "rb_RescueMode").Checked = true;
                    Assert.False(Gui.Get<ComboBox>(w, "cb_baudRateBasic").Enabled);
                    Assert.False(Gui.Get<Button>(w, "bt_Advanced").Enabled);
                    Assert.False(Gui.Get<ToolStripMenuItem>(w, "tsmi_advancedComPortSettings").Enabled);
                    Gui.Get<RadioButton>(w, "rb_NormalMode").Checked = true;
                    Assert.True(Gui.Get<ComboBox>(w, "cb_baudRateBasic").Enabled);
                    Assert.True(Gui.Get<Button>(w, "bt_Advanced").Enabled);
                }
            });
        }

        [Fact]
        public void ErasingAsksFirstAndOnlyYesKeepsItOn() {
            Gui.Run(() => {
                using (MainWindow w = new MainWindow()) {
                    // Each answer is queued just before its click: No leaves erasing unchecked,
                    // then Yes checks it.
                    ToolStripMenuItem erase = Gui.Get<ToolStripMenuItem>(w, "tsmi_eraseFlashMemory");
                    Gui.Answer<FlashWarning>(d => Gui.Click(d, "No"));
                    erase.PerformClick();
                    Assert.False(erase.Checked);
                    Gui.Answer<FlashWarning>(d => Gui.Click(d, "Yes"));
                    erase.PerformClick();
                    Assert.True(erase.Checked);
                }
            });
        }

        [Fact]
        public void ALoadSavesPathSerialSettingsAndMaximizeForTheNextStart() {
            string cbz = SytarenPackage(Files.TempDir(), "1");
            Gui.Run(() => {
                Settings.SerialSettings = null;
                using (MainWindow w = new MainWindow(cbz)) {
                    w.Show();
                    ToolStripMenuItem maximize = Gui.Get<ToolStripMenuItem>(w, "tsmi_maximizeLoadBaudRate");
                    // Three choices to be saved: maximize off, 230400 picked as a tuple item of
                    // the basic list, and a port name that cannot be opened, so the load fails.
                    maximize.Checked = false;
                    ComboBox baud = Gui.Get<ComboBox>(w, "cb_baudRateBasic");
                    baud.SelectedItem = baud.Items.Cast<SerialLib.Tuple<int, String>>().First(t => t.First == 230400);
                    w.ss.Comport = "/nonexistent/port";
                    Button load = Gui.Get<Button>(w, "bt_load");
                    load.PerformClick();
                    // No such port: the load fails in red and the controls come back.
                    ToolStripStatusLabel status = Gui.Get<ToolStripStatusLabel>(w, "toolStripStatusLabel1");
                    // The failure arrives through the message loop, so WaitFor pumps it until Load
                    // is enabled again.
                    Gui.WaitFor(() => load.Enabled);
                    Assert.Equal("Could not open comport /nonexistent/port", status.Text);
                    Assert.Equal(Color.Red, status.ForeColor);
                }
                // A second window made after Reload must show the path, maximize off, the baud
                // rate and the port saved by the failed load.
                Settings.Reload();
                using (MainWindow w = new MainWindow()) {
                    Assert.Equal(cbz, Gui.Get<TextBox>(w, "txt_fileName").Text);
                    Assert.False(Gui.Get<ToolStripMenuItem>(w, "tsmi_maximizeLoadBaudRate").Checked);
                    Assert.Equal("230400", Gui.Get<ComboBox>(w, "cb_baudRateBasic").Text);
                    Assert.Equal("/nonexistent/port", w.ss.Comport);
                }
            });
        }

        [Fact]
        public void RegisteringTheFileTypeFlipsTheMenuItem() {
            Gui.Run(() => {
                // Removes any .cbz key under the user's classes, with no error if absent, so the
                // item starts unregistered.
                Registry.CurrentUser.CreateSubKey(@"Software\Classes").DeleteSubKeyTree(".cbz", false);
                using (MainWindow w = new MainWindow()) {
                    ToolStripMenuItem item = Gui.Get<ToolStripMenuItem>(w, "tsmi_fileExtentionRegistration");
                    Assert.Equal("Register .cbz file ending", item.Text);
                    Assert.False(item.Checked);

                    item.PerformClick();
                    Assert.Equal("Unregister .cbz file ending", item.Text);
                    Assert.True(item.Checked);
                    using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes")) {
                        // .cbz points at the "cbz file" class, whose open command quotes the
                        // executable and %1, the path Main gets as args[0].
                        Assert.Equal("cbz file", classes.OpenSubKey(".cbz").GetValue(""));
                        Assert.Equal("\"" + Application.ExecutablePath + "\" \"%1\"",
                            classes.OpenSubKey(@"cbz file\shell\open\command").GetValue(""));
                    }

                    item.PerformClick();
                    Assert.Equal("Register .cbz file ending", item.Text);
                    Assert.False(item.Checked);
                    Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\.cbz"));
                }
            });
        }

        [Fact]
        public void TheLogoAndTheHelpMenuOpenTheAboutBox() {
            Gui.Run(() => {
                using (MainWindow w = new MainWindow()) {
                    w.Show();
                    // The first dialog adds its label text, the second only a bar, so the string
                    // proves both opened, in order.
                    string shown = "";
                    Gui.Answer<AboutBox>(d => { shown += d.Controls.OfType<Label>().First().Text; Gui.Click(d, "OK"); });
                    Gui.Call(w, "pictureBox1_Click", null, EventArgs.Empty);
                    Gui.Answer<AboutBox>(d => { shown += "|"; Gui.Click(d, "OK"); });
                    Gui.Get<ToolStripMenuItem>(w, "aboutToolStripMenuItem1").PerformClick();
                    Assert.Equal("BELNOZALoader\r\nVersion 1.0.0.0|", shown);
                }
            });
        }
    }
}
