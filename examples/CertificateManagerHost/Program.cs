// Example host for the parts of the SecurityConfigurator that its main window does not open, with
// the real main window as their owner: the Certificate Manager, and the core library's site
// helpers, which fill the window's site combo with the site paths and show the chosen site.
using System;
using System.Windows.Forms;
using Jallavik.SecurityConfig.Core;

namespace SecurityConfigurator.Example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            SecurityConfigurator form = new SecurityConfigurator();
            form.Shown += delegate
            {
                form.SiteComboBox.SelectedIndexChanged += delegate { SiteComboHelper.HandleSiteCombo_SelectedIndexChangedEvent(form); };
                form.IISReader.PopulateSiteCombo(form.SiteComboBox, form.DBNameLabel, form.AssetsPathEdit, form.PrivateAssetsPathEdit, form.ServicePathOnly);
                new CertificateManagerForm(form).Show(form);
            };
            Application.Run(form);
        }
    }
}
