/*
 * Builds a small fixed-size dialog in code: one label with the product name and this assembly's
 * version from Info, and an OK button. OK is the accept button and carries DialogResult.OK, so a
 * click or Enter closes a ShowDialog call with that result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BELNOZALoader {
    /// <summary>
    /// Shows the product name and version, closed with OK.
    /// </summary>
    public class AboutBox : Form {
        private Label lbl_product;
        private Button bt_ok;

        public AboutBox() {
            lbl_product = new Label();
            bt_ok = new Button();

            lbl_product.AutoSize = true;
            lbl_product.Location = new Point(12, 12);
            lbl_product.Text = Application.ProductName + "\r\nVersion " + Info.GetAssemblyVersion();

            bt_ok.Text = "OK";
            bt_ok.DialogResult = DialogResult.OK;
            bt_ok.Location = new Point(142, 60);

            AcceptButton = bt_ok;
            ClientSize = new Size(230, 95);
            Controls.Add(lbl_product);
            Controls.Add(bt_ok);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About " + Application.ProductName;
        }
    }
}
