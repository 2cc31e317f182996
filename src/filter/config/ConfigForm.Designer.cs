using System.Windows.Forms;

namespace com.cydalix.filter.config
{
    partial class ConfigForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private TextBox txtSecret;
        private Label lblSecret;
        private TextBox txtContext;
        private Label label3;
        private TextBox txtPort;
        private Label label2;
        private TextBox txtServer;
        private Label label1;
        private ComboBox drpSecure;
        private Label lblUrl;
        private Button btnSave;
        private Button btnClose;
        private CheckBox chkSelfSigned;
        private TabControl tabControl1;
        private TabPage tabPINsafe;
        private TabPage tabApp;
        private TextBox txtSecret2;
        private Label label4;
        private TextBox txtExcPaths;
        private Label lblExcPaths;
        private TextBox txtLogoffPath;
        private Label lblLogoffPath;
        private TextBox txtLogonPath;
        private Label lblLogonPath;
        private Button btnSetFolder;
        private Label lblWebFolder;
        private Label label5;
        private TabPage tabLogon;
        private CheckBox chkUpdatePage;
        private TextBox txtOTCField;
        private Label lblOTCField;
        private TextBox txtUsernameField;
        private Label lblUsernameField;
        private CheckBox chkRequestString;
        private CheckBox chkShowImage;
        private CheckBox chkAllowUnknown;
        private TextBox txtUseridField;
        private Label label6;
        private CheckBox chkBlankImage;
        private CheckBox chkIgnoreDomainPrefix;
        private CheckBox chkIgnoreDomainSuffix;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigForm));
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPINsafe = new System.Windows.Forms.TabPage();
            this.chkAllowUnknown = new System.Windows.Forms.CheckBox();
            this.txtSecret2 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.chkSelfSigned = new System.Windows.Forms.CheckBox();
            this.txtSecret = new System.Windows.Forms.TextBox();
            this.lblSecret = new System.Windows.Forms.Label();
            this.txtContext = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.drpSecure = new System.Windows.Forms.ComboBox();
            this.lblUrl = new System.Windows.Forms.Label();
            this.tabApp = new System.Windows.Forms.TabPage();
            this.btnSetFolder = new System.Windows.Forms.Button();
            this.lblWebFolder = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txtExcPaths = new System.Windows.Forms.TextBox();
            this.lblExcPaths = new System.Windows.Forms.Label();
            this.txtLogoffPath = new System.Windows.Forms.TextBox();
            this.lblLogoffPath = new System.Windows.Forms.Label();
            this.txtLogonPath = new System.Windows.Forms.TextBox();
            this.lblLogonPath = new System.Windows.Forms.Label();
            this.tabLogon = new System.Windows.Forms.TabPage();
            this.txtUseridField = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.chkUpdatePage = new System.Windows.Forms.CheckBox();
            this.txtOTCField = new System.Windows.Forms.TextBox();
            this.lblOTCField = new System.Windows.Forms.Label();
            this.txtUsernameField = new System.Windows.Forms.TextBox();
            this.lblUsernameField = new System.Windows.Forms.Label();
            this.chkRequestString = new System.Windows.Forms.CheckBox();
            this.chkShowImage = new System.Windows.Forms.CheckBox();
            this.chkBlankImage = new System.Windows.Forms.CheckBox();
            this.chkIgnoreDomainPrefix = new System.Windows.Forms.CheckBox();
            this.chkIgnoreDomainSuffix = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.tabPINsafe.SuspendLayout();
            this.tabApp.SuspendLayout();
            this.tabLogon.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(168, 247);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 27;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSaveClick);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(313, 247);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 28;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.BtnCloseClick);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPINsafe);
            this.tabControl1.Controls.Add(this.tabApp);
            this.tabControl1.Controls.Add(this.tabLogon);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(549, 231);
            this.tabControl1.TabIndex = 30;
            // 
            // tabPINsafe
            // 
            this.tabPINsafe.Controls.Add(this.chkIgnoreDomainSuffix);
            this.tabPINsafe.Controls.Add(this.chkIgnoreDomainPrefix);
            this.tabPINsafe.Controls.Add(this.chkAllowUnknown);
            this.tabPINsafe.Controls.Add(this.txtSecret2);
            this.tabPINsafe.Controls.Add(this.label4);
            this.tabPINsafe.Controls.Add(this.chkSelfSigned);
            this.tabPINsafe.Controls.Add(this.txtSecret);
            this.tabPINsafe.Controls.Add(this.lblSecret);
            this.tabPINsafe.Controls.Add(this.txtContext);
            this.tabPINsafe.Controls.Add(this.label3);
            this.tabPINsafe.Controls.Add(this.txtPort);
            this.tabPINsafe.Controls.Add(this.label2);
            this.tabPINsafe.Controls.Add(this.txtServer);
            this.tabPINsafe.Controls.Add(this.label1);
            this.tabPINsafe.Controls.Add(this.drpSecure);
            this.tabPINsafe.Controls.Add(this.lblUrl);
            this.tabPINsafe.Location = new System.Drawing.Point(4, 22);
            this.tabPINsafe.Name = "tabPINsafe";
            this.tabPINsafe.Padding = new System.Windows.Forms.Padding(3);
            this.tabPINsafe.Size = new System.Drawing.Size(541, 205);
            this.tabPINsafe.TabIndex = 0;
            this.tabPINsafe.Text = "PINsafe";
            this.tabPINsafe.UseVisualStyleBackColor = true;
            // 
            // chkAllowUnknown
            // 
            this.chkAllowUnknown.AutoSize = true;
            this.chkAllowUnknown.Location = new System.Drawing.Point(141, 128);
            this.chkAllowUnknown.Name = "chkAllowUnknown";
            this.chkAllowUnknown.Size = new System.Drawing.Size(141, 17);
            this.chkAllowUnknown.TabIndex = 43;
            this.chkAllowUnknown.Text = "Allow non-PINsafe users";
            this.chkAllowUnknown.UseVisualStyleBackColor = true;
            // 
            // txtSecret2
            // 
            this.txtSecret2.Location = new System.Drawing.Point(141, 101);
            this.txtSecret2.Name = "txtSecret2";
            this.txtSecret2.PasswordChar = '*';
            this.txtSecret2.Size = new System.Drawing.Size(234, 20);
            this.txtSecret2.TabIndex = 42;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(56, 105);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "Confirm Secret:";
            // 
            // chkSelfSigned
            // 
            this.chkSelfSigned.AutoSize = true;
            this.chkSelfSigned.Location = new System.Drawing.Point(141, 49);
            this.chkSelfSigned.Name = "chkSelfSigned";
            this.chkSelfSigned.Size = new System.Drawing.Size(158, 17);
            this.chkSelfSigned.TabIndex = 38;
            this.chkSelfSigned.Text = "Allow self-signed certificates";
            this.chkSelfSigned.UseVisualStyleBackColor = true;
            // 
            // txtSecret
            // 
            this.txtSecret.Location = new System.Drawing.Point(141, 72);
            this.txtSecret.Name = "txtSecret";
            this.txtSecret.PasswordChar = '*';
            this.txtSecret.Size = new System.Drawing.Size(234, 20);
            this.txtSecret.TabIndex = 40;
            // 
            // lblSecret
            // 
            this.lblSecret.AutoSize = true;
            this.lblSecret.Location = new System.Drawing.Point(63, 76);
            this.lblSecret.Name = "lblSecret";
            this.lblSecret.Size = new System.Drawing.Size(72, 13);
            this.lblSecret.TabIndex = 39;
            this.lblSecret.Text = "Agent Secret:";
            // 
            // txtContext
            // 
            this.txtContext.Location = new System.Drawing.Point(413, 23);
            this.txtContext.Name = "txtContext";
            this.txtContext.Size = new System.Drawing.Size(84, 20);
            this.txtContext.TabIndex = 37;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(401, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(12, 13);
            this.label3.TabIndex = 36;
            this.label3.Text = "/";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(352, 23);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(49, 20);
            this.txtPort.TabIndex = 35;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(342, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(10, 13);
            this.label2.TabIndex = 34;
            this.label2.Text = ":";
            // 
            // txtServer
            // 
            this.txtServer.Location = new System.Drawing.Point(216, 22);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(120, 20);
            this.txtServer.TabIndex = 33;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(196, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 13);
            this.label1.TabIndex = 32;
            this.label1.Text = "://";
            // 
            // drpSecure
            // 
            this.drpSecure.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpSecure.FormattingEnabled = true;
            this.drpSecure.Items.AddRange(new object[] {
            "http",
            "https"});
            this.drpSecure.Location = new System.Drawing.Point(141, 22);
            this.drpSecure.Name = "drpSecure";
            this.drpSecure.Size = new System.Drawing.Size(55, 21);
            this.drpSecure.TabIndex = 31;
            // 
            // lblUrl
            // 
            this.lblUrl.AutoSize = true;
            this.lblUrl.Location = new System.Drawing.Point(62, 26);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new System.Drawing.Size(73, 13);
            this.lblUrl.TabIndex = 30;
            this.lblUrl.Text = "PINsafe URL:";
            // 
            // tabApp
            // 
            this.tabApp.Controls.Add(this.btnSetFolder);
            this.tabApp.Controls.Add(this.lblWebFolder);
            this.tabApp.Controls.Add(this.label5);
            this.tabApp.Controls.Add(this.txtExcPaths);
            this.tabApp.Controls.Add(this.lblExcPaths);
            this.tabApp.Controls.Add(this.txtLogoffPath);
            this.tabApp.Controls.Add(this.lblLogoffPath);
            this.tabApp.Controls.Add(this.txtLogonPath);
            this.tabApp.Controls.Add(this.lblLogonPath);
            this.tabApp.Location = new System.Drawing.Point(4, 22);
            this.tabApp.Name = "tabApp";
            this.tabApp.Padding = new System.Windows.Forms.Padding(3);
            this.tabApp.Size = new System.Drawing.Size(541, 205);
            this.tabApp.TabIndex = 1;
            this.tabApp.Text = "Application";
            this.tabApp.UseVisualStyleBackColor = true;
            // 
            // btnSetFolder
            // 
            this.btnSetFolder.Location = new System.Drawing.Point(449, 11);
            this.btnSetFolder.Name = "btnSetFolder";
            this.btnSetFolder.Size = new System.Drawing.Size(75, 23);
            this.btnSetFolder.TabIndex = 56;
            this.btnSetFolder.Text = "Change...";
            this.btnSetFolder.UseVisualStyleBackColor = true;
            this.btnSetFolder.Click += new System.EventHandler(this.BtnSetFolderClick);
            // 
            // lblWebFolder
            // 
            this.lblWebFolder.AutoSize = true;
            this.lblWebFolder.Location = new System.Drawing.Point(148, 16);
            this.lblWebFolder.Name = "lblWebFolder";
            this.lblWebFolder.Size = new System.Drawing.Size(104, 13);
            this.lblWebFolder.TabIndex = 55;
            this.lblWebFolder.Text = "C:\\inetpub\\wwwroot";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 16);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(120, 13);
            this.label5.TabIndex = 54;
            this.label5.Text = "Web Application Folder:";
            // 
            // txtExcPaths
            // 
            this.txtExcPaths.Location = new System.Drawing.Point(150, 102);
            this.txtExcPaths.Multiline = true;
            this.txtExcPaths.Name = "txtExcPaths";
            this.txtExcPaths.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtExcPaths.Size = new System.Drawing.Size(234, 85);
            this.txtExcPaths.TabIndex = 63;
            // 
            // lblExcPaths
            // 
            this.lblExcPaths.AutoSize = true;
            this.lblExcPaths.Location = new System.Drawing.Point(60, 102);
            this.lblExcPaths.Name = "lblExcPaths";
            this.lblExcPaths.Size = new System.Drawing.Size(84, 13);
            this.lblExcPaths.TabIndex = 62;
            this.lblExcPaths.Text = "Excluded URLs:";
            // 
            // txtLogoffPath
            // 
            this.txtLogoffPath.Location = new System.Drawing.Point(150, 76);
            this.txtLogoffPath.Name = "txtLogoffPath";
            this.txtLogoffPath.Size = new System.Drawing.Size(234, 20);
            this.txtLogoffPath.TabIndex = 61;
            // 
            // lblLogoffPath
            // 
            this.lblLogoffPath.AutoSize = true;
            this.lblLogoffPath.Location = new System.Drawing.Point(79, 80);
            this.lblLogoffPath.Name = "lblLogoffPath";
            this.lblLogoffPath.Size = new System.Drawing.Size(65, 13);
            this.lblLogoffPath.TabIndex = 60;
            this.lblLogoffPath.Text = "Logoff URL:";
            // 
            // txtLogonPath
            // 
            this.txtLogonPath.Location = new System.Drawing.Point(150, 50);
            this.txtLogonPath.Name = "txtLogonPath";
            this.txtLogonPath.Size = new System.Drawing.Size(234, 20);
            this.txtLogonPath.TabIndex = 59;
            // 
            // lblLogonPath
            // 
            this.lblLogonPath.AutoSize = true;
            this.lblLogonPath.Location = new System.Drawing.Point(79, 54);
            this.lblLogonPath.Name = "lblLogonPath";
            this.lblLogonPath.Size = new System.Drawing.Size(65, 13);
            this.lblLogonPath.TabIndex = 58;
            this.lblLogonPath.Text = "Logon URL:";
            // 
            // tabLogon
            // 
            this.tabLogon.Controls.Add(this.chkBlankImage);
            this.tabLogon.Controls.Add(this.txtUseridField);
            this.tabLogon.Controls.Add(this.label6);
            this.tabLogon.Controls.Add(this.chkUpdatePage);
            this.tabLogon.Controls.Add(this.txtOTCField);
            this.tabLogon.Controls.Add(this.lblOTCField);
            this.tabLogon.Controls.Add(this.txtUsernameField);
            this.tabLogon.Controls.Add(this.lblUsernameField);
            this.tabLogon.Controls.Add(this.chkRequestString);
            this.tabLogon.Controls.Add(this.chkShowImage);
            this.tabLogon.Location = new System.Drawing.Point(4, 22);
            this.tabLogon.Name = "tabLogon";
            this.tabLogon.Size = new System.Drawing.Size(541, 205);
            this.tabLogon.TabIndex = 2;
            this.tabLogon.Text = "Logon Page";
            this.tabLogon.UseVisualStyleBackColor = true;
            // 
            // txtUseridField
            // 
            this.txtUseridField.Location = new System.Drawing.Point(168, 88);
            this.txtUseridField.Name = "txtUseridField";
            this.txtUseridField.Size = new System.Drawing.Size(259, 20);
            this.txtUseridField.TabIndex = 73;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(46, 91);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(116, 13);
            this.label6.TabIndex = 72;
            this.label6.Text = "Username ID atttribute:";
            // 
            // chkUpdatePage
            // 
            this.chkUpdatePage.AutoSize = true;
            this.chkUpdatePage.Location = new System.Drawing.Point(168, 161);
            this.chkUpdatePage.Name = "chkUpdatePage";
            this.chkUpdatePage.Size = new System.Drawing.Size(135, 17);
            this.chkUpdatePage.TabIndex = 71;
            this.chkUpdatePage.Text = "Customise Logon Page";
            this.chkUpdatePage.UseVisualStyleBackColor = true;
            // 
            // txtOTCField
            // 
            this.txtOTCField.Location = new System.Drawing.Point(168, 120);
            this.txtOTCField.Name = "txtOTCField";
            this.txtOTCField.Size = new System.Drawing.Size(259, 20);
            this.txtOTCField.TabIndex = 70;
            // 
            // lblOTCField
            // 
            this.lblOTCField.AutoSize = true;
            this.lblOTCField.Location = new System.Drawing.Point(105, 123);
            this.lblOTCField.Name = "lblOTCField";
            this.lblOTCField.Size = new System.Drawing.Size(57, 13);
            this.lblOTCField.TabIndex = 69;
            this.lblOTCField.Text = "OTC Field:";
            // 
            // txtUsernameField
            // 
            this.txtUsernameField.Location = new System.Drawing.Point(168, 59);
            this.txtUsernameField.Name = "txtUsernameField";
            this.txtUsernameField.Size = new System.Drawing.Size(259, 20);
            this.txtUsernameField.TabIndex = 68;
            // 
            // lblUsernameField
            // 
            this.lblUsernameField.AutoSize = true;
            this.lblUsernameField.Location = new System.Drawing.Point(34, 62);
            this.lblUsernameField.Name = "lblUsernameField";
            this.lblUsernameField.Size = new System.Drawing.Size(128, 13);
            this.lblUsernameField.TabIndex = 67;
            this.lblUsernameField.Text = "Username name attribute:";
            // 
            // chkRequestString
            // 
            this.chkRequestString.AutoSize = true;
            this.chkRequestString.Location = new System.Drawing.Point(180, 22);
            this.chkRequestString.Name = "chkRequestString";
            this.chkRequestString.Size = new System.Drawing.Size(126, 17);
            this.chkRequestString.TabIndex = 66;
            this.chkRequestString.Text = "Show Request String";
            this.chkRequestString.UseVisualStyleBackColor = true;
            // 
            // chkShowImage
            // 
            this.chkShowImage.AutoSize = true;
            this.chkShowImage.Location = new System.Drawing.Point(49, 22);
            this.chkShowImage.Name = "chkShowImage";
            this.chkShowImage.Size = new System.Drawing.Size(124, 17);
            this.chkShowImage.TabIndex = 65;
            this.chkShowImage.Text = "Show TURing image";
            this.chkShowImage.UseVisualStyleBackColor = true;
            // 
            // chkBlankImage
            // 
            this.chkBlankImage.AutoSize = true;
            this.chkBlankImage.Location = new System.Drawing.Point(323, 22);
            this.chkBlankImage.Name = "chkBlankImage";
            this.chkBlankImage.Size = new System.Drawing.Size(198, 17);
            this.chkBlankImage.TabIndex = 74;
            this.chkBlankImage.Text = "Show blank image for unknown user";
            this.chkBlankImage.UseVisualStyleBackColor = true;
            // 
            // chkIgnoreDomainPrefix
            // 
            this.chkIgnoreDomainPrefix.AutoSize = true;
            this.chkIgnoreDomainPrefix.Location = new System.Drawing.Point(141, 152);
            this.chkIgnoreDomainPrefix.Name = "chkIgnoreDomainPrefix";
            this.chkIgnoreDomainPrefix.Size = new System.Drawing.Size(121, 17);
            this.chkIgnoreDomainPrefix.TabIndex = 44;
            this.chkIgnoreDomainPrefix.Text = "Ignore domain prefix";
            this.chkIgnoreDomainPrefix.UseVisualStyleBackColor = true;
            // 
            // chkIgnoreDomainSuffix
            // 
            this.chkIgnoreDomainSuffix.AutoSize = true;
            this.chkIgnoreDomainSuffix.Location = new System.Drawing.Point(141, 176);
            this.chkIgnoreDomainSuffix.Name = "chkIgnoreDomainSuffix";
            this.chkIgnoreDomainSuffix.Size = new System.Drawing.Size(120, 17);
            this.chkIgnoreDomainSuffix.TabIndex = 45;
            this.chkIgnoreDomainSuffix.Text = "Ignore domain suffix";
            this.chkIgnoreDomainSuffix.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(549, 287);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ConfigForm";
            this.Text = "PINsafe RDS Web Filter Configuration";
            this.Load += new System.EventHandler(this.ConfigFormLoad);
            this.tabControl1.ResumeLayout(false);
            this.tabPINsafe.ResumeLayout(false);
            this.tabPINsafe.PerformLayout();
            this.tabApp.ResumeLayout(false);
            this.tabApp.PerformLayout();
            this.tabLogon.ResumeLayout(false);
            this.tabLogon.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
