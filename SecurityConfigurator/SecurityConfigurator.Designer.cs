namespace SecurityConfigurator
{
	partial class SecurityConfigurator
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SecurityConfigurator));
			this.IDHELP = new System.Windows.Forms.Button();
			this.IDOK = new System.Windows.Forms.Button();
			this.IDCANCEL = new System.Windows.Forms.Button();
			this.privateAssetsPathEdit = new System.Windows.Forms.TextBox();
			this.assetsPathEdit = new System.Windows.Forms.TextBox();
			this.browsePrivateAssets = new System.Windows.Forms.Button();
			this.label13 = new System.Windows.Forms.Label();
			this.browseAssets = new System.Windows.Forms.Button();
			this.label14 = new System.Windows.Forms.Label();
			this.dbNameLabel = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.siteCombo = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.statusLbl = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.localServer = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.remoteServer = new System.Windows.Forms.TextBox();
			this.browseClientCert = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.forceRegeneration = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblAssetsPathEdit = new System.Windows.Forms.Label();
			this.lblLocalServer = new System.Windows.Forms.Label();
			this.grpApply = new System.Windows.Forms.GroupBox();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.grpMain = new System.Windows.Forms.GroupBox();
			this.grpGenerate = new System.Windows.Forms.GroupBox();
			this.lblSiteID = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.lblDBName = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.lblDBServer = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.grpApply.SuspendLayout();
			this.grpMain.SuspendLayout();
			this.grpGenerate.SuspendLayout();
			this.SuspendLayout();
			// 
			// IDHELP
			// 
			this.IDHELP.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.IDHELP.Location = new System.Drawing.Point(308, 326);
			this.IDHELP.Name = "IDHELP";
			this.IDHELP.Size = new System.Drawing.Size(75, 27);
			this.IDHELP.TabIndex = 44;
			this.IDHELP.Text = "&Help";
			this.IDHELP.UseVisualStyleBackColor = true;
			this.IDHELP.Click += new System.EventHandler(this.IDHELP_Click);
			// 
			// IDOK
			// 
			this.IDOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.IDOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.IDOK.Location = new System.Drawing.Point(389, 326);
			this.IDOK.Name = "IDOK";
			this.IDOK.Size = new System.Drawing.Size(75, 27);
			this.IDOK.TabIndex = 43;
			this.IDOK.Text = "&Generate";
			this.IDOK.UseVisualStyleBackColor = true;
			this.IDOK.Click += new System.EventHandler(this.IDOK_Click);
			// 
			// IDCANCEL
			// 
			this.IDCANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.IDCANCEL.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.IDCANCEL.Location = new System.Drawing.Point(451, 429);
			this.IDCANCEL.Name = "IDCANCEL";
			this.IDCANCEL.Size = new System.Drawing.Size(75, 27);
			this.IDCANCEL.TabIndex = 42;
			this.IDCANCEL.Text = "&Cancel";
			this.IDCANCEL.UseVisualStyleBackColor = true;
			this.IDCANCEL.Visible = false;
			this.IDCANCEL.Click += new System.EventHandler(this.IDCANCEL_Click);
			// 
			// privateAssetsPathEdit
			// 
			this.privateAssetsPathEdit.AcceptsReturn = true;
			this.privateAssetsPathEdit.Location = new System.Drawing.Point(112, 154);
			this.privateAssetsPathEdit.Name = "privateAssetsPathEdit";
			this.privateAssetsPathEdit.Size = new System.Drawing.Size(490, 20);
			this.privateAssetsPathEdit.TabIndex = 40;
			this.privateAssetsPathEdit.Visible = false;
			// 
			// assetsPathEdit
			// 
			this.assetsPathEdit.Location = new System.Drawing.Point(112, 128);
			this.assetsPathEdit.Name = "assetsPathEdit";
			this.assetsPathEdit.Size = new System.Drawing.Size(490, 20);
			this.assetsPathEdit.TabIndex = 37;
			this.assetsPathEdit.Visible = false;
			// 
			// browsePrivateAssets
			// 
			this.browsePrivateAssets.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.browsePrivateAssets.Location = new System.Drawing.Point(611, 154);
			this.browsePrivateAssets.Name = "browsePrivateAssets";
			this.browsePrivateAssets.Size = new System.Drawing.Size(25, 20);
			this.browsePrivateAssets.TabIndex = 41;
			this.browsePrivateAssets.Text = "...";
			this.browsePrivateAssets.UseVisualStyleBackColor = true;
			this.browsePrivateAssets.Visible = false;
			this.browsePrivateAssets.Click += new System.EventHandler(this.browsePrivateAssets_Click);
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label13.Location = new System.Drawing.Point(6, 144);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(60, 13);
			this.label13.TabIndex = 39;
			this.label13.Text = "EWS Path:";
			this.label13.Visible = false;
			// 
			// browseAssets
			// 
			this.browseAssets.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.browseAssets.Location = new System.Drawing.Point(611, 128);
			this.browseAssets.Name = "browseAssets";
			this.browseAssets.Size = new System.Drawing.Size(25, 20);
			this.browseAssets.TabIndex = 38;
			this.browseAssets.Text = "...";
			this.browseAssets.UseVisualStyleBackColor = true;
			this.browseAssets.Click += new System.EventHandler(this.browseAssets_Click);
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label14.Location = new System.Drawing.Point(6, 51);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(53, 13);
			this.label14.TabIndex = 36;
			this.label14.Text = "Site Path:";
			// 
			// dbNameLabel
			// 
			this.dbNameLabel.Location = new System.Drawing.Point(102, 263);
			this.dbNameLabel.Multiline = true;
			this.dbNameLabel.Name = "dbNameLabel";
			this.dbNameLabel.ReadOnly = true;
			this.dbNameLabel.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.dbNameLabel.Size = new System.Drawing.Size(515, 38);
			this.dbNameLabel.TabIndex = 35;
			this.dbNameLabel.TextChanged += new System.EventHandler(this.dbNameLabel_TextChanged);
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label11.Location = new System.Drawing.Point(2, 282);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(94, 13);
			this.label11.TabIndex = 34;
			this.label11.Text = "Connection &String:";
			// 
			// siteCombo
			// 
			this.siteCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.siteCombo.FormattingEnabled = true;
			this.siteCombo.Items.AddRange(new object[] {
			"All"});
			this.siteCombo.Location = new System.Drawing.Point(122, 16);
			this.siteCombo.Name = "siteCombo";
			this.siteCombo.Size = new System.Drawing.Size(312, 21);
			this.siteCombo.TabIndex = 33;
			this.siteCombo.SelectedIndexChanged += new System.EventHandler(this.siteCombo_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(6, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(110, 13);
			this.label1.TabIndex = 32;
			this.label1.Text = "&Web Site Description:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(33, 299);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(37, 13);
			this.label3.TabIndex = 47;
			this.label3.Text = "Status";
			// 
			// statusLbl
			// 
			this.statusLbl.AutoSize = true;
			this.statusLbl.Location = new System.Drawing.Point(76, 299);
			this.statusLbl.Name = "statusLbl";
			this.statusLbl.Size = new System.Drawing.Size(59, 13);
			this.statusLbl.TabIndex = 48;
			this.statusLbl.Text = "Not started";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(5, 89);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(101, 13);
			this.label4.TabIndex = 49;
			this.label4.Text = "Local Server Name:";
			// 
			// localServer
			// 
			this.localServer.Location = new System.Drawing.Point(112, 102);
			this.localServer.Name = "localServer";
			this.localServer.ReadOnly = true;
			this.localServer.Size = new System.Drawing.Size(490, 20);
			this.localServer.TabIndex = 50;
			this.localServer.Visible = false;
			this.localServer.TextChanged += new System.EventHandler(this.localServer_TextChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 22);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(86, 26);
			this.label5.TabIndex = 51;
			this.label5.Text = "Remote Server\r\nCertificate Folder";
			// 
			// remoteServer
			// 
			this.remoteServer.Location = new System.Drawing.Point(102, 22);
			this.remoteServer.Name = "remoteServer";
			this.remoteServer.Size = new System.Drawing.Size(301, 20);
			this.remoteServer.TabIndex = 52;
			// 
			// browseClientCert
			// 
			this.browseClientCert.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.browseClientCert.Location = new System.Drawing.Point(409, 22);
			this.browseClientCert.Name = "browseClientCert";
			this.browseClientCert.Size = new System.Drawing.Size(25, 20);
			this.browseClientCert.TabIndex = 53;
			this.browseClientCert.Text = "...";
			this.browseClientCert.UseVisualStyleBackColor = true;
			this.browseClientCert.Click += new System.EventHandler(this.browseClientCert_Click);
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			// 
			// forceRegeneration
			// 
			this.forceRegeneration.AutoSize = true;
			this.forceRegeneration.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.forceRegeneration.Location = new System.Drawing.Point(4, 154);
			this.forceRegeneration.Name = "forceRegeneration";
			this.forceRegeneration.Size = new System.Drawing.Size(127, 17);
			this.forceRegeneration.TabIndex = 55;
			this.forceRegeneration.Text = "Discard Existing Keys";
			this.forceRegeneration.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.forceRegeneration.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(151, 555);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(379, 13);
			this.label2.TabIndex = 56;
			this.label2.Text = "Warning: Running this utility will Stop and Restart the Jallavik Windows Service ";
			this.label2.Visible = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.localServer);
			this.groupBox1.Controls.Add(this.assetsPathEdit);
			this.groupBox1.Controls.Add(this.browsePrivateAssets);
			this.groupBox1.Controls.Add(this.privateAssetsPathEdit);
			this.groupBox1.Controls.Add(this.browseAssets);
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Location = new System.Drawing.Point(30, 434);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(647, 84);
			this.groupBox1.TabIndex = 57;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Generate Certificates";
			// 
			// lblAssetsPathEdit
			// 
			this.lblAssetsPathEdit.AutoSize = true;
			this.lblAssetsPathEdit.Location = new System.Drawing.Point(108, 51);
			this.lblAssetsPathEdit.Name = "lblAssetsPathEdit";
			this.lblAssetsPathEdit.Size = new System.Drawing.Size(91, 13);
			this.lblAssetsPathEdit.TabIndex = 52;
			this.lblAssetsPathEdit.Text = "*********************";
			// 
			// lblLocalServer
			// 
			this.lblLocalServer.AutoSize = true;
			this.lblLocalServer.Location = new System.Drawing.Point(108, 89);
			this.lblLocalServer.Name = "lblLocalServer";
			this.lblLocalServer.Size = new System.Drawing.Size(91, 13);
			this.lblLocalServer.TabIndex = 51;
			this.lblLocalServer.Text = "*********************";
			// 
			// grpApply
			// 
			this.grpApply.Controls.Add(this.label5);
			this.grpApply.Controls.Add(this.remoteServer);
			this.grpApply.Controls.Add(this.browseClientCert);
			this.grpApply.Location = new System.Drawing.Point(27, 216);
			this.grpApply.Name = "grpApply";
			this.grpApply.Size = new System.Drawing.Size(443, 62);
			this.grpApply.TabIndex = 58;
			this.grpApply.TabStop = false;
			this.grpApply.Text = "Apply Remote Server Certificates";
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Location = new System.Drawing.Point(6, 105);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(14, 13);
			this.radioButton1.TabIndex = 59;
			this.radioButton1.TabStop = true;
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// radioButton2
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(8, 245);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(14, 13);
			this.radioButton2.TabIndex = 60;
			this.radioButton2.TabStop = true;
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
			// 
			// grpMain
			// 
			this.grpMain.Controls.Add(this.grpGenerate);
			this.grpMain.Controls.Add(this.IDCANCEL);
			this.grpMain.Controls.Add(this.IDOK);
			this.grpMain.Controls.Add(this.IDHELP);
			this.grpMain.Controls.Add(this.label3);
			this.grpMain.Controls.Add(this.radioButton2);
			this.grpMain.Controls.Add(this.statusLbl);
			this.grpMain.Controls.Add(this.radioButton1);
			this.grpMain.Controls.Add(this.grpApply);
			this.grpMain.Location = new System.Drawing.Point(4, 5);
			this.grpMain.Name = "grpMain";
			this.grpMain.Size = new System.Drawing.Size(478, 362);
			this.grpMain.TabIndex = 61;
			this.grpMain.TabStop = false;
			this.grpMain.Text = "Certificate Generator";
			// 
			// grpGenerate
			// 
			this.grpGenerate.Controls.Add(this.lblSiteID);
			this.grpGenerate.Controls.Add(this.label8);
			this.grpGenerate.Controls.Add(this.forceRegeneration);
			this.grpGenerate.Controls.Add(this.lblDBName);
			this.grpGenerate.Controls.Add(this.lblAssetsPathEdit);
			this.grpGenerate.Controls.Add(this.label7);
			this.grpGenerate.Controls.Add(this.lblLocalServer);
			this.grpGenerate.Controls.Add(this.label4);
			this.grpGenerate.Controls.Add(this.label6);
			this.grpGenerate.Controls.Add(this.lblDBServer);
			this.grpGenerate.Controls.Add(this.label14);
			this.grpGenerate.Controls.Add(this.siteCombo);
			this.grpGenerate.Controls.Add(this.label1);
			this.grpGenerate.Controls.Add(this.dbNameLabel);
			this.grpGenerate.Controls.Add(this.label11);
			this.grpGenerate.Location = new System.Drawing.Point(27, 19);
			this.grpGenerate.Name = "grpGenerate";
			this.grpGenerate.Size = new System.Drawing.Size(443, 191);
			this.grpGenerate.TabIndex = 62;
			this.grpGenerate.TabStop = false;
			this.grpGenerate.Text = "Generate Certificates";
			// 
			// lblSiteID
			// 
			this.lblSiteID.AutoSize = true;
			this.lblSiteID.Location = new System.Drawing.Point(108, 70);
			this.lblSiteID.Name = "lblSiteID";
			this.lblSiteID.Size = new System.Drawing.Size(91, 13);
			this.lblSiteID.TabIndex = 57;
			this.lblSiteID.Text = "*********************";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(6, 70);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(68, 13);
			this.label8.TabIndex = 56;
			this.label8.Text = "Web Site ID:";
			// 
			// lblDBName
			// 
			this.lblDBName.AutoSize = true;
			this.lblDBName.Location = new System.Drawing.Point(108, 134);
			this.lblDBName.Name = "lblDBName";
			this.lblDBName.Size = new System.Drawing.Size(91, 13);
			this.lblDBName.TabIndex = 39;
			this.lblDBName.Text = "*********************";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(5, 134);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(87, 13);
			this.label7.TabIndex = 38;
			this.label7.Text = "Database Name:";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(5, 112);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(90, 13);
			this.label6.TabIndex = 37;
			this.label6.Text = "Database Server:";
			// 
			// lblDBServer
			// 
			this.lblDBServer.AutoSize = true;
			this.lblDBServer.Location = new System.Drawing.Point(108, 112);
			this.lblDBServer.Name = "lblDBServer";
			this.lblDBServer.Size = new System.Drawing.Size(91, 13);
			this.lblDBServer.TabIndex = 36;
			this.lblDBServer.Text = "*********************";
			// 
			// SecurityConfigurator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(484, 371);
			this.Controls.Add(this.grpMain);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label2);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SecurityConfigurator";
			this.Text = "Jallavik eSync Security Configurator";
			this.Load += new System.EventHandler(this.SecurityConfigurator_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.grpApply.ResumeLayout(false);
			this.grpApply.PerformLayout();
			this.grpMain.ResumeLayout(false);
			this.grpMain.PerformLayout();
			this.grpGenerate.ResumeLayout(false);
			this.grpGenerate.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button IDHELP;
		private System.Windows.Forms.Button IDOK;
		private System.Windows.Forms.Button IDCANCEL;
		private System.Windows.Forms.TextBox privateAssetsPathEdit;
		private System.Windows.Forms.TextBox assetsPathEdit;
		private System.Windows.Forms.Button browsePrivateAssets;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Button browseAssets;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox dbNameLabel;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ComboBox siteCombo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label statusLbl;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox localServer;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox remoteServer;
		private System.Windows.Forms.Button browseClientCert;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.CheckBox forceRegeneration;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox grpApply;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.GroupBox grpMain;
		private System.Windows.Forms.GroupBox grpGenerate;
		private System.Windows.Forms.Label lblAssetsPathEdit;
		private System.Windows.Forms.Label lblLocalServer;
		private System.Windows.Forms.Label lblDBServer;
		private System.Windows.Forms.Label lblDBName;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label lblSiteID;
		private System.Windows.Forms.Label label8;
	}
}
