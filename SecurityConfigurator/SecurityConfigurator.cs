/*
 * Drives a certificate setup dialog in one of two modes chosen by the radio buttons. In generate
 * mode it runs two external tools from the program directory to build server and client
 * .cer/.pvk/.pfx files named after the host. It then copies them into the service directory (taken
 * from the service's ImagePath registry value) and records the server certificate's Base64 text in
 * the service config and the registry. Finally it copies the client files into one site or every
 * site and updates each site's web.config. In apply mode it copies a remote machine's certificate
 * files into the service directory and records that server's certificate in the service config.
 * Both modes end by stopping and restarting the service. siteInfoList and conStrList are filled on
 * Load, and combo index k > 0 pairs with list index k - 1 because "All" sits at index 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Configuration;
using System.DirectoryServices;
using System.Xml;
using Microsoft.Win32;
using SecurityConfigHelp;
using Jallavik.SecurityConfig.Core;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Jallavik.FileSync.Common.Sync;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace SecurityConfigurator
{
	public partial class SecurityConfigurator : Form, ISecurityConfigWinForm
	{
		/// <summary>
		/// Combined with HelpDefaultAlias, this selects the Map element whose Name attribute equals
		/// the alias in the help alias file.
		/// </summary>
		private const string HelpAliasXPathFormat = "/CatapultAliasFile/Map[@Name='{0}']";
		private const string HelpHref = "Href";
		private const string HelpAliasFileNotFoundUrl = "index.html?alias=NoCollectiontopiclist.xml";
		private const string HelpIndexUrl = "index.html?alias=";
		private const string HelpDefaultAlias = "esync_sec_cert";
		private const string HelpRelativeRoot = "workarea\\help\\";

		/// <summary>
		/// Both lists are loaded once in SecurityConfigurator_Load and are read by index
		/// thereafter: combo item k (k ≥ 1) uses conStrList[k - 1].
		/// </summary>
		List<ConnectionStringSettings> conStrList = null;
		List<SiteInformation> siteInfoList = null;
		string logFileName = "";
		private const string ServiceName = "JallavikWindowsServices30";
		private const string ServerKeyName = @"JallavikWindowsServices30\Server";
		private const string ClientKeyName = @"JallavikWindowsServices30\Clients";

		/// <summary>
		/// Console output is redirected here, so every Console.WriteLine in the form goes into the
		/// log file.
		/// </summary>
		System.IO.StreamWriter writer;
		/// <summary>
		/// InitializeComponent has already attached the event handlers, so the assignments below
		/// run localServer_TextChanged and the radio button handlers whenever a value actually
		/// changes.
		/// </summary>
		public SecurityConfigurator()
		{
			InitializeComponent();
			// The host name becomes the stem of every generated file; a host named WEB01 yields
			// WEB01_SyncServer.cer, WEB01_SyncClient.pfx and so on.
			localServer.Text = System.Net.Dns.GetHostName();
			localServer.Enabled = false;
			radioButton1.Checked = true;
			radioButton2.Checked = false;
			remoteServer.Enabled = false;
			browseClientCert.Enabled = false;
		}

		//Starts the file system log
		public void InitializeWriter()
		{
			try
			{
				// HH is the 24-hour clock, so 2:05:09 PM on 15 March 2024 gives 031524140509.LOG,
				// and 2:05:09 AM gives 031524020509.LOG.
				this.logFileName = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + DateTime.Now.ToString("MMddyyHHmmss") + ".LOG";
				// A new file is created for each run because the name carries the time to the
				// second; AutoFlush writes each line out immediately.
				writer = new StreamWriter(this.logFileName);
				writer.AutoFlush = true;
				Console.SetOut(writer);
			}
			catch (IOException ex)
			{
				// Only IOException is handled here; other exceptions, such as
				// UnauthorizedAccessException, are not IOException and propagate to Main.
				Console.Error.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Returns the directory of the service executable. An ImagePath of C:\Svc\Host.exe gives
		/// C:\Svc; a missing key or value gives String.Empty.
		/// </summary>
		public string ServicePathOnly
		{
			get
			{
				RegistryKey rk = null;
				try
				{
					String sPath = String.Empty;
					rk = Registry.LocalMachine;
					RegistryKey sk1 = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30");
					if (sk1 != null)
					{
						sPath = ((String)sk1.GetValue("ImagePath"));
						sk1.Close();
					}
					return String.IsNullOrEmpty(sPath) ? String.Empty : Path.GetDirectoryName(sPath);
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					if (rk != null)
						rk.Close();
				}
			}
		}

		/// <summary>
		/// Unlike ServicePathOnly, this returns the full ImagePath: String.Empty when the service
		/// key is missing, and null when the key exists but has no ImagePath value.
		/// SaveClientCertificate opens this path's .config file.
		/// </summary>
		public string ServicePath
		{
			get
			{
				RegistryKey rk = null;
				try
				{
					String sPath = String.Empty;
					rk = Registry.LocalMachine;
					RegistryKey sk1 = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30");
					if (sk1 != null)
					{
						sPath = ((String)sk1.GetValue("ImagePath"));
						sk1.Close();
					}
					return sPath;
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					if (rk != null)
						rk.Close();
				}
			}
		}

		// The form's controls and site reader, as ISecurityConfigWinForm and CertificateManagerForm
		// read them.
		private readonly IISReadHelper iisReader = new IISReadHelper();
		public IISReadHelper IISReader { get { return iisReader; } }
		public ComboBox SiteComboBox { get { return siteCombo; } }
		public Control DBNameLabel { get { return dbNameLabel; } }
		public Control AssetsPathEdit { get { return assetsPathEdit; } }
		public Control PrivateAssetsPathEdit { get { return privateAssetsPathEdit; } }
		public Control LblAssetsPathEdit { get { return lblAssetsPathEdit; } }
		public Control LblDBName { get { return lblDBName; } }
		public Control LblDBServer { get { return lblDBServer; } }
		public Control LblSiteId { get { return lblSiteID; } }
		public string LocalServerText { get { return localServer.Text; } }

		/// <summary>
		/// Setting SelectedIndex to 0 raises siteCombo_SelectedIndexChanged, and changing
		/// dbNameLabel raises PopulateDBLabels, so the server and database labels are filled first
		/// and then masked by the final two lines.
		/// </summary>
		private void SecurityConfigurator_Load(object sender, EventArgs e)
		{
			ReadCMSConfigInfo readCMSConfigInfo = new ReadCMSConfigInfo();
			this.conStrList = readCMSConfigInfo.GetCMSConnectionStrings();
			this.siteInfoList = readCMSConfigInfo.GetCmsSites();


			if (siteInfoList.Count > 0)
			{
				siteCombo.Items.Clear();
				siteCombo.Items.Add("All");
				foreach (SiteInformation info in siteInfoList)
				{
					siteCombo.Items.Add(info.SiteName);
				}
				siteCombo.SelectedIndex = 0;
				dbNameLabel.Text = this.conStrList[0].ConnectionString;
				assetsPathEdit.Text = this.siteInfoList[0].SitePhysicalPath;
				privateAssetsPathEdit.Text = this.ServicePathOnly;
			}
			else
			{
				// With no sites, the designer's "All" item is removed too, leaving the combo
				// empty.
				siteCombo.Items.Clear();
			}
            lblDBName.Text = "*********************";
			lblDBServer.Text = "*********************";
		}

		/// <summary>
		/// Given items ["All", "SiteA", "SiteB"], picking SiteB (index 2) shows conStrList[1] and
		/// looks up SiteB's path. "All" shows the first site's path and the first connection
		/// string, and masks the detail labels.
		/// </summary>
		private void siteCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (siteCombo.Items.Count > 0)
			{
				privateAssetsPathEdit.Text = this.ServicePathOnly;

				if (siteCombo.SelectedIndex == 0)
				{
					assetsPathEdit.Text = this.siteInfoList[0].SitePhysicalPath;
					dbNameLabel.Text = this.conStrList[0].ConnectionString;
                    
                    lblAssetsPathEdit.Text = "*********************";
                    lblDBName.Text = "*********************";
                    lblDBServer.Text = "*********************";
					lblSiteID.Text = "*********************";
				}
				else
				{
					// Assigning new text raises dbNameLabel_TextChanged; the explicit
					// PopulateDBLabels call below covers the case where the text is unchanged and
					// no event fires.
					dbNameLabel.Text = conStrList[siteCombo.SelectedIndex - 1].ConnectionString;

					foreach (SiteInformation info in siteInfoList)
					{
						// The first site whose name matches wins, so sites with duplicate names
						// all resolve to the first one. lblSiteID keeps the name for IDOK_Click's
						// later Find.
						if (info.SiteName == siteCombo.SelectedItem.ToString())
						{
							lblSiteID.Text = info.SiteName;
							assetsPathEdit.Text = info.SitePhysicalPath;
							lblAssetsPathEdit.Text = info.SitePhysicalPath;							
							break;
						}
					}

                    this.PopulateDBLabels();
				}
			}
			else
			{
				// Reached only when the combo has no items; this branch indexes the first element
				// of each list directly.
				dbNameLabel.Text = this.conStrList[0].ConnectionString;
				assetsPathEdit.Text = this.siteInfoList[0].SitePhysicalPath;
			}
		}

		private void IDCANCEL_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Running disables the inputs and shows wait cursors. Clearing it re-enables them, then
		/// lets the site combo and the remote folder box back in according to which radio button is
		/// checked.
		/// </summary>
		public void UiState(bool Running)
		{
			if (Running)
			{
				IDOK.Enabled = false;

				this.forceRegeneration.Enabled = false;
				this.siteCombo.Enabled = false;

				this.grpGenerate.Cursor = Cursors.WaitCursor;
				this.remoteServer.Enabled = false;
				this.grpApply.Cursor = Cursors.WaitCursor;
				this.radioButton1.Enabled = false;
				this.radioButton2.Enabled = false;
			}
			else
			{
				IDOK.Enabled = true;
				this.forceRegeneration.Enabled = true;

				this.grpGenerate.Cursor = Cursors.Default;
				this.grpApply.Cursor = Cursors.Default;
				this.radioButton1.Enabled = true;
				this.radioButton2.Enabled = true;
				if (this.radioButton1.Checked)
				{
					this.siteCombo.Enabled = true;
					this.remoteServer.Enabled = false;
				}
				else
				{
					this.siteCombo.Enabled = false;
					this.remoteServer.Enabled = true;
				}
			}
		}

		/// <summary>
		/// The whole run happens synchronously on the UI thread, and every early return calls
		/// UiState(false) so the inputs come back.
		/// </summary>
		private void IDOK_Click(object sender, EventArgs e)
		{
			UiState(true);

			string msg = "Running this utility will Stop and Restart the Jallavik Windows Service";
			const string caption = "Warning";
			var buttons = MessageBoxButtons.YesNo;
			var icon = MessageBoxIcon.Warning;

			UpdateStatusTextInWorkerThread("Starting certificate creation process       ");

			// radioButton2 unchecked means generate mode; the else branch is apply mode.
			if (radioButton2.Checked == false)
			{
				if (MessageBox.Show(msg, caption, buttons, icon) == DialogResult.No)
				{
					UiState(false);
					return;
				}

				// Read the value of the server's public key from the registry.
				// Use that key to see if a certificate for the server has been
				// created on this machine.  
				string publicKey = "";
				// Generation is skipped only when the Server registry key opens and "Discard
				// Existing Keys" is unchecked. A value for this host need not exist under that
				// key.
				if (!this.GetRegistryKey(this.localServer.Text, out publicKey) || this.forceRegeneration.Checked)
				{

					// ------------------ create the server and client certificates
					if (this.assetsPathEdit.Text.Trim() == "")
					{
						MessageBox.Show("Please browse for site directory", "SecurityConfigurator", MessageBoxButtons.OK);
						UiState(false);
						return;
					}

					if (this.privateAssetsPathEdit.Text.Trim() == "")
					{
						MessageBox.Show("Please browse for jallavik windows services directory", "SecurityConfigurator", MessageBoxButtons.OK);
						UiState(false);
						return;
					}

					if (this.localServer.Text.Trim() == "")
					{
						MessageBox.Show("Please enter a valid Local Server", "SecurityConfigurator", MessageBoxButtons.OK);
						UiState(false);
						return;
					}

					// create eSync Server PUBLIC certification
					UpdateStatusTextInWorkerThread("Creating server public key started      ");
					// Each public step writes both a .cer and a .pvk, and CreatePrivateKey reads
					// both to produce the .pfx, so each public call must come before its private
					// call.
					CreatePublicKey(this.localServer.Text + "_SyncServer.cer");
					UpdateStatusTextInWorkerThread("Creating server public key ended        ");

					// create eSync Server Private certification
					UpdateStatusTextInWorkerThread("Creating server private key started     ");
					CreatePrivateKey(this.localServer.Text + "_SyncServer.cer");
					UpdateStatusTextInWorkerThread("Creating server private key ended       ");

					// create eSync Client PUBLIC certification
					UpdateStatusTextInWorkerThread("Creating client public key started      ");
					CreatePublicKey(this.localServer.Text + "_SyncClient.cer");
					UpdateStatusTextInWorkerThread("Creating client public key ended        ");

					// create eSync Client Private certification
					UpdateStatusTextInWorkerThread("Creating client private key started     ");
					CreatePrivateKey(this.localServer.Text + "_SyncClient.cer");
					UpdateStatusTextInWorkerThread("Creating client private key ended       ");
					this.Refresh();
				}


				// Copy all certificates to the Jallavik service directory
				Thread.Sleep(1000);
				// This overwrites publicKey with the Base64 text of this host's server .cer found
				// in the program directory.
				this.CopyServerAndClientFilesToService(out publicKey);

				UpdateStatusTextInWorkerThread("Copying client certificates to site started     ");

				// CertPath ends with a separator here, and each GetFiles pattern below is an exact
				// file name, so each loop copies at most one file.
				String CertPath = privateAssetsPathEdit.Text + Path.DirectorySeparatorChar;

				UpdateStatusTextInWorkerThread("Updating web config file started                                         ");
				Thread.Sleep(1000);

				// "All" updates every site whose directory exists and skips the rest. Otherwise
				// only the path in assetsPathEdit is used.
				if (this.siteCombo.Items[this.siteCombo.SelectedIndex].ToString() == "All")
				{
					foreach (SiteInformation info in this.siteInfoList)
					{
						String destinationPath = info.SitePhysicalPath;
						if (Directory.Exists(destinationPath))
						{
							// get the public certificate
							foreach (string fileName in Directory.GetFiles(CertPath, this.localServer.Text + "_SyncClient.cer"))
							{
								File.Copy(fileName, destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
							}

							// get the private key certificate
							foreach (string fileName in Directory.GetFiles(CertPath, this.localServer.Text + "_SyncClient.pvk"))
							{
								File.Copy(fileName, destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
							}

							// get the pfx certificate
							foreach (string fileName in Directory.GetFiles(CertPath, this.localServer.Text + "_SyncClient.pfx"))
							{
								File.Copy(fileName, destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
							}

							UpdateStatusTextInWorkerThread("Copying client certificates to site ended       ");

							//save the client certificates on the service configuration file
							SaveServerClientCertificate(publicKey, info);

							//Update the registry with the public key and server information that is being exported
							UpdateClientWithRegistryKey(publicKey, info);
						}
					}
				}
				else
				{
					String destinationPath = this.assetsPathEdit.Text;
					if (Directory.Exists(destinationPath))
					{
						// List.Find returns null when no site name equals lblSiteID.Text.
						SiteInformation siteInfo = siteInfoList.Find(delegate(SiteInformation info) { return info.SiteName == lblSiteID.Text; });
						
						// get the public certificates
						foreach (string fileName in Directory.GetFiles(CertPath, this.localServer.Text + "_SyncClient.cer"))
						{
							File.Copy(fileName, destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
						}

						// get the private key certificates
						foreach (string fileName in Directory.GetFiles(CertPath, this.localServer.Text + "_SyncClient.pvk"))
						{
							File.Copy(fileName, destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
						}

						// get the pfx certificate
						foreach (string fileName in Directory.GetFiles(CertPath, this.localServer.Text + "_SyncClient.pfx"))
						{
							File.Copy(fileName, destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
						}

						UpdateStatusTextInWorkerThread("Copying client certificates to site ended       ");

						//save the client certificates on the service configuration file
						SaveServerClientCertificate(publicKey, siteInfo);

						//Update the registry with the public key and server information that is being exported
						UpdateClientWithRegistryKey(publicKey, siteInfo);
					}
				}

				UpdateStatusTextInWorkerThread("Updating web config file ended      ");
			}
			else
			{
				// Apply mode requires a non-blank path that exists as a directory.
				if (remoteServer.Text.Trim() == "" ||
					Directory.Exists(remoteServer.Text.Trim()) == false)
				{
					MessageBox.Show("Please enter a valid folder path which contains remote server certificates", "SecurityConfigurator", MessageBoxButtons.OK);
					UiState(false);
					return;
				}

				DirectoryInfo directoryInfo = new DirectoryInfo(remoteServer.Text.Trim());
				FileInfo[] cerFiles = directoryInfo.GetFiles("*.cer");
				FileInfo[] pfxFiles = directoryInfo.GetFiles("*.pfx");
				FileInfo[] pvkFiles = directoryInfo.GetFiles("*.pvk");

				// Exactly two files of each extension are accepted, for example WEB02_SyncServer
				// and WEB02_SyncClient as .cer, .pfx and .pvk.
				if (cerFiles.Length != 2 || pfxFiles.Length != 2 || pvkFiles.Length != 2)
				{
					MessageBox.Show("Please make sure 6 certificates from only one client exist in this folder \"" + remoteServer.Text.Trim() + "\"", "SecurityConfigurator", MessageBoxButtons.OK);
					UiState(false);
					return;
				}

				if (MessageBox.Show(msg, caption, buttons, icon) == DialogResult.No)
				{
					UiState(false);
					return;
				}

				string publicKey = "", clientCertificateName = "";

				// ----------------- Copy remote server's certificates
				String CertPath = privateAssetsPathEdit.Text;

				if (remoteServer.Text != "")
				{
					foreach (string fileName in Directory.GetFiles(remoteServer.Text, "*Client.cer"))
					{
						File.Copy(fileName, CertPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
					}
				}

				if (remoteServer.Text != "")
				{
					foreach (string fileName in Directory.GetFiles(remoteServer.Text, "*Client.pvk"))
					{
						File.Copy(fileName, CertPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
					}
				}

				if (remoteServer.Text != "")
				{
					foreach (string fileName in Directory.GetFiles(remoteServer.Text, "*Client.pfx"))
					{
						File.Copy(fileName, CertPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
					}
				}

				if (remoteServer.Text != "")
				{
					// fileName is a full path, so "_SyncServer" never sits at index 0. Any .cer
					// whose path lacks it is copied (overwriting the copy made above), and the
					// last such file names the client certificate. The server .cer supplies
					// publicKey.
					foreach (string fileName in Directory.GetFiles(remoteServer.Text, "*.cer"))
					{
						if (fileName.IndexOf("_SyncServer") <= 0)
							File.Copy(fileName, CertPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);

						if (fileName.IndexOf("_SyncServer") >= 0)
						{
							publicKey = this.GetPublicKey(fileName);
						}
						else
						{
							clientCertificateName = Path.GetFileName(fileName);
						}
					}
				}

				UpdateStatusTextInWorkerThread("Updating Jallavik Windows Service config file started     ");

				// Records the remote server's certificate text under the client certificate's name
				// in the service config.
				SaveClientCertificate(publicKey, clientCertificateName);
			}

			this.UpdateStatusTextInWorkerThread("Stopping and starting Jallavik Windows Service 3.0        ");
			this.StopStartJallavikWindowsService();

			// The final message depends on the combo selection in both modes, even though the
			// combo is disabled in apply mode.
			if (this.siteCombo.Items[this.siteCombo.SelectedIndex].ToString() == "All")
			{
				this.UpdateStatusTextInWorkerThread("All sites are now configured for eSync.");
				MessageBox.Show("All sites are now configured for eSync.", "Jallavik", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				this.UpdateStatusTextInWorkerThread("Selected site is now configured for eSync.  ");
				MessageBox.Show("Selected site is now configured for eSync.", "Jallavik", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			UiState(false);
		}

		/// <summary>
		/// Any read failure is swallowed and yields an empty string.
		/// </summary>
		private string GetFileContents(string FullPath)
		{
			string strContents = "";

			try
			{
				StreamReader sr = new StreamReader(FullPath);
				strContents = sr.ReadToEnd();
				sr.Close();

			}
			catch { }

			return (strContents);
		}


		/// <summary>
		/// selectedIndex is a siteInfoList index. For a site path C:\Sites\A without "workarea",
		/// the alias file is C:\Sites\A\workarea\collectiontopiclist.xml and the result starts
		/// C:\Sites\A\workarea\help\.
		/// </summary>
		public string GetHelpLink(int selectedIndex)
		{
			string helpFile = siteInfoList[selectedIndex].SitePhysicalPath;

			// IndexOf is case-sensitive and must find "workarea" after position 0 to take the
			// first branch.
			if (helpFile.IndexOf("workarea") > 0)
				helpFile = Path.Combine(helpFile, "collectiontopiclist.xml");
			else
				helpFile = Path.Combine(helpFile, "workarea\\collectiontopiclist.xml");


			string aliasLink = String.Empty;

			if (File.Exists(helpFile))
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(helpFile);

				XmlNode mapNode = xmlDoc.SelectSingleNode(String.Format(HelpAliasXPathFormat, HelpDefaultAlias));

				if (mapNode == null)
				{
					// The alias file exists but has no Map for the alias, so the link falls back
					// to the index page with the alias as its query.
					aliasLink = HelpIndexUrl + HelpDefaultAlias;
				}
				else
				{
					XmlAttribute hrefAttribute = mapNode.Attributes[HelpHref];

					if (hrefAttribute != null && hrefAttribute.Value != null)
					{
						// Path.Combine would treat a leading '/' as rooted and drop the help root,
						// hence TrimStart. A missing Href leaves aliasLink empty, and the help
						// root itself is returned.
						aliasLink = hrefAttribute.Value.TrimStart('/');
					}
				}
			}
			else
			{
				aliasLink = HelpAliasFileNotFoundUrl;
			}

			return (Path.Combine(Path.Combine(this.siteInfoList[selectedIndex].SitePhysicalPath, HelpRelativeRoot), aliasLink));
		}


		// Read the public key for the server from the registry.
		private bool GetRegistryKey(string localServer, out string publicKey)
		{

			RegistryKey sk1 = null;
			publicKey = "";
			RegistryKey rk = Registry.LocalMachine;
			try
			{
				sk1 = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30\Server", true);
				if (sk1 != null)
				{
					publicKey = (String)sk1.GetValue(localServer);
					return true;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (sk1 != null)
					sk1.Close();
				if (rk != null)
					rk.Close();
			}
			return false;
		}


		// Copy the generated certificates from the program directory to the
		// service directory, read the value of the server's public key and
		// write it into the service config file and the registry.
		private void CopyServerAndClientFilesToService(out string publicKey)
		{

			string clientCertificateName = "";
			publicKey = "";

			UpdateStatusTextInWorkerThread("Copying certificates to jallavik windows services started     ");
			String CertPath = privateAssetsPathEdit.Text;
			String executableDir = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar;
			foreach (string fileName in Directory.GetFiles(executableDir, "*.cer"))
			{
				File.Copy(fileName, CertPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
				if (fileName.IndexOf("_SyncServer") >= 0)
				{
					// IndexOf is a case-sensitive substring test, so a host WEB1 also matches
					// WEB10_SyncServer.cer, and the last match in enumeration order wins.
					if (Path.GetFileName(fileName).IndexOf(localServer.Text) >= 0)
					{
						publicKey = this.GetPublicKey(fileName);
					}
				}
				else
				{
					if (Path.GetFileName(fileName).IndexOf(localServer.Text) >= 0)
					{
						clientCertificateName = Path.GetFileName(fileName);
					}
				}
			}


			foreach (string fileName in Directory.GetFiles(executableDir, "*.pvk"))
			{
				File.Copy(fileName, CertPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
			}

			foreach (string fileName in Directory.GetFiles(executableDir, "*.pfx"))
			{
				File.Copy(fileName, CertPath + Path.DirectorySeparatorChar + Path.GetFileName(fileName), true);
			}

			UpdateStatusTextInWorkerThread("Copying certificates to jallavik windows services ended       ");


			UpdateStatusTextInWorkerThread("Updating Jallavik Windows Service config file started     ");


			SiteInformation info = siteInfoList.Find(delegate(SiteInformation info1)
			{ return info1.ApplicationName == (string)siteCombo.Items[siteCombo.SelectedIndex]; });


			// The service config and then the Server registry key are written with the values
			// collected above, so a missing .cer leaves them empty strings.
			SaveClientCertificate(publicKey, clientCertificateName);


			// save the server certificates to registry
			UpdateServerWithRegistryKey(publicKey, clientCertificateName);
			UpdateStatusTextInWorkerThread("Updating Jallavik Windows Service config file ended   ");
		}

		/// <summary>
		/// The value name joins the two fields with no separator: SiteName "SiteA" and
		/// ApplicationName "App1" give "SiteAApp1". The Clients key is created if it does not
		/// exist.
		/// </summary>
		private void UpdateClientWithRegistryKey(string publicKey, SiteInformation siteInfo)
		{

			RegistryKey sk1 = null;
			RegistryKey rk = Registry.LocalMachine;
			try
			{
				sk1 = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30\Clients", true);
				if (sk1 == null)
				{
					sk1 = rk.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30\Clients");
				}
				if (sk1 != null)
				{
					sk1.SetValue(siteInfo.SiteName + siteInfo.ApplicationName, publicKey, RegistryValueKind.String);
				}

			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (sk1 != null)
					sk1.Close();
				if (rk != null)
					rk.Close();
			}
		}

		/// <summary>
		/// The value name is the host name, the same name GetRegistryKey reads back under the
		/// Server key.
		/// </summary>
		private void UpdateServerWithRegistryKey(string publicKey, string clientCertificateName)
		{

			RegistryKey sk1 = null;
			RegistryKey rk = Registry.LocalMachine;
			try
			{
				sk1 = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30\Server", true);
				if (sk1 == null)
				{
					sk1 = rk.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30\Server");
				}
				if (sk1 != null)
				{
					sk1.SetValue(localServer.Text, publicKey, RegistryValueKind.String);
				}

			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (sk1 != null)
					sk1.Close();
				if (rk != null)
					rk.Close();
			}

		}

		/// <summary>
		/// Updates the service's own config file. It sets the certificate text on every entry keyed
		/// by certificateName (or adds one at the end), appends the name to each service's
		/// comma-separated ClientCertificates, and appends the .pfx form to each endpoint. Example:
		/// "A_SyncClient.cer" becomes "A_SyncClient.cer,B_SyncClient.cer".
		/// </summary>
		private void SaveClientCertificate(string encodedValue, string certificateName)
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(ServicePath);

			Section s = (Section)config.GetSection("jallavik.serviceModel");
			if (s != null)
			{
				bool foundKey = false;
				foreach (PublicCertificateElement pce in s.PublicCertificates)
				{
					if (pce.Key == certificateName)
					{
						pce.EncodedValue = encodedValue;
						foundKey = true;
					}
				}
				if (!foundKey)
				{
					PublicCertificateElement newelement = new PublicCertificateElement();
					newelement.EncodedValue = encodedValue;
					newelement.Key = certificateName;
					s.PublicCertificates.AddNewKey(s.PublicCertificates.Count, newelement);
				}
				foreach (ServiceElement se in s.Services)
				{
					// The presence test is a substring match, so a name already contained in a
					// longer entry is not appended again.
					if (se.ClientCertificates.IndexOf(certificateName) < 0)
					{
						if (se.ClientCertificates == "")
						{
							se.ClientCertificates += certificateName;
						}
						else
						{
							se.ClientCertificates += "," + certificateName;
						}
					}
					se.ServerCertificate = localServer.Text + "_SyncServer.pfx";
				}
				foreach (EndPointElement ce in s.EndPoints)
				{
					// ChangeExtension turns WEB01_SyncClient.cer into WEB01_SyncClient.pfx, the
					// form endpoints list.
					if (ce.ClientCertificate.IndexOf(Path.ChangeExtension(certificateName, "pfx")) < 0)
					{
						if (ce.ClientCertificate == "")
						{
							ce.ClientCertificate += Path.ChangeExtension(certificateName, "pfx");
						}
						else
						{
							ce.ClientCertificate += "," + Path.ChangeExtension(certificateName, "pfx");
						}
					}

				}
			}
			// The save runs even when the section is absent.
			config.Save(ConfigurationSaveMode.Modified);
		}
		/// <summary>
		/// Opens the site's web.config as an exe config. Only when the appSettings "encodedValue"
		/// entry differs does it store the new text and replace, not append, the service and
		/// endpoint certificate names with this host's, then save. A missing "encodedValue" entry
		/// returns null and throws here.
		/// </summary>
		private void SaveServerClientCertificate(String encodedValue, SiteInformation siteInfo)
		{
			string configFile = siteInfo.SitePhysicalPath + "\\web.config";

			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			map.ExeConfigFilename = configFile;
			Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

			Console.WriteLine(config.FilePath);

			Section s = ((Section)(config.GetSection("jallavik.serviceModel")));

			if (config.AppSettings.Settings["encodedValue"].Value != encodedValue)
			{
				config.AppSettings.Settings["encodedValue"].Value = encodedValue;

				if (s != null)
				{
					foreach (ServiceElement se in s.Services)
					{
						se.ClientCertificates = localServer.Text + "_SyncClient.cer";
						se.ServerCertificate = localServer.Text + "_SyncServer.pfx";
					}
					foreach (EndPointElement ce in s.EndPoints)
					{
						ce.ClientCertificate = localServer.Text + "_SyncClient.pfx";
					}
				}
				config.Save(ConfigurationSaveMode.Modified);
			}
		}

		/// <summary>
		/// The value called the public key is the whole certificate exported in DER form and
		/// Base64-encoded, not the bare key.
		/// </summary>
		string GetPublicKey(string certificate)
		{
			X509Certificate x509 = new X509Certificate(certificate);
			return Convert.ToBase64String(x509.Export(X509ContentType.Cert));

		}

		/// <summary>
		/// Stops the service on the local machine (".") if it is running, waiting up to 1 min 30 s.
		/// It then pauses 3 s and starts it. A timeout or a failed Start is caught and only blanks
		/// the status label.
		/// </summary>
		public void StopStartJallavikWindowsService()
		{
			System.ServiceProcess.ServiceController oSC = new System.ServiceProcess.ServiceController();

			oSC.MachineName = ".";
			oSC.ServiceName = ServiceName;
			try
			{
				if (oSC.Status == System.ServiceProcess.ServiceControllerStatus.Running)
				{
					oSC.Stop();
					oSC.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 30));
				}
			}
			catch
			{
				this.statusLbl.Text = "";
			}
			Thread.Sleep(3000);
			try
			{
				oSC.Start();
			}
			catch
			{
				this.statusLbl.Text = "";
			}
		}

		/// <summary>
		/// Old .cer and .pvk files are deleted first so the tool writes fresh ones. For
		/// WEB01_SyncServer.cer the arguments name that file and WEB01_SyncServer.pvk beside it in
		/// the program directory.
		/// </summary>
		private void CreatePublicKey(string certName)
		{
			// this is just the command, not the parameters
			String executablePath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + @"ektroncert.exe";
			// Validity runs from 01/01/2008 to ten years after today in UTC: a run on 15 March
			// 2024 passes -e 03/15/2034, with "/" whatever the current culture's date separator.
			String CertificatePath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + certName;
			DateTime dt = DateTime.UtcNow;
			dt = dt.AddYears(10); //ten years from today.
			string pvkDate = dt.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
			String arguments = String.Format("-r -n \"CN={0}\" -b 01/01/2008 -e {1} -sky exchange \"{2}\" -sv \"{3}\"",
												new Object[] { "jallavik", pvkDate, CertificatePath, Path.ChangeExtension(CertificatePath, "pvk") });

			if (File.Exists(CertificatePath))
			{
				File.Delete(CertificatePath);
			}
			if (File.Exists(Path.ChangeExtension(CertificatePath, "pvk")))
			{
				File.Delete(Path.ChangeExtension(CertificatePath, "pvk"));
			}

			CCallMakeCertClass call = new CCallMakeCertClass();
			call.MakeCertificate(executablePath, arguments, 100000, "jallavik");
		}

		/// <summary>
		/// The format places {1}, the .pvk, before {0}, the .cer. For WEB01_SyncClient.cer the tool
		/// reads WEB01_SyncClient.pvk and .cer and writes WEB01_SyncClient.pfx, after any existing
		/// .pfx is deleted.
		/// </summary>
		private void CreatePrivateKey(string privateCertName)
		{
			// this is just the command, not the parameters
			String executablePath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + @"ektronpublickey.exe";
			String CertificatePath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + privateCertName;

			String arguments = String.Format("-pvk \"{1}\" -spc \"{0}\" -pfx \"{2}\"", CertificatePath, Path.ChangeExtension(CertificatePath, "pvk"), Path.ChangeExtension(CertificatePath, "pfx"));

			if (File.Exists(Path.ChangeExtension(CertificatePath, "pfx")))
			{
				File.Delete(Path.ChangeExtension(CertificatePath, "pfx"));
			}

			CCallMakeCertClass call = new CCallMakeCertClass();
			call.MakePrivateCertificate(executablePath, arguments, 100000, "jallavik");
		}

		private void IDHELP_Click(object sender, EventArgs e)
		{

			try
			{
				// Combo index k > 0 maps to site k - 1, and "All" (0) also maps to site 0, so both
				// the first two entries open the first site's help.
				int index = siteCombo.SelectedIndex;
				if (index > 0)
					index--;

				ReadCMSConfigInfo readCMSConfigInfo = new ReadCMSConfigInfo();
				readCMSConfigInfo.GetCMSConnectionStrings();
				Process.Start("file://" + this.GetHelpLink(index).Replace("\\", "/"));
			}
			catch
			{
			}

		}

		private void browseClientCert_Click(object sender, EventArgs e)
		{
			// The path is taken only when the dialog returns OK; cancelling leaves the box
			// unchanged.
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				this.remoteServer.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		private void browseAssets_Click(object sender, EventArgs e)
		{
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				this.assetsPathEdit.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		private void browsePrivateAssets_Click(object sender, EventArgs e)
		{
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				this.privateAssetsPathEdit.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		/// <summary>
		/// Switches between generate mode (path inputs, the combo and the checkbox are enabled, the
		/// button reads Generate) and apply mode (only the remote folder inputs are enabled, the
		/// button reads Apply).
		/// </summary>
		private void radioButton1_CheckedChanged(object sender, EventArgs e)
		{
			if (radioButton1.Checked == true)
			{
				remoteServer.Enabled = false;
				browseClientCert.Enabled = false;
				assetsPathEdit.Enabled = true;
				browseAssets.Enabled = true;
				privateAssetsPathEdit.Enabled = true;
				browsePrivateAssets.Enabled = true;
				forceRegeneration.Enabled = true;
				IDOK.Text = "&Generate";
				siteCombo.Enabled = true;
			}
			else
			{
				remoteServer.Enabled = true;
				browseClientCert.Enabled = true;
				assetsPathEdit.Enabled = false;
				browseAssets.Enabled = false;
				privateAssetsPathEdit.Enabled = false;
				browsePrivateAssets.Enabled = false;
				forceRegeneration.Enabled = false;
				IDOK.Text = "&Apply";
				siteCombo.Enabled = false;
			}

		}

		/// <summary>
		/// Mirrors radioButton1_CheckedChanged for the path inputs; localServer stays disabled in
		/// both states.
		/// </summary>
		private void radioButton2_CheckedChanged(object sender, EventArgs e)
		{
			if (radioButton2.Checked == true)
			{
				remoteServer.Enabled = true;
				browseClientCert.Enabled = true;
				localServer.Enabled = false;
				assetsPathEdit.Enabled = false;
				browseAssets.Enabled = false;
				privateAssetsPathEdit.Enabled = false;
				browsePrivateAssets.Enabled = false;
			}
			else
			{
				remoteServer.Enabled = false;
				browseClientCert.Enabled = false;
				localServer.Enabled = false;
				assetsPathEdit.Enabled = true;
				browseAssets.Enabled = true;
				privateAssetsPathEdit.Enabled = true;
				browsePrivateAssets.Enabled = true;
			}
		}

		delegate void UpdateStatusTextCallback(string msg);

		public void UpdateStatusTextInWorkerThread(string msg)
		{
			// Invoke marshals the call to the UI thread; when called from the UI thread itself, as
			// IDOK_Click does, the delegate runs directly.
			this.Invoke(new UpdateStatusTextCallback(UpdateStatusText), new Object[] { msg });
		}

		private void UpdateStatusText(string msg)
		{
			// The UI thread is busy with the whole run and processes no paint messages, so each
			// Update forces an immediate repaint; the blank text first clears the longer previous
			// message.
			this.statusLbl.Text = "                                                  ";
			this.statusLbl.Update();
			this.statusLbl.Text = msg;
			this.statusLbl.Update();
		}

		private void localServer_TextChanged(object sender, EventArgs e)
		{
			// Also runs when the constructor sets the host name, so the label always shows
			// localServer's text.
			this.lblLocalServer.Text = this.localServer.Text;
		}

        private void dbNameLabel_TextChanged(object sender, EventArgs e)
        {
            this.PopulateDBLabels();
        }

        public void PopulateDBLabels()
        {
            // The labels show the connection string's server and database under any of their
            // keywords ("server" or "data source", "database" or "initial catalog"), in any letter
            // case and with or without a trailing ";". For "server=SQL1;database=CMS400;" the
            // labels show SQL1 and CMS400.
            SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(this.dbNameLabel.Text);
			// A malformed connection string makes the builder throw ArgumentException; an empty
			// one leaves both labels empty.
			this.lblDBServer.Text = connection.DataSource;
			this.lblDBName.Text = connection.InitialCatalog;
        }
	}


}
