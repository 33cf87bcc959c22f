/*
 * Fills a form's site, asset-path and database fields when its site combo selection changes,
 * reading the IIS reader's site list and connection-string list as parallel lists. Combo item 0
 * maps to the first entries and masks the detail labels, while item n maps to list entry n-1. For
 * items after the first, the site name, asset path and its label are filled from that entry or,
 * failing that, from a site whose name matches the selected text, and the form's PopulateDBLabels
 * is then called.
 */
namespace Jallavik.SecurityConfig.Core
{
    using System;

    /// <summary>
    /// Site Combo Helper for list/select sites
    /// </summary>
    public static class SiteComboHelper
    {
        /// <summary>
        /// Handle site combo SelectedIndexChanged event for a given form.
        /// The form need to implement ISecurityConfigWinForm
        /// </summary>
        /// <param name="form">a form implements ISecurityConfigWinForm</param>
        public static void HandleSiteCombo_SelectedIndexChangedEvent(ISecurityConfigWinForm form)
        {
            // Leaves the form untouched unless both lists hold at least one entry, which keeps
            // every [0] lookup below in range.
            if (form.IISReader.SiteInfoList == null 
                || form.IISReader.SiteInfoList.Count == 0 
                || form.IISReader.ConStrList == null 
                || form.IISReader.ConStrList.Count == 0)
            {
                return;
            }

            if (form.SiteComboBox.Items.Count > 0)
            {
                // The private assets path is set to the service path for every selection while the
                // combo has items.
                form.PrivateAssetsPathEdit.Text = form.ServicePathOnly;
                // Item 0 shows the first site's path and first connection string and replaces the
                // four detail labels with asterisks.
                if (form.SiteComboBox.SelectedIndex == 0)
                {
                    form.AssetsPathEdit.Text = form.IISReader.SiteInfoList[0].SitePhysicalPath;
                    form.DBNameLabel.Text = form.IISReader.ConStrList[0].ConnectionString;
                    form.LblAssetsPathEdit.Text = "*********************";
                    form.LblDBName.Text = "*********************";
                    form.LblDBServer.Text = "*********************";
                    form.LblSiteId.Text = "*********************";
                }
                else
                {
                    // Selected index 3 reads ConStrList[2]; the connection-string list needs an
                    // entry for each combo item after the first, or this lookup throws.
                    int dbIndex = form.SiteComboBox.SelectedIndex - 1;
                    form.DBNameLabel.Text = form.IISReader.ConStrList[dbIndex].ConnectionString;

                    // When the site list is shorter than that index, the site is looked up by name
                    // instead.
                    if (dbIndex < form.IISReader.SiteInfoList.Count)
                    {
                        form.LblSiteId.Text = form.IISReader.SiteInfoList[dbIndex].SiteName;

                        form.AssetsPathEdit.Text = form.IISReader.SiteInfoList[dbIndex].SitePhysicalPath;
                        form.LblAssetsPathEdit.Text = form.IISReader.SiteInfoList[dbIndex].SitePhysicalPath;
                    }
                    else // try to match the site
                    {
                        foreach (SecurityConfigurator.SiteInformation si in form.IISReader.SiteInfoList)
                        {
                            // The match is an exact, case-sensitive string comparison; with no
                            // match the site label and asset fields keep their previous text.
                            if (si.SiteName == form.SiteComboBox.SelectedItem.ToString())
                            {
                                form.LblSiteId.Text = si.SiteName;
                                form.AssetsPathEdit.Text = si.SitePhysicalPath;
                                form.LblAssetsPathEdit.Text = si.SitePhysicalPath;
                                break;
                            }
                        }
                    }
                    // Runs only for items after the first, once DBNameLabel holds the chosen
                    // connection string.
                    form.PopulateDBLabels();
                }
            }
            else
            {
                ////if combo box is empty, case: when no valid DB connection string found
                form.DBNameLabel.Text = form.IISReader.ConStrList[0].ConnectionString;

                // An empty combo still shows the first site's path and connection string, but
                // leaves the private path and detail labels as they were.
                form.AssetsPathEdit.Text = form.IISReader.SiteInfoList[0].SitePhysicalPath;
            }
        }
    }
}
