namespace TALVALIO
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.deviceChooser = new System.Windows.Forms.ComboBox();
            this.deviceInfoLabel = new System.Windows.Forms.Label();
            this.firmwareInfoLabel = new System.Windows.Forms.Label();
            this.updateButton = new System.Windows.Forms.Button();
            this.logBox = new System.Windows.Forms.TextBox();
            this.devicePicture = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.fileDialog = new System.Windows.Forms.OpenFileDialog();
            this.devicePicturesList = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.fileUpdateCheck = new System.Windows.Forms.CheckBox();
            this.languagePanel = new System.Windows.Forms.Panel();
            this.pl_bt = new System.Windows.Forms.Button();
            this.en_bt = new System.Windows.Forms.Button();
            this.de_bt = new System.Windows.Forms.Button();
            this.testButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.devicePicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.languagePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // deviceChooser
            // 
            this.deviceChooser.BackColor = System.Drawing.Color.White;
            this.deviceChooser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deviceChooser.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.deviceChooser.ForeColor = System.Drawing.Color.DodgerBlue;
            this.deviceChooser.FormattingEnabled = true;
            this.deviceChooser.Location = new System.Drawing.Point(2, 2);
            this.deviceChooser.Name = "deviceChooser";
            this.deviceChooser.Size = new System.Drawing.Size(337, 21);
            this.deviceChooser.TabIndex = 0;
            this.deviceChooser.SelectedIndexChanged += new System.EventHandler(this.deviceChooser_SelectedIndexChanged);
            // 
            // deviceInfoLabel
            // 
            this.deviceInfoLabel.AutoSize = true;
            this.deviceInfoLabel.ForeColor = System.Drawing.Color.DodgerBlue;
            this.deviceInfoLabel.Location = new System.Drawing.Point(16, 46);
            this.deviceInfoLabel.Name = "deviceInfoLabel";
            this.deviceInfoLabel.Size = new System.Drawing.Size(101, 13);
            this.deviceInfoLabel.TabIndex = 2;
            this.deviceInfoLabel.Text = "Podłącz urządzenie";
            this.deviceInfoLabel.Visible = false;
            // 
            // firmwareInfoLabel
            // 
            this.firmwareInfoLabel.AutoSize = true;
            this.firmwareInfoLabel.ForeColor = System.Drawing.Color.DodgerBlue;
            this.firmwareInfoLabel.Location = new System.Drawing.Point(16, 196);
            this.firmwareInfoLabel.Name = "firmwareInfoLabel";
            this.firmwareInfoLabel.Size = new System.Drawing.Size(66, 13);
            this.firmwareInfoLabel.TabIndex = 3;
            this.firmwareInfoLabel.Text = "Plik firmware";
            this.firmwareInfoLabel.Visible = false;
            // 
            // updateButton
            // 
            this.updateButton.Enabled = false;
            this.updateButton.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.updateButton.FlatAppearance.BorderSize = 2;
            this.updateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.updateButton.ForeColor = System.Drawing.Color.DodgerBlue;
            this.updateButton.Location = new System.Drawing.Point(17, 212);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(341, 25);
            this.updateButton.TabIndex = 3;
            this.updateButton.Text = "Aktualizuj firmware";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // 
            // logBox
            // 
            this.logBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.logBox.BackColor = System.Drawing.Color.White;
            this.logBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.logBox.ForeColor = System.Drawing.Color.DodgerBlue;
            this.logBox.Location = new System.Drawing.Point(2, 2);
            this.logBox.Multiline = true;
            this.logBox.Name = "logBox";
            this.logBox.ReadOnly = true;
            this.logBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.logBox.Size = new System.Drawing.Size(337, 96);
            this.logBox.TabIndex = 4;
            // 
            // devicePicture
            // 
            this.devicePicture.Location = new System.Drawing.Point(382, 93);
            this.devicePicture.Name = "devicePicture";
            this.devicePicture.Size = new System.Drawing.Size(114, 160);
            this.devicePicture.TabIndex = 7;
            this.devicePicture.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label3.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label3.Location = new System.Drawing.Point(14, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(130, 25);
            this.label3.TabIndex = 5;
            this.label3.Text = "DORMELIA Update";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(383, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(113, 73);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // fileDialog
            // 
            this.fileDialog.DefaultExt = "bin";
            this.fileDialog.Filter = "firmware files (*.bin)|*.bin";
            // 
            // devicePicturesList
            // 
            this.devicePicturesList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("devicePicturesList.ImageStream")));
            this.devicePicturesList.TransparentColor = System.Drawing.Color.Transparent;
            this.devicePicturesList.Images.SetKeyName(0, "empty.png");
            this.devicePicturesList.Images.SetKeyName(1, "stark.png");
            this.devicePicturesList.Images.SetKeyName(2, "mark.png");
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.DodgerBlue;
            this.panel1.Controls.Add(this.deviceChooser);
            this.panel1.Location = new System.Drawing.Point(17, 62);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(341, 25);
            this.panel1.TabIndex = 11;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.DodgerBlue;
            this.panel2.Controls.Add(this.logBox);
            this.panel2.Location = new System.Drawing.Point(17, 93);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(341, 100);
            this.panel2.TabIndex = 12;
            // 
            // fileUpdateCheck
            // 
            this.fileUpdateCheck.AutoSize = true;
            this.fileUpdateCheck.ForeColor = System.Drawing.Color.DodgerBlue;
            this.fileUpdateCheck.Location = new System.Drawing.Point(19, 244);
            this.fileUpdateCheck.Name = "fileUpdateCheck";
            this.fileUpdateCheck.Size = new System.Drawing.Size(116, 17);
            this.fileUpdateCheck.TabIndex = 13;
            this.fileUpdateCheck.Text = "Aktualizacja z pliku";
            this.fileUpdateCheck.UseVisualStyleBackColor = true;
            this.fileUpdateCheck.CheckedChanged += new System.EventHandler(this.fileUpdateCheck_CheckedChanged);
            // 
            // languagePanel
            // 
            this.languagePanel.Controls.Add(this.pl_bt);
            this.languagePanel.Controls.Add(this.en_bt);
            this.languagePanel.Controls.Add(this.de_bt);
            this.languagePanel.Location = new System.Drawing.Point(199, 9);
            this.languagePanel.Name = "languagePanel";
            this.languagePanel.Size = new System.Drawing.Size(159, 33);
            this.languagePanel.TabIndex = 34;
            // 
            // pl_bt
            // 
            this.pl_bt.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pl_bt.BackgroundImage")));
            this.pl_bt.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pl_bt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.pl_bt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pl_bt.Location = new System.Drawing.Point(12, 5);
            this.pl_bt.Name = "pl_bt";
            this.pl_bt.Size = new System.Drawing.Size(28, 19);
            this.pl_bt.TabIndex = 7;
            this.pl_bt.UseVisualStyleBackColor = true;
            this.pl_bt.Click += new System.EventHandler(this.pl_bt_Click);
            // 
            // en_bt
            // 
            this.en_bt.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("en_bt.BackgroundImage")));
            this.en_bt.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.en_bt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.en_bt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.en_bt.Location = new System.Drawing.Point(65, 5);
            this.en_bt.Name = "en_bt";
            this.en_bt.Size = new System.Drawing.Size(28, 19);
            this.en_bt.TabIndex = 8;
            this.en_bt.UseVisualStyleBackColor = true;
            this.en_bt.Click += new System.EventHandler(this.en_bt_Click);
            // 
            // de_bt
            // 
            this.de_bt.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("de_bt.BackgroundImage")));
            this.de_bt.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.de_bt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.de_bt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.de_bt.Location = new System.Drawing.Point(118, 5);
            this.de_bt.Name = "de_bt";
            this.de_bt.Size = new System.Drawing.Size(28, 19);
            this.de_bt.TabIndex = 9;
            this.de_bt.UseVisualStyleBackColor = true;
            this.de_bt.Click += new System.EventHandler(this.de_bt_Click);
            // 
            // testButton
            // 
            this.testButton.Location = new System.Drawing.Point(283, 243);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(75, 23);
            this.testButton.TabIndex = 35;
            this.testButton.Text = "Test";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Visible = false;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(516, 273);
            this.Controls.Add(this.testButton);
            this.Controls.Add(this.languagePanel);
            this.Controls.Add(this.fileUpdateCheck);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.devicePicture);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.firmwareInfoLabel);
            this.Controls.Add(this.deviceInfoLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "DORMELIA Update v1.2";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.devicePicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.languagePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ComboBox deviceChooser;
        private System.Windows.Forms.Label deviceInfoLabel;
        private System.Windows.Forms.Label firmwareInfoLabel;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.TextBox logBox;
        private System.Windows.Forms.PictureBox devicePicture;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.OpenFileDialog fileDialog;
        private System.Windows.Forms.ImageList devicePicturesList;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.CheckBox fileUpdateCheck;
        private System.Windows.Forms.Panel languagePanel;
        private System.Windows.Forms.Button pl_bt;
        private System.Windows.Forms.Button en_bt;
        private System.Windows.Forms.Button de_bt;
        private System.Windows.Forms.Button testButton;
    }
}
