// Stand-in for SharePoint's farm administration object model (Microsoft.SharePoint.Administration):
// one in-memory farm per process (per AppDomain), with this machine as its server, its services,
// Central Administration and the content sites, and the timer job definitions registered with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Keeps one farm per AppDomain, guarded by a lock. Local builds it on first use and Reset
    /// rebuilds it with this machine, the two web services and the Central Administration site. Job
    /// definitions join their service's list through Update and leave it through Delete, and a
    /// one-time job also leaves it after RunNow.
    /// </summary>
    public class SPUpdatedConcurrencyException : Exception
    {
    }

    public enum SPServerRole { Invalid = 0, Application = 2, Search = 5, Custom = 6, SingleServerFarm = 7 }

    public partial class SPFarm
    {
        static SPFarm mLocal;
        static readonly object mLock = new object();

        public static SPFarm Local
        {
            // This is never null, unlike SharePoint, whose Local is null when the machine is not
            // joined to a farm; here the first read provisions a farm through Reset.
            get { lock (mLock) { return mLocal ?? Reset(); } }
        }

        /// <summary>Provisions a new, empty farm (this server, Central Administration); the host and tests start from it.</summary>
        public static SPFarm Reset(string centralAdminUrl = "http://127.0.0.1/")
        {
            lock (mLock)
            {
                mLocal = new SPFarm();
                mLocal.Servers.Add(new SPServer(Environment.MachineName, SPServerRole.SingleServerFarm));
                mLocal.Services.Add(new SPWebService("WSS_Administration"));
                mLocal.Services.Add(new SPWebService(string.Empty));
                mLocal.AdministrationSite = mLocal.CreateSite(centralAdminUrl, "Central Administration");
                return mLocal;
            }
        }

        public Guid Id { get; } = Guid.NewGuid();
        public Hashtable Properties { get; } = new Hashtable();
        public List<SPServer> Servers { get; } = new List<SPServer>();
        public SPServiceCollection Services { get; } = new SPServiceCollection();
        internal List<SPSite> SiteList { get; } = new List<SPSite>();
        internal SPSite AdministrationSite { get; set; }

        /// <summary>Every job definition whose Update() registered it, on any service.</summary>
        public IEnumerable<SPJobDefinition> JobDefinitions
        {
            get { return Services.SelectMany(s => s.JobDefinitions).ToList(); }
        }

        /// <summary>
        /// This does nothing, unlike SharePoint, which saves the farm object to its configuration
        /// database.
        /// </summary>
        public void Update() { }

        /// <summary>Creates a site collection with its root web at the url (the host's provisioning).</summary>
        public SPSite CreateSite(string url, string title)
        {
            var site = new SPSite(Guid.NewGuid(), url.TrimEnd('/'));
            site.RootWeb = new SPWeb(site, title);
            lock (SiteList) { SiteList.Add(site); }
            return site;
        }
    }

    public class SPServer
    {
        public SPServer(string name, SPServerRole role) { Name = name; Role = role; }
        public string Name { get; }
        public SPServerRole Role { get; set; }
        public static SPServer Local
        {
            get { return SPFarm.Local.Servers.First(s => string.Equals(s.Name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class SPService
    {
        public SPService(string name) { Name = name; }
        public string Name { get; }
        public List<SPJobDefinition> JobDefinitions { get; } = new List<SPJobDefinition>();
    }

    public partial class SPWebService : SPService
    {
        public SPWebService(string name) : base(name) { }
        public static SPWebService ContentService { get { return SPFarm.Local.Services.OfType<SPWebService>().First(s => s.Name == string.Empty); } }
        public static SPWebService AdministrationService { get { return SPFarm.Local.Services.OfType<SPWebService>().First(s => s.Name == "WSS_Administration"); } }
    }

    public class SPServiceCollection : List<SPService>
    {
        public T GetValue<T>() where T : SPService
        {
            return this.OfType<T>().FirstOrDefault();
        }
    }

    public partial class SPAdministrationWebApplication
    {
        public static SPAdministrationWebApplication Local { get { return new SPAdministrationWebApplication(); } }
        public override IList<SPSite> Sites { get { return new List<SPSite> { SPFarm.Local.AdministrationSite }; } }
    }

    public enum SPJobLockType { None = 0, Job = 2 }

    public abstract class SPSchedule
    {
        /// <summary>The first time the job is due after its last run (DateTime.MinValue: never run).</summary>
        public abstract DateTime NextOccurrence(DateTime lastRun);
    }

    public class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule(DateTime time) { Time = time; }
        public DateTime Time { get; set; }
        public override DateTime NextOccurrence(DateTime lastRun) { return lastRun == DateTime.MinValue ? Time : DateTime.MaxValue; }
    }

    public class SPDailySchedule : SPSchedule
    {
        public override DateTime NextOccurrence(DateTime lastRun)
        {
            return lastRun == DateTime.MinValue ? DateTime.Now : lastRun.Date.AddDays(1);
        }
    }

    public class SPJobDefinition
    {
        protected SPJobDefinition() { }

        /// <summary>
        /// The lock type is ignored here, unlike SharePoint, which keeps it on the job definition.
        /// </summary>
        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            Service = service;
            Server = server;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public string Title { get; set; }
        public SPService Service { get; }
        public SPServer Server { get; }
        public SPSchedule Schedule { get; set; }
        public DateTime LastRunTime { get; set; } = DateTime.MinValue;

        /// <summary>Registers the job definition with its service (replacing one of the same name), so the timer runs it.</summary>
        public void Update()
        {
            lock (Service.JobDefinitions)
            {
                Service.JobDefinitions.RemoveAll(j => j.Name == Name && j != this);
                if (!Service.JobDefinitions.Contains(this)) Service.JobDefinitions.Add(this);
            }
        }

        public void Delete()
        {
            lock (Service.JobDefinitions) { Service.JobDefinitions.Remove(this); }
        }

        public virtual void Execute(Guid targetInstanceId) { }

        /// <summary>The timer service's run of this job: Execute, then its last run time; a one-time job is deleted after it ran.</summary>
        public void RunNow()
        {
            // The job runs at once on the calling thread, unlike SharePoint, where RunNow hands
            // the job to the timer service.
            LastRunTime = DateTime.Now;
            try { Execute(Guid.NewGuid()); }
            finally { if (Schedule is SPOneTimeSchedule) Delete(); }
        }
    }

    public enum TraceSeverity { Verbose = 5, Unexpected = 10 }
    public enum EventSeverity { Information = 80, Warning = 50, Error = 40 }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity) { Name = name; }
        public string Name { get; }
        public SPDiagnosticsArea Area { get; internal set; }
    }

    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            foreach (var category in categories) { category.Area = this; Categories.Add(category.Name, category); }
        }
        public string Name { get; }
        public Dictionary<string, SPDiagnosticsCategory> Categories { get; } = new Dictionary<string, SPDiagnosticsCategory>();
    }

    /// <summary>The ULS: traces go to standard error, one line each.</summary>
    public abstract class SPDiagnosticsServiceBase
    {
        Dictionary<string, SPDiagnosticsArea> mAreas;

        protected SPDiagnosticsServiceBase(string name, SPFarm farm) { Name = name; }
        public string Name { get; }

        protected abstract IEnumerable<SPDiagnosticsArea> ProvideAreas();

        public Dictionary<string, SPDiagnosticsArea> Areas
        {
            get { return mAreas ?? (mAreas = ProvideAreas().ToDictionary(a => a.Name)); }
        }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            // The id and data arguments go unused, and output is written as given, unlike
            // SharePoint, which formats output with data.
            Console.Error.WriteLine("{0:u} {1} {2}/{3} {4}: {5}", DateTime.Now, Name, category.Area.Name, category.Name, severity, output);
        }
    }
}
