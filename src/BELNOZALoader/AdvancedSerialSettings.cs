/*
 * Lets the user edit a SerialSettings object in place through six drop-down lists. The constructor
 * fills each list, adds the current value where the list might lack it and selects it. bt_ok_Click
 * then casts each selected item back to its type and writes all six into the very object the
 * caller passed, so the caller sees the change without any return value. Cancel only sets
 * DialogResult.Cancel and writes nothing.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

using SerialLib;

namespace BELNOZALoader {
    /// <summary>
    /// Edits every field of the SerialSettings instance it is given. OK writes the choices into
    /// that instance; Cancel leaves it as it was.
    /// </summary>
    public class AdvancedSerialSettings : Form {
        /// <summary>
        /// The caller's instance; it is written only in bt_ok_Click and never replaced.
        /// </summary>
        private SerialSettings ss;

        private ComboBox cb_comPort = new ComboBox();
        private ComboBox cb_baudRate = new ComboBox();
        private ComboBox cb_dataBits = new ComboBox();
        private ComboBox cb_parity = new ComboBox();
        private ComboBox cb_stopBits = new ComboBox();
        private ComboBox cb_handshake = new ComboBox();
        private Button bt_ok = new Button();
        private Button bt_cancel = new Button();

        public AdvancedSerialSettings(SerialSettings ss) {
            this.ss = ss;

            AddRow("ComPort:", cb_comPort, 0);
            AddRow("BaudRate:", cb_baudRate, 1);
            AddRow("DataBits:", cb_dataBits, 2);
            AddRow("Parity:", cb_parity, 3);
            AddRow("StopBits:", cb_stopBits, 4);
            AddRow("Handshake:", cb_handshake, 5);

            foreach (string name in SmartSerialPort.GetPortNames()) {
                cb_comPort.Items.Add(name);
            }
            // A saved port that is not present now is still offered, so OK keeps it.
            if (!cb_comPort.Items.Contains(ss.Comport)) {
                cb_comPort.Items.Add(ss.Comport);
            }
            cb_comPort.SelectedItem = ss.Comport;

            // The items are the plain int of each Baudrates tuple, not the tuple, so SelectedItem
            // matches ss.Baudrate as a boxed int and the int cast in bt_ok_Click holds. A saved
            // rate outside the table, such as 14400, is appended so it stays selected.
            foreach (SerialLib.Tuple<int, String> tup in SerialSettingsConfig.Baudrates) {
                cb_baudRate.Items.Add(tup.First);
            }
            if (!cb_baudRate.Items.Contains(ss.Baudrate)) {
                cb_baudRate.Items.Add(ss.Baudrate);
            }
            cb_baudRate.SelectedItem = ss.Baudrate;

            // Data bits are listed from 5 through 8, the range System.IO.Ports accepts.
            for (int bits = 5; bits <= 8; bits++) {
                cb_dataBits.Items.Add(bits);
            }
            cb_dataBits.SelectedItem = ss.Databits;

            // Enum.GetValues lists every defined Parity member, so any defined saved value finds
            // its item.
            foreach (Parity p in Enum.GetValues(typeof(Parity))) {
                cb_parity.Items.Add(p);
            }
            cb_parity.SelectedItem = ss.Parity;

            // StopBits.None is left out: a serial port refuses it.
            cb_stopBits.Items.Add(StopBits.One);
            cb_stopBits.Items.Add(StopBits.OnePointFive);
            cb_stopBits.Items.Add(StopBits.Two);
            cb_stopBits.SelectedItem = ss.Stopbits;

            foreach (Handshake h in Enum.GetValues(typeof(Handshake))) {
                cb_handshake.Items.Add(h);
            }
            cb_handshake.SelectedItem = ss.Handshake;

            bt_ok.Text = "OK";
            bt_ok.Location = new Point(76, 172);
            bt_ok.Click += new EventHandler(bt_ok_Click);
            bt_cancel.Text = "Cancel";
            bt_cancel.DialogResult = DialogResult.Cancel;
            bt_cancel.Location = new Point(157, 172);

            AcceptButton = bt_ok;
            CancelButton = bt_cancel;
            ClientSize = new Size(244, 207);
            Controls.Add(bt_ok);
            Controls.Add(bt_cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Advanced Serial Settings";
        }

        /// <summary>
        /// Places one label and list per row, 26 pixels apart: row 3 puts the label at y = 15 + 78
        /// = 93 and the list at y = 90, the 3-pixel offset lining the text up with the box.
        /// DropDownList limits each choice to the listed items, which keeps every SelectedItem of
        /// the type bt_ok_Click casts it to.
        /// </summary>
        private void AddRow(string text, ComboBox cb, int row) {
            Label lbl = new Label();
            lbl.AutoSize = true;
            lbl.Location = new Point(12, 15 + row * 26);
            lbl.Text = text;
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            cb.Location = new Point(92, 12 + row * 26);
            cb.Size = new Size(140, 21);
            Controls.Add(lbl);
            Controls.Add(cb);
        }

        /// <summary>
        /// Unlike Cancel, OK has no DialogResult of its own, so the six values are written first
        /// and only then is DialogResult set, which closes a dialog shown with ShowDialog.
        /// </summary>
        private void bt_ok_Click(object sender, EventArgs e) {
            ss.Comport = (string)cb_comPort.SelectedItem;
            ss.Baudrate = (int)cb_baudRate.SelectedItem;
            ss.Databits = (int)cb_dataBits.SelectedItem;
            ss.Parity = (Parity)cb_parity.SelectedItem;
            ss.Stopbits = (StopBits)cb_stopBits.SelectedItem;
            ss.Handshake = (Handshake)cb_handshake.SelectedItem;
            DialogResult = DialogResult.OK;
        }
    }
}
