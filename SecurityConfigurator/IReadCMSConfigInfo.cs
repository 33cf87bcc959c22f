using System.Collections.Generic;
using System.Configuration;

namespace SecurityConfigurator
{
    /// <summary>
    /// The CMS sites found in IIS and their connection strings, paired index for index.
    /// </summary>
    public interface IReadCMSConfigInfo
    {
        List<ConnectionStringSettings> GetCMSConnectionStrings();

        List<SiteInformation> GetCmsSites();
    }
}
