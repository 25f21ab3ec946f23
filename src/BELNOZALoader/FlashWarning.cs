/*
 * Builds a fixed confirmation dialog in code warning that erasing wipes the whole flash memory,
 * settings included, before loading; Yes returns DialogResult.Yes and No returns DialogResult.No
 * when it is shown with ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BELNOZALoader {
    /// <summary>
    /// Asks before erasing is switched on; the answer is Yes or No.
    /// </summary>
    public class FlashWarning : Form {
        private Label lbl_warning;
        private Button bt_yes;
        private Button bt_no;

        public FlashWarning() {
            lbl_warning = new Label();
            bt_yes = new Button();
            bt_no = new Button();

            lbl_warning.Location = new Point(12, 12);
            lbl_warning.Size = new Size(290, 45);
            lbl_warning.Text = "Erasing wipes the module's whole flash memory, settings included, before "
                + "the firmware is loaded. Erase the flash memory on the next load?";

            bt_yes.Text = "Yes";
            bt_yes.DialogResult = DialogResult.Yes;
            bt_yes.Location = new Point(146, 64);
            bt_no.Text = "No";
            bt_no.DialogResult = DialogResult.No;
            bt_no.Location = new Point(227, 64);

            // No is both the accept and the cancel button, so neither Enter nor Escape can choose
            // erasing; Yes has to be pressed itself.
            AcceptButton = bt_no;
            CancelButton = bt_no;
            ClientSize = new Size(314, 99);
            Controls.Add(lbl_warning);
            Controls.Add(bt_yes);
            Controls.Add(bt_no);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Erase Flash Memory";
        }
    }
}
