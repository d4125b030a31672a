namespace EasyHost
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Description of FormMain.
    /// </summary>
    public partial class FormMain : System.Windows.Forms.Form
    {
        delegate void SetTextCallback();

        PictureBox picHeader;
        PictureBox picFooter;
        PictureBox picMain;

        private ImageList TrayIcons;
        private System.Windows.Forms.Timer timer1;
        private ImageList ListIcons;
        private ImageList StatusIcons;

        private ImageList cbImages;
        private PictureBox CheckBox1;
        private PictureBox CheckBox2;
        private PictureBox CheckBox3;
        private Label lblSettings1;
        private Label lblSettings2;
        private Label lblSettings3;
        private PictureBox picSettings;
        private ImageList btImages;
        private PictureBox ClearButton;
        private Label lblReg;
        private NotifyIcon trayIcon;

        private String[] ExcludeRules;

        /// <summary>
        /// Disposes resources used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing) 
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.picHeader = new System.Windows.Forms.PictureBox();
            this.picFooter = new System.Windows.Forms.PictureBox();
            this.picMain = new System.Windows.Forms.PictureBox();
            this.TrayIcons = new System.Windows.Forms.ImageList(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.ListIcons = new System.Windows.Forms.ImageList(this.components);
            this.StatusIcons = new System.Windows.Forms.ImageList(this.components);
            this.picSettings = new System.Windows.Forms.PictureBox();
            this.cbImages = new System.Windows.Forms.ImageList(this.components);
            this.CheckBox1 = new System.Windows.Forms.PictureBox();
            this.CheckBox2 = new System.Windows.Forms.PictureBox();
            this.CheckBox3 = new System.Windows.Forms.PictureBox();
            this.lblSettings1 = new System.Windows.Forms.Label();
            this.lblSettings2 = new System.Windows.Forms.Label();
            this.lblSettings3 = new System.Windows.Forms.Label();
            this.btImages = new System.Windows.Forms.ImageList(this.components);
            this.ClearButton = new System.Windows.Forms.PictureBox();
            this.lblReg = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picFooter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CheckBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CheckBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CheckBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ClearButton)).BeginInit();
            this.SuspendLayout();
            // 
            // picHeader
            // 
            this.picHeader.ErrorImage = null;
            this.picHeader.Image = ((System.Drawing.Image)(resources.GetObject("picHeader.Image")));
            this.picHeader.InitialImage = null;
            this.picHeader.Location = new System.Drawing.Point(-1, -5);
            this.picHeader.Margin = new System.Windows.Forms.Padding(0);
            this.picHeader.Name = "picHeader";
            this.picHeader.Size = new System.Drawing.Size(390, 77);
            this.picHeader.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picHeader.TabIndex = 0;
            this.picHeader.TabStop = false;
            this.picHeader.Click += new System.EventHandler(this.picHeader_Click);
            // 
            // picFooter
            // 
            this.picFooter.Image = ((System.Drawing.Image)(resources.GetObject("picFooter.Image")));
            this.picFooter.Location = new System.Drawing.Point(-1, 443);
            this.picFooter.Name = "picFooter";
            this.picFooter.Size = new System.Drawing.Size(390, 78);
            this.picFooter.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picFooter.TabIndex = 1;
            this.picFooter.TabStop = false;
            this.picFooter.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picFooter_MouseUp);
            // 
            // picMain
            // 
            this.picMain.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.picMain.ErrorImage = null;
            this.picMain.InitialImage = null;
            this.picMain.Location = new System.Drawing.Point(161, 127);
            this.picMain.Name = "picMain";
            this.picMain.Size = new System.Drawing.Size(378, 357);
            this.picMain.TabIndex = 2;
            this.picMain.TabStop = false;
            // 
            // TrayIcons
            // 
            this.TrayIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("TrayIcons.ImageStream")));
            this.TrayIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.TrayIcons.Images.SetKeyName(0, "new10.ico");
            this.TrayIcons.Images.SetKeyName(1, "new11.ico");
            this.TrayIcons.Images.SetKeyName(2, "new12.ico");
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ListIcons
            // 
            this.ListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ListIcons.ImageStream")));
            this.ListIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ListIcons.Images.SetKeyName(0, "navigate2.bmp");
            this.ListIcons.Images.SetKeyName(1, "navigate4.bmp");
            this.ListIcons.Images.SetKeyName(2, "navigate5.bmp");
            // 
            // StatusIcons
            // 
            this.StatusIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("StatusIcons.ImageStream")));
            this.StatusIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.StatusIcons.Images.SetKeyName(0, "DeviceNo.bmp");
            this.StatusIcons.Images.SetKeyName(1, "DeviceRun.bmp");
            this.StatusIcons.Images.SetKeyName(2, "AppNotConnected.bmp");
            this.StatusIcons.Images.SetKeyName(3, "AppConnected2.bmp");
            this.StatusIcons.Images.SetKeyName(4, "CallsBalloonDis.bmp");
            this.StatusIcons.Images.SetKeyName(5, "CallsBalloon.bmp");
            // 
            // picSettings
            // 
            this.picSettings.Location = new System.Drawing.Point(124, 174);
            this.picSettings.Name = "picSettings";
            this.picSettings.Size = new System.Drawing.Size(353, 325);
            this.picSettings.TabIndex = 3;
            this.picSettings.TabStop = false;
            this.picSettings.Visible = false;
            // 
            // cbImages
            // 
            this.cbImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("cbImages.ImageStream")));
            this.cbImages.TransparentColor = System.Drawing.Color.Transparent;
            this.cbImages.Images.SetKeyName(0, "CheckOff.bmp");
            this.cbImages.Images.SetKeyName(1, "CheckOn.bmp");
            // 
            // CheckBox1
            // 
            this.CheckBox1.Image = ((System.Drawing.Image)(resources.GetObject("CheckBox1.Image")));
            this.CheckBox1.Location = new System.Drawing.Point(310, 97);
            this.CheckBox1.Name = "CheckBox1";
            this.CheckBox1.Size = new System.Drawing.Size(44, 24);
            this.CheckBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.CheckBox1.TabIndex = 4;
            this.CheckBox1.TabStop = false;
            this.CheckBox1.Tag = "0";
            this.CheckBox1.Click += new System.EventHandler(this.CheckBox1_Click);
            // 
            // CheckBox2
            // 
            this.CheckBox2.Image = ((System.Drawing.Image)(resources.GetObject("CheckBox2.Image")));
            this.CheckBox2.Location = new System.Drawing.Point(310, 127);
            this.CheckBox2.Name = "CheckBox2";
            this.CheckBox2.Size = new System.Drawing.Size(44, 24);
            this.CheckBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.CheckBox2.TabIndex = 5;
            this.CheckBox2.TabStop = false;
            this.CheckBox2.Tag = "0";
            this.CheckBox2.Click += new System.EventHandler(this.CheckBox2_Click);
            // 
            // CheckBox3
            // 
            this.CheckBox3.Image = ((System.Drawing.Image)(resources.GetObject("CheckBox3.Image")));
            this.CheckBox3.Location = new System.Drawing.Point(310, 157);
            this.CheckBox3.Name = "CheckBox3";
            this.CheckBox3.Size = new System.Drawing.Size(44, 24);
            this.CheckBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.CheckBox3.TabIndex = 6;
            this.CheckBox3.TabStop = false;
            this.CheckBox3.Tag = "0";
            this.CheckBox3.Click += new System.EventHandler(this.CheckBox3_Click);
            // 
            // lblSettings1
            // 
            this.lblSettings1.AutoSize = true;
            this.lblSettings1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblSettings1.ForeColor = System.Drawing.Color.Gainsboro;
            this.lblSettings1.Location = new System.Drawing.Point(27, 97);
            this.lblSettings1.Name = "lblSettings1";
            this.lblSettings1.Size = new System.Drawing.Size(137, 19);
            this.lblSettings1.TabIndex = 7;
            this.lblSettings1.Text = "Pop-up on Event";
            // 
            // lblSettings2
            // 
            this.lblSettings2.AutoSize = true;
            this.lblSettings2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblSettings2.ForeColor = System.Drawing.Color.Gainsboro;
            this.lblSettings2.Location = new System.Drawing.Point(27, 127);
            this.lblSettings2.Name = "lblSettings2";
            this.lblSettings2.Size = new System.Drawing.Size(185, 19);
            this.lblSettings2.TabIndex = 8;
            this.lblSettings2.Text = "Start application server";
            // 
            // lblSettings3
            // 
            this.lblSettings3.AutoSize = true;
            this.lblSettings3.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblSettings3.ForeColor = System.Drawing.Color.Gainsboro;
            this.lblSettings3.Location = new System.Drawing.Point(27, 157);
            this.lblSettings3.Name = "lblSettings3";
            this.lblSettings3.Size = new System.Drawing.Size(128, 19);
            this.lblSettings3.TabIndex = 9;
            this.lblSettings3.Text = "Start call logger";
            // 
            // btImages
            // 
            this.btImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("btImages.ImageStream")));
            this.btImages.TransparentColor = System.Drawing.Color.Transparent;
            this.btImages.Images.SetKeyName(0, "ButtonNormal.bmp");
            this.btImages.Images.SetKeyName(1, "ButtonPressed.bmp");
            // 
            // ClearButton
            // 
            this.ClearButton.Image = ((System.Drawing.Image)(resources.GetObject("ClearButton.Image")));
            this.ClearButton.Location = new System.Drawing.Point(94, 216);
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.Size = new System.Drawing.Size(208, 33);
            this.ClearButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ClearButton.TabIndex = 10;
            this.ClearButton.TabStop = false;
            this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
            this.ClearButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClearButton_MouseDown);
            this.ClearButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ClearButton_MouseUp);
            // 
            // lblReg
            // 
            this.lblReg.BackColor = System.Drawing.Color.White;
            this.lblReg.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblReg.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblReg.ForeColor = System.Drawing.Color.White;
            this.lblReg.Location = new System.Drawing.Point(0, 502);
            this.lblReg.Name = "lblReg";
            this.lblReg.Size = new System.Drawing.Size(438, 13);
            this.lblReg.TabIndex = 11;
            this.lblReg.Text = "label11\"23121\"1\"2";
            this.lblReg.Visible = false;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(438, 515);
            this.ControlBox = false;
            this.Controls.Add(this.lblReg);
            this.Controls.Add(this.ClearButton);
            this.Controls.Add(this.picFooter);
            this.Controls.Add(this.lblSettings3);
            this.Controls.Add(this.lblSettings2);
            this.Controls.Add(this.lblSettings1);
            this.Controls.Add(this.CheckBox3);
            this.Controls.Add(this.CheckBox2);
            this.Controls.Add(this.CheckBox1);
            this.Controls.Add(this.picSettings);
            this.Controls.Add(this.picMain);
            this.Controls.Add(this.picHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormMain_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.picHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picFooter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CheckBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CheckBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CheckBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ClearButton)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private IContainer components=null;
    }
}
