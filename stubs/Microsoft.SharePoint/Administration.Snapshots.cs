// Stand-in for the SharePoint administration members Project Server Snapshots (001) calls
// (Microsoft.SharePoint.Administration): the web applications with their site collections and addresses, an hourly schedule.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The content web application holds every site collection but Central Administration's.</summary>
    public partial class SPWebApplication
    {
        public virtual IList<SPSite> Sites
        {
            get { lock (SPFarm.Local.SiteList) { return SPFarm.Local.SiteList.Where(s => s != SPFarm.Local.AdministrationSite).Select(s => new SPSite(s.ID)).ToList(); } }
        }

        public virtual List<SPAlternateUrl> AlternateUrls
        {
            get { return Sites.Take(1).Select(s => new SPAlternateUrl { IncomingUrl = new Uri(s.Url).GetLeftPart(UriPartial.Authority) }).ToList(); }
        }
    }

    public partial class SPAdministrationWebApplication : SPWebApplication
    {
        public override List<SPAlternateUrl> AlternateUrls
        {
            get { return new List<SPAlternateUrl> { new SPAlternateUrl { IncomingUrl = SPFarm.Local.AdministrationSite.Url } }; }
        }
    }

    public class SPAlternateUrl
    {
        public string IncomingUrl { get; set; }
    }

    public partial class SPWebService
    {
        public List<SPWebApplication> WebApplications
        {
            get { return this == ContentService ? new List<SPWebApplication> { new SPWebApplication() } : new List<SPWebApplication>(); }
        }
    }

    public class SPHourlySchedule : SPSchedule
    {
        public override DateTime NextOccurrence(DateTime lastRun)
        {
            return lastRun == DateTime.MinValue ? DateTime.Now : lastRun.Date.AddHours(lastRun.Hour + 1);
        }
    }
}
