/*
 * Builds a per-computer table of client key files and service configuration entries, and deletes
 * them for a chosen remote computer. The constructor fixes the folder of the service executable.
 * initializeData then rebuilds a fresh CertificateData: loadFiles reports the .cer, .pvk and .pfx
 * files, readServiceConfigFile reports the "jallavik.serviceModel" entries, and the result fills
 * the grid. Remove_Click confirms with the user, calls doDelete for each chosen computer, restarts
 * the service once through the owner, and reloads. The grid handlers choose icons and decide
 * whether Remove is enabled.
 */
using SecurityConfigurator.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace SecurityConfigurator
{
    /// <summary>
    /// Lists, per computer tag, which client key files and service configuration entries exist, and
    /// removes them for remote computers.
    /// </summary>
    public class CertificateManagerForm : Form
    {
        /// <summary>
        /// Order matters. The grid and Remove button must exist before initializeData touches them,
        /// and parent must be set before path is derived from parent.ServicePath.
        /// </summary>
        public CertificateManagerForm(SecurityConfigurator owner)
        {
            InitializeComponent();
            this.parent = owner;
            // Key files are looked up in the folder that holds the service executable. The
            // configuration is opened from the executable path itself.
            path = new FileInfo(parent.ServicePath).Directory.FullName;
            this.initializeData();
        }

        /// <summary>
        /// This is public and is called again after a removal, so each call must fully replace both
        /// the collected data and the grid rows.
        /// </summary>
        public void initializeData()
        {
            // A fresh CertificateData is created on each load, so rows for removed keys disappear
            // after a reload.
            CertData = new CertificateData();
            // Files are read first, then configuration. Both report into the same CertData by tag.
            this.loadFiles();
            this.readServiceConfigFile();
            // Without this Clear, a reload after Remove_Click would add every remaining row a
            // second time.
            certGridView1.Rows.Clear();
            foreach (CertificateDetails details in CertData)
            {
                // The array fills cells left to right. Column 0 holds the name, and CellFormatting
                // turns every other value into an icon by testing whether its text is "True".
                certGridView1.Rows.Add(details.toObjectArray());
            }

            // Stays disabled until a selection change enables it.
            this.Remove.Enabled = false;
        }

        /// <summary>
        /// Runs three passes of the same pattern, one per extension. Each pass reports a different
        /// EntryAspects value for every file name that ends in "_SyncClient" plus that extension.
        /// </summary>
        private void loadFiles()
        {
            List<string> files = new List<string>();
            // The wildcard only prefilters. The upper-cased suffix test below keeps just names
            // ending in "_SyncClient", in any letter case. Example: "PC7_SyncClient.cer" is 18
            // characters; removing the 15-character suffix gives the tag "PC7".
            files.AddRange(Directory.GetFiles(path, "*Client.cer"));
            // Reassigning the delegate's parameter changes only a local copy; the list itself is
            // not altered.
            files.ForEach(delegate (string file)
            {
                if (file.ToUpper().EndsWith("_SYNCCLIENT.CER"))
                {
                    // GetFiles returns full paths. Cutting the suffix from the full path would
                    // leave the folder inside the tag, so only the file name is kept.
                    file = new System.IO.FileInfo(file).Name;
                    string tag = file.Substring(0, file.Length - "_SyncClient.cer".Length);
                    CertData.addDetails(tag, EntryAspects.CerFile);
                }
            });

            // The list is emptied before reuse, so the .pvk pass does not re-test the .cer names.
            files.Clear();
            files.AddRange(Directory.GetFiles(path, "*Client.pvk"));
            files.ForEach(delegate (string file)
            {
                if (file.ToUpper().EndsWith("_SYNCCLIENT.PVK"))
                {
                    file = new System.IO.FileInfo(file).Name;
                    string tag = file.Substring(0, file.Length - "_SyncClient.pvk".Length);
                    CertData.addDetails(tag, EntryAspects.PvkFile);
                }
            });

            files.Clear();
            // The .pfx pass follows the same steps and reports PfxFile.
            files.AddRange(Directory.GetFiles(path, "*Client.pfx"));
            files.ForEach(delegate (string file)
            {
                if (file.ToUpper().EndsWith("_SYNCCLIENT.PFX"))
                {
                    file = new System.IO.FileInfo(file).Name;
                    string tag = file.Substring(0, file.Length - "_SyncClient.pfx".Length);
                    CertData.addDetails(tag, EntryAspects.PfxFile);
                }
            });
        }

        /// <summary>
        /// Reads the service's own configuration and reports three aspects. Public certificate keys
        /// ending in .cer give CertKeyEntry. Services' comma lists of .cer names give
        /// ServiceKeyEntry. Endpoints' comma lists of .pfx names give EndPointKeyEntry.
        /// </summary>
        private void readServiceConfigFile()
        {
            // A missing section yields null, and then only the file columns are filled.
            Jallavik.FileSync.Common.Sync.Section serviceSection = (Jallavik.FileSync.Common.Sync.Section)ConfigurationManager.OpenExeConfiguration(parent.ServicePath).GetSection("jallavik.serviceModel");

            if (serviceSection != null)
            {

                // Only the key's text is used here. The suffix test ignores letter case, as it
                // does for files.
                foreach (Jallavik.FileSync.Common.Sync.PublicCertificateElement item in serviceSection.PublicCertificates)
                {
                    if (item.Key.ToUpper().EndsWith("_SYNCCLIENT.CER"))
                    {
                        // The upper-case suffix has the same length as the real one, so the tag
                        // keeps its original casing.
                        string tag = item.Key.Substring(0, item.Key.Length - "_SYNCCLIENT.CER".Length);
                        CertData.addDetails(tag, EntryAspects.CertKeyEntry);
                    }
                }

                // Collects the distinct trimmed names across all services, so a certificate shared
                // by several services is reported once. Contains is case-sensitive, so names that
                // differ only in case are both kept.
                List<string> clientCertList = new List<string>();
                foreach (Jallavik.FileSync.Common.Sync.ServiceElement item in serviceSection.Services)
                {
                    // A single name is trimmed and kept as is. A comma list, and also an empty
                    // value, goes to Split. An empty value becomes one empty entry, which the
                    // suffix filter below drops.
                    if (item.ClientCertificates.Length > 0 && item.ClientCertificates.IndexOf(",") < 0)
                    {
                        if (!clientCertList.Contains(item.ClientCertificates.Trim()))
                        {
                            clientCertList.Add(item.ClientCertificates.Trim());
                        }
                    }
                    else
                    {
                        List<string> listOfCerts = new List<string>();
                        // Example: "A_SyncClient.cer, B_SyncClient.cer" splits into
                        // "A_SyncClient.cer" and " B_SyncClient.cer". The second is trimmed to
                        // "B_SyncClient.cer" before the duplicate check.
                        listOfCerts.AddRange(item.ClientCertificates.Split(','));
                        foreach (string entry in listOfCerts)
                        {
                            if (!clientCertList.Contains(entry.Trim()))
                            {
                                clientCertList.Add(entry.Trim());
                            }
                        }
                    }
                }

                // Entries are already trimmed, so cutting the suffix length leaves just the tag. A
                // name without the suffix, such as another file type, is skipped.
                foreach (string entry in clientCertList)
                {
                    if (entry.ToUpper().EndsWith("_SYNCCLIENT.CER"))
                    {
                        string tag = entry.Substring(0, entry.Length - "_SYNCCLIENT.CER".Length);
                        CertData.addDetails(tag, EntryAspects.ServiceKeyEntry);
                    }
                }

                // Follows the same scheme as the service list, but endpoint entries name .pfx
                // files.
                List<string> endpointCertList = new List<string>();
                foreach (Jallavik.FileSync.Common.Sync.EndPointElement item in serviceSection.EndPoints)
                {
                    if (item.ClientCertificate.Length > 0 && item.ClientCertificate.IndexOf(",") < 0)
                    {
                        if (!endpointCertList.Contains(item.ClientCertificate.Trim()))
                        {
                            endpointCertList.Add(item.ClientCertificate.Trim());
                        }
                    }
                    else
                    {
                        List<string> listOfCerts = new List<string>();
                        listOfCerts.AddRange(item.ClientCertificate.Split(','));
                        foreach (string entry in listOfCerts)
                        {
                            if (!endpointCertList.Contains(entry.Trim()))
                            {
                                endpointCertList.Add(entry.Trim());
                            }
                        }
                    }
                }

                // Only .pfx names count for endpoints. A .cer name listed on an endpoint is
                // ignored.
                foreach (string entry in endpointCertList)
                {
                    if (entry.ToUpper().EndsWith("_SYNCCLIENT.PFX"))
                    {
                        string tag = entry.Substring(0, entry.Length - "_SYNCCLIENT.PFX".Length);
                        CertData.addDetails(tag, EntryAspects.EndPointKeyEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Walks every row and acts only on the selected ones. result doubles as a flag for whether
        /// the restart warning has already been answered, and changed records whether any doDelete
        /// ran.
        /// </summary>
        private void Remove_Click(object sender, EventArgs e)
        {
            string caption = "";
            DialogResult result = DialogResult.None;
            bool changed = false;
            foreach (DataGridViewRow dvRow in certGridView1.Rows)
            {
                if (dvRow.Selected)
                {
                    // The name read from this column is compared exactly, including case, with the
                    // owner's local server text.
                    string computerName = dvRow.Cells["ComputerName"].Value as string;

                    if (computerName == parent.LocalServerText)
                    {
                        string displayMessage = "You cannot delete the key for the local server.";
                        caption = "Error";
                        MessageBox.Show(displayMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // The restart warning is asked only once per click, before the first
                        // deletion. Answering No returns before anything is deleted.
                        if (result == DialogResult.None)
                        {
                            string displayMessage = "This operation will stop and restart the Jallavik Windows Service. Do you want to continue?";
                            caption = "Warning";
                            result = MessageBox.Show(displayMessage, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            if (result == DialogResult.No)
                            {
                                return;
                            }
                        }

                        // Each selected computer is confirmed separately. Answering No skips only
                        // that row and moves on to the next.
                        string displayMessageNextRemove = "Are you sure you want to delete the keys for " + computerName + "? This will break all syncing activity between the two machines for all sites.";
                        caption = "Warning";
                        if (MessageBox.Show(displayMessageNextRemove, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            // Each call opens, edits and saves the configuration on its own, so
                            // several removals in one click save the file several times.
                            this.doDelete(computerName);
                            changed = true;
                        }
                    }
                }
            }

            // The service is restarted once, after all deletions, and the grid is then rebuilt
            // from disk and the configuration.
            if (changed)
            {
                // If the restart warning was accepted but every per-computer question was
                // declined, changed stays false and the service is not restarted.
                parent.StopStartJallavikWindowsService();
                this.initializeData();
            }
        }

        /// <summary>
        /// Removes the three key files named after the tag, then removes the tag's names from
        /// public certificates, service lists and endpoint lists, and saves. The tag is joined
        /// straight into file and entry names, so it must be the tag shown in the grid.
        /// </summary>
        private void doDelete(string ComputerName)
        {
            // FileInfo.Delete does not throw when the file is absent, so a computer that has only
            // some of its files can still be removed.
            new FileInfo(path + System.IO.Path.DirectorySeparatorChar + ComputerName + "_SyncClient.cer").Delete();
            new FileInfo(path + System.IO.Path.DirectorySeparatorChar + ComputerName + "_SyncClient.pfx").Delete();
            new FileInfo(path + System.IO.Path.DirectorySeparatorChar + ComputerName + "_SyncClient.pvk").Delete();
            // A new Configuration is opened on each call, so it reflects any save made by an
            // earlier call in the same click.
            System.Configuration.Configuration xmlConfig = ConfigurationManager.OpenExeConfiguration(parent.ServicePath);
            Jallavik.FileSync.Common.Sync.Section serviceSection = (Jallavik.FileSync.Common.Sync.Section)xmlConfig.GetSection("jallavik.serviceModel");
            if (serviceSection != null)
            {
                // Iterates over a copy, because RemoveKey changes the collection being enumerated.
                foreach (Jallavik.FileSync.Common.Sync.PublicCertificateElement item in serviceSection.PublicCertificates.Cast<Jallavik.FileSync.Common.Sync.PublicCertificateElement>().ToList())
                {
                    // Only this computer's own key: PC1 must not take PC10's. The suffix's letter
                    // case may differ, as the listing allows.
                    if (string.Equals(item.Key, ComputerName + "_SyncClient.cer", StringComparison.OrdinalIgnoreCase))
                    {
                        // Removal uses the key as stored, so its original casing is matched.
                        serviceSection.PublicCertificates.RemoveKey(item.Key);
                    }
                }

                // Only each element's property is reassigned here and the collection itself is not
                // changed, so no copy is needed.
                foreach (Jallavik.FileSync.Common.Sync.ServiceElement item in serviceSection.Services)
                {
                    // This test is a substring match, while RemoveAll below drops only entries
                    // equal to the name once trimmed, ignoring case as the listing does.
                    if (item.ClientCertificates.Length > 0 && item.ClientCertificates.ToUpper().Contains((ComputerName + "_SyncClient.cer").ToUpper()))
                    {
                        List<string> clientCertList = new List<string>();
                        clientCertList.AddRange(item.ClientCertificates.Split(','));
                        // Trim applies only to the comparison. The entries that remain keep their
                        // original spacing; " B_SyncClient.cer" is written back with its leading
                        // space.
                        clientCertList.RemoveAll(delegate (string cert) { return string.Equals(cert.Trim(), ComputerName + "_SyncClient.cer", StringComparison.OrdinalIgnoreCase); });
                        // Aggregate throws on an empty list, hence the count check. Example:
                        // "A_SyncClient.cer,B_SyncClient.cer" minus A gives "B_SyncClient.cer";
                        // removing the only entry gives "".
                        item.ClientCertificates = clientCertList.Count > 0 ? clientCertList.Aggregate((left, right) => (left + "," + right)) : "";
                    }
                }

                // Endpoints are edited the same way, using the .pfx name.
                foreach (Jallavik.FileSync.Common.Sync.EndPointElement item in serviceSection.EndPoints)
                {
                    if (item.ClientCertificate.Length > 0 && item.ClientCertificate.ToUpper().Contains((ComputerName + "_SyncClient.pfx").ToUpper()))
                    {
                        List<string> endpointCertList = new List<string>();
                        endpointCertList.AddRange(item.ClientCertificate.Split(','));
                        endpointCertList.RemoveAll(delegate (string cert) { return string.Equals(cert.Trim(), ComputerName + "_SyncClient.pfx", StringComparison.OrdinalIgnoreCase); });
                        item.ClientCertificate = endpointCertList.Count > 0 ? endpointCertList.Aggregate((left, right) => (left + "," + right)) : "";
                    }
                }
            }

            // Modified mode writes only the changed elements. The key files are already deleted by
            // this point, even if saving fails.
            xmlConfig.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Closes without further changes. Any deletions already made have been saved and the
        /// service restarted.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void certGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Column 0 holds the computer name, and row -1 is the header. In every other cell, the
            // text "True" shows the check icon and any other value shows the delete icon.
            if (e.ColumnIndex > 0 && e.RowIndex > -1)
            {
                DataGridView dgv = sender as DataGridView;

                // Only the displayed value is replaced. The cell's stored value is unchanged, so
                // repainting tests the same "True" text again.
                if (dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString() == "True")
                {
                    e.Value = Resources.check;
                }
                else
                {
                    e.Value = Resources.delete;
                }
            }
        }

        private void certGridView1_CurrentCellChanged(object sender, EventArgs e)
        {
            // A single selected local-server row disables Remove and stops the loop, so later rows
            // cannot re-enable it. An empty selection leaves the button as it was.
            foreach (DataGridViewRow row in ((DataGridView)sender).SelectedRows)
            {
                // Column 0 is the same column that Remove_Click reads by the name "ComputerName",
                // because that column is added first.
                if (row.Cells[0].Value as string == parent.LocalServerText)
                {
                    this.Remove.Enabled = false;
                    return;
                }
                else
                {
                    this.Remove.Enabled = true;
                }
            }
        }

        /// <summary>
        /// components stays null in this form, so normally only the base class disposes the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order passed to AddRange sets the column indices that the handlers depend on, with
        /// index 0 for the name. FullRowSelect makes the row-level Selected and SelectedRows
        /// reflect what the user clicked. ReadOnly and the disabled add and delete options keep the
        /// grid as a view of the collected data.
        /// </summary>
        private void InitializeComponent()
        {
            this.certGridView1 = new System.Windows.Forms.DataGridView();
            this.ComputerName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CerFile = new System.Windows.Forms.DataGridViewImageColumn();
            this.PFXFile = new System.Windows.Forms.DataGridViewImageColumn();
            this.PVKFile = new System.Windows.Forms.DataGridViewImageColumn();
            this.CertKey = new System.Windows.Forms.DataGridViewImageColumn();
            this.ServiceKey = new System.Windows.Forms.DataGridViewImageColumn();
            this.EndPointKey = new System.Windows.Forms.DataGridViewImageColumn();
            this.Remove = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.certGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // certGridView1
            // 
            this.certGridView1.AllowUserToAddRows = false;
            this.certGridView1.AllowUserToDeleteRows = false;
            this.certGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.certGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.certGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ComputerName,
            this.CerFile,
            this.PFXFile,
            this.PVKFile,
            this.CertKey,
            this.ServiceKey,
            this.EndPointKey});
            this.certGridView1.Location = new System.Drawing.Point(14, 12);
            this.certGridView1.Name = "certGridView1";
            this.certGridView1.ReadOnly = true;
            this.certGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.certGridView1.Size = new System.Drawing.Size(417, 201);
            this.certGridView1.TabIndex = 0;
            this.certGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.certGridView1_CellFormatting);
            this.certGridView1.CurrentCellChanged += new System.EventHandler(this.certGridView1_CurrentCellChanged);
            // 
            // ComputerName
            // 
            this.ComputerName.HeaderText = "Computer Name";
            this.ComputerName.Name = "ComputerName";
            this.ComputerName.ReadOnly = true;
            this.ComputerName.Width = 99;
            // 
            // CerFile
            // 
            this.CerFile.HeaderText = "Cer File";
            this.CerFile.Name = "CerFile";
            this.CerFile.ReadOnly = true;
            this.CerFile.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.CerFile.Width = 29;
            // 
            // PFXFile
            // 
            this.PFXFile.HeaderText = "PFX File";
            this.PFXFile.Name = "PFXFile";
            this.PFXFile.ReadOnly = true;
            this.PFXFile.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.PFXFile.Width = 33;
            // 
            // PVKFile
            // 
            this.PVKFile.HeaderText = "PVK File";
            this.PVKFile.Name = "PVKFile";
            this.PVKFile.ReadOnly = true;
            this.PVKFile.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.PVKFile.Width = 48;
            // 
            // CertKey
            // 
            this.CertKey.HeaderText = "Cert Key";
            this.CertKey.Name = "CertKey";
            this.CertKey.ReadOnly = true;
            this.CertKey.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.CertKey.Width = 32;
            // 
            // ServiceKey
            // 
            this.ServiceKey.HeaderText = "Service Key";
            this.ServiceKey.Name = "ServiceKey";
            this.ServiceKey.ReadOnly = true;
            this.ServiceKey.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ServiceKey.Width = 63;
            // 
            // EndPointKey
            // 
            this.EndPointKey.HeaderText = "EndPoint Key";
            this.EndPointKey.Name = "EndPointKey";
            this.EndPointKey.ReadOnly = true;
            this.EndPointKey.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.EndPointKey.Width = 69;
            // 
            // Remove
            // 
            this.Remove.Location = new System.Drawing.Point(273, 219);
            this.Remove.Name = "Remove";
            this.Remove.Size = new System.Drawing.Size(75, 23);
            this.Remove.TabIndex = 1;
            this.Remove.Text = "Remove";
            this.Remove.UseVisualStyleBackColor = true;
            this.Remove.Click += new System.EventHandler(this.Remove_Click);
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(354, 219);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 3;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // CertificateManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 250);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.Remove);
            this.Controls.Add(this.certGridView1);
            this.Name = "CertificateManagerForm";
            this.Text = "Certificate Manager";
            ((System.ComponentModel.ISupportInitialize)(this.certGridView1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Replaced on every initializeData call. Both loaders fill it before the grid is built.
        /// </summary>
        private CertificateData CertData = null;
        /// <summary>
        /// Supplies ServicePath, LocalServerText and the service restart used after deletions.
        /// </summary>
        private SecurityConfigurator parent = null;
        /// <summary>
        /// The folder of the service executable. It is set once in the constructor and used by
        /// loadFiles and doDelete to find and delete key files.
        /// </summary>
        private string path = "";

        /// <summary>
        /// Dispose disposes this only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView certGridView1;
        private System.Windows.Forms.Button Remove;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.DataGridViewTextBoxColumn ComputerName;
        private System.Windows.Forms.DataGridViewImageColumn CerFile;
        private System.Windows.Forms.DataGridViewImageColumn PFXFile;
        private System.Windows.Forms.DataGridViewImageColumn PVKFile;
        private System.Windows.Forms.DataGridViewImageColumn CertKey;
        private System.Windows.Forms.DataGridViewImageColumn ServiceKey;
        private System.Windows.Forms.DataGridViewImageColumn EndPointKey;
    }
}
