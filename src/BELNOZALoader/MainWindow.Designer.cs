namespace BELNOZALoader {
    partial class MainWindow {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.gb_FileSelect = new System.Windows.Forms.GroupBox();
            this.lbl_fileInfo = new System.Windows.Forms.Label();
            this.bt_chooseFile = new System.Windows.Forms.Button();
            this.txt_fileName = new System.Windows.Forms.TextBox();
            this.gb_Mode = new System.Windows.Forms.GroupBox();
            this.rb_RescueMode = new System.Windows.Forms.RadioButton();
            this.rb_NormalMode = new System.Windows.Forms.RadioButton();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.pb_fwDownload = new System.Windows.Forms.ProgressBar();
            this.gb_SerialSettings = new System.Windows.Forms.GroupBox();
            this.bt_Advanced = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cb_baudRateBasic = new System.Windows.Forms.ComboBox();
            this.cb_comPortBasic = new System.Windows.Forms.ComboBox();
            this.bt_load = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_advancedComPortSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmi_maximizeLoadBaudRate = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_eraseFlashMemory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmi_fileExtentionRegistration = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.gb_FileSelect.SuspendLayout();
            this.gb_Mode.SuspendLayout();
            this.gb_SerialSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_FileSelect
            // 
            this.gb_FileSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gb_FileSelect.Controls.Add(this.lbl_fileInfo);
            this.gb_FileSelect.Controls.Add(this.bt_chooseFile);
            this.gb_FileSelect.Controls.Add(this.txt_fileName);
            this.gb_FileSelect.Location = new System.Drawing.Point(12, 24);
            this.gb_FileSelect.Name = "gb_FileSelect";
            this.gb_FileSelect.Size = new System.Drawing.Size(386, 64);
            this.gb_FileSelect.TabIndex = 0;
            this.gb_FileSelect.TabStop = false;
            this.gb_FileSelect.Text = "Select WLAN SPA firmware file (.cbz)";
            // 
            // lbl_fileInfo
            // 
            this.lbl_fileInfo.AutoSize = true;
            this.lbl_fileInfo.ForeColor = System.Drawing.Color.Black;
            this.lbl_fileInfo.Location = new System.Drawing.Point(6, 42);
            this.lbl_fileInfo.Name = "lbl_fileInfo";
            this.lbl_fileInfo.Size = new System.Drawing.Size(79, 13);
            this.lbl_fileInfo.TabIndex = 7;
            this.lbl_fileInfo.Text = "Information box";
            // 
            // bt_chooseFile
            // 
            this.bt_chooseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_chooseFile.Location = new System.Drawing.Point(347, 19);
            this.bt_chooseFile.Name = "bt_chooseFile";
            this.bt_chooseFile.Size = new System.Drawing.Size(33, 20);
            this.bt_chooseFile.TabIndex = 1;
            this.bt_chooseFile.Text = "...";
            this.bt_chooseFile.UseVisualStyleBackColor = true;
            this.bt_chooseFile.Click += new System.EventHandler(this.bt_chooseFile_Click);
            // 
            // txt_fileName
            // 
            this.txt_fileName.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.txt_fileName.Location = new System.Drawing.Point(6, 19);
            this.txt_fileName.Name = "txt_fileName";
            this.txt_fileName.Size = new System.Drawing.Size(335, 20);
            this.txt_fileName.TabIndex = 0;
            this.txt_fileName.TextChanged += new System.EventHandler(this.txt_fileName_TextChanged);
            this.txt_fileName.MouseHover += new System.EventHandler(this.txt_fileName_MouseHover);
            // 
            // gb_Mode
            // 
            this.gb_Mode.Controls.Add(this.rb_RescueMode);
            this.gb_Mode.Controls.Add(this.rb_NormalMode);
            this.gb_Mode.Location = new System.Drawing.Point(12, 94);
            this.gb_Mode.Name = "gb_Mode";
            this.gb_Mode.Size = new System.Drawing.Size(104, 72);
            this.gb_Mode.TabIndex = 1;
            this.gb_Mode.TabStop = false;
            this.gb_Mode.Text = "Select Mode";
            // 
            // rb_RescueMode
            // 
            this.rb_RescueMode.AutoSize = true;
            this.rb_RescueMode.Location = new System.Drawing.Point(7, 43);
            this.rb_RescueMode.Name = "rb_RescueMode";
            this.rb_RescueMode.Size = new System.Drawing.Size(92, 17);
            this.rb_RescueMode.TabIndex = 1;
            this.rb_RescueMode.TabStop = true;
            this.rb_RescueMode.Text = "Rescue Mode";
            this.rb_RescueMode.UseVisualStyleBackColor = true;
            this.rb_RescueMode.CheckedChanged += new System.EventHandler(this.rb_RescueMode_CheckedChanged);
            // 
            // rb_NormalMode
            // 
            this.rb_NormalMode.AutoSize = true;
            this.rb_NormalMode.Checked = true;
            this.rb_NormalMode.Location = new System.Drawing.Point(7, 20);
            this.rb_NormalMode.Name = "rb_NormalMode";
            this.rb_NormalMode.Size = new System.Drawing.Size(88, 17);
            this.rb_NormalMode.TabIndex = 0;
            this.rb_NormalMode.TabStop = true;
            this.rb_NormalMode.Text = "Normal Mode";
            this.rb_NormalMode.UseVisualStyleBackColor = true;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // pb_fwDownload
            // 
            this.pb_fwDownload.Location = new System.Drawing.Point(12, 201);
            this.pb_fwDownload.Name = "pb_fwDownload";
            this.pb_fwDownload.Size = new System.Drawing.Size(386, 13);
            this.pb_fwDownload.TabIndex = 3;
            // 
            // gb_SerialSettings
            // 
            this.gb_SerialSettings.Controls.Add(this.bt_Advanced);
            this.gb_SerialSettings.Controls.Add(this.label2);
            this.gb_SerialSettings.Controls.Add(this.label1);
            this.gb_SerialSettings.Controls.Add(this.cb_baudRateBasic);
            this.gb_SerialSettings.Controls.Add(this.cb_comPortBasic);
            this.gb_SerialSettings.Location = new System.Drawing.Point(122, 94);
            this.gb_SerialSettings.Name = "gb_SerialSettings";
            this.gb_SerialSettings.Size = new System.Drawing.Size(276, 72);
            this.gb_SerialSettings.TabIndex = 4;
            this.gb_SerialSettings.TabStop = false;
            this.gb_SerialSettings.Text = "Serial Settings";
            // 
            // bt_Advanced
            // 
            this.bt_Advanced.Location = new System.Drawing.Point(208, 44);
            this.bt_Advanced.Name = "bt_Advanced";
            this.bt_Advanced.Size = new System.Drawing.Size(62, 23);
            this.bt_Advanced.TabIndex = 4;
            this.bt_Advanced.Text = "More...";
            this.bt_Advanced.UseVisualStyleBackColor = true;
            this.bt_Advanced.Click += new System.EventHandler(this.bt_Advanced_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "BaudRate:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "ComPort:";
            // 
            // cb_baudRateBasic
            // 
            this.cb_baudRateBasic.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_baudRateBasic.FormattingEnabled = true;
            this.cb_baudRateBasic.Location = new System.Drawing.Point(71, 46);
            this.cb_baudRateBasic.Name = "cb_baudRateBasic";
            this.cb_baudRateBasic.Size = new System.Drawing.Size(103, 21);
            this.cb_baudRateBasic.TabIndex = 1;
            this.cb_baudRateBasic.SelectedIndexChanged += new System.EventHandler(this.cb_baudRateBasic_SelectedIndexChanged);
            // 
            // cb_comPortBasic
            // 
            this.cb_comPortBasic.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_comPortBasic.FormattingEnabled = true;
            this.cb_comPortBasic.Location = new System.Drawing.Point(71, 19);
            this.cb_comPortBasic.Name = "cb_comPortBasic";
            this.cb_comPortBasic.Size = new System.Drawing.Size(103, 21);
            this.cb_comPortBasic.TabIndex = 0;
            this.cb_comPortBasic.SelectedIndexChanged += new System.EventHandler(this.cb_comPortBasic_SelectedIndexChanged);
            // 
            // bt_load
            // 
            this.bt_load.Location = new System.Drawing.Point(336, 172);
            this.bt_load.Name = "bt_load";
            this.bt_load.Size = new System.Drawing.Size(62, 23);
            this.bt_load.TabIndex = 5;
            this.bt_load.Text = "Load";
            this.bt_load.UseVisualStyleBackColor = true;
            this.bt_load.Click += new System.EventHandler(this.bt_load_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = global::BELNOZALoader.Properties.Resources.eltaTo_logo;
            this.pictureBox1.Location = new System.Drawing.Point(12, 183);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(87, 12);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 220);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(410, 22);
            this.statusStrip1.TabIndex = 7;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(109, 17);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.menuStrip1.Size = new System.Drawing.Size(410, 21);
            this.menuStrip1.TabIndex = 8;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 17);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitToolStripMenuItem.Text = "&Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmi_advancedComPortSettings,
            this.toolStripSeparator1,
            this.tsmi_maximizeLoadBaudRate,
            this.tsmi_eraseFlashMemory,
            this.toolStripSeparator2,
            this.tsmi_fileExtentionRegistration});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(58, 17);
            this.settingsToolStripMenuItem.Text = "Settings";
            // 
            // tsmi_advancedComPortSettings
            // 
            this.tsmi_advancedComPortSettings.Name = "tsmi_advancedComPortSettings";
            this.tsmi_advancedComPortSettings.Size = new System.Drawing.Size(241, 22);
            this.tsmi_advancedComPortSettings.Text = "Advanced ComPort Settings...";
            this.tsmi_advancedComPortSettings.Click += new System.EventHandler(this.advancedComPortSettingsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(238, 6);
            // 
            // tsmi_maximizeLoadBaudRate
            // 
            this.tsmi_maximizeLoadBaudRate.CheckOnClick = true;
            this.tsmi_maximizeLoadBaudRate.Name = "tsmi_maximizeLoadBaudRate";
            this.tsmi_maximizeLoadBaudRate.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.M)));
            this.tsmi_maximizeLoadBaudRate.Size = new System.Drawing.Size(241, 22);
            this.tsmi_maximizeLoadBaudRate.Text = "Maximize Load Baudrate";
            // 
            // tsmi_eraseFlashMemory
            // 
            this.tsmi_eraseFlashMemory.CheckOnClick = true;
            this.tsmi_eraseFlashMemory.Name = "tsmi_eraseFlashMemory";
            this.tsmi_eraseFlashMemory.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
            this.tsmi_eraseFlashMemory.Size = new System.Drawing.Size(241, 22);
            this.tsmi_eraseFlashMemory.Text = "Erase Flash Memory";
            this.tsmi_eraseFlashMemory.Click += new System.EventHandler(this.tsmi_eraseFlashMemory_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(238, 6);
            // 
            // tsmi_fileExtentionRegistration
            // 
            this.tsmi_fileExtentionRegistration.Name = "tsmi_fileExtentionRegistration";
            this.tsmi_fileExtentionRegistration.Size = new System.Drawing.Size(241, 22);
            this.tsmi_fileExtentionRegistration.Text = "File registration strings";
            this.tsmi_fileExtentionRegistration.Click += new System.EventHandler(this.tsmi_fileExtentionRegistration_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem1});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 17);
            this.helpToolStripMenuItem.Text = "&Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem1
            // 
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            this.aboutToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.aboutToolStripMenuItem1.Text = "&About";
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem1_Click);
            // 
            // MainWindow
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(410, 242);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.bt_load);
            this.Controls.Add(this.gb_SerialSettings);
            this.Controls.Add(this.pb_fwDownload);
            this.Controls.Add(this.gb_Mode);
            this.Controls.Add(this.gb_FileSelect);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1024, 280);
            this.Name = "MainWindow";
            this.Text = "WLAN SPA Loader";
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainWindow_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainWindow_DragEnter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainWindow_KeyDown);
            this.gb_FileSelect.ResumeLayout(false);
            this.gb_FileSelect.PerformLayout();
            this.gb_Mode.ResumeLayout(false);
            this.gb_Mode.PerformLayout();
            this.gb_SerialSettings.ResumeLayout(false);
            this.gb_SerialSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gb_FileSelect;
        private System.Windows.Forms.Button bt_chooseFile;
        private System.Windows.Forms.TextBox txt_fileName;
        private System.Windows.Forms.GroupBox gb_Mode;
        private System.Windows.Forms.RadioButton rb_RescueMode;
        private System.Windows.Forms.RadioButton rb_NormalMode;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ProgressBar pb_fwDownload;
        private System.Windows.Forms.GroupBox gb_SerialSettings;
        private System.Windows.Forms.Button bt_Advanced;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cb_baudRateBasic;
        private System.Windows.Forms.ComboBox cb_comPortBasic;
        private System.Windows.Forms.Button bt_load;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbl_fileInfo;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmi_advancedComPortSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem tsmi_maximizeLoadBaudRate;
        private System.Windows.Forms.ToolStripMenuItem tsmi_eraseFlashMemory;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem tsmi_fileExtentionRegistration;
    }
}
