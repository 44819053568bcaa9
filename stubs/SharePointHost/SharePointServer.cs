// Stand-in for the SharePoint farm's servers, living in the ASP.NET application domain (the in-memory farm is
// per domain): provisions the farm (Central Administration and one content site collection), activates the
// parts' farm features, serves both web applications over HTTP on 127.0.0.1, and is the timer service.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Transactions;
using System.Web;
using Landetor.PS.Snapshots.Features.SnapshotsFarm;
using Landetor.SPF.Fields.Counter.Features.SelvoBexCounterFieldFarm;
using Landetor.SPF.LicenseManager.Features.LicenseManagerFarm;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePointHost
{
    public class SharePointServer : MarshalByRefObject
    {
        /// <summary>The parts' farm features, activated in this order at start: the License Manager's first.</summary>
        static SPFeatureReceiver[] Features()
        {
            return new SPFeatureReceiver[]
            {
                new LicenseManagerFarmEventReceiver(),
                new SelvoBexCounterFieldFarmEventReceiver(),
                new SnapshotsFarmEventReceiver(),
            };
        }

        public void Start(int caPort, int sitePort)
        {
            SPFarm.Reset(Url(caPort));
            SPFarm.Local.CreateSite(Url(sitePort), "Landetor").RootWeb.Lists.Add("Invoices", "", SPListTemplateType.GenericList);
            foreach (var feature in Features()) feature.FeatureActivated(new SPFeatureReceiverProperties());

            var listener = new HttpListener();
            listener.Prefixes.Add(Url(caPort));
            listener.Prefixes.Add(Url(sitePort));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    // each request starts without an ambient transaction, as under IIS: Mono's WCF leaves one on the
                    // pool threads that served a service request, and SqlClient would enlist the next page's connections in it
                    ThreadPool.QueueUserWorkItem(_ => { Transaction.Current = null; HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)); });
                }
            }) { IsBackground = true }.Start();
            new Thread(RunTimer) { IsBackground = true }.Start();
        }

        /// <summary>The timer service: runs each job definition when its schedule is due.</summary>
        static void RunTimer()
        {
            while (true)
            {
                foreach (var job in SPFarm.Local.JobDefinitions.Where(j => j.Schedule != null && j.Schedule.NextOccurrence(j.LastRunTime) <= DateTime.Now))
                {
                    try { job.RunNow(); }
                    catch (Exception e) { Console.Error.WriteLine("Timer job {0} failed: {1}", job.Name, e); }
                }
                Thread.Sleep(TimeSpan.FromSeconds(15));
            }
        }

        static string Url(int port) { return "http://127.0.0.1:" + port + "/"; }

        /// <summary>The application domain the farm lives in (tests run code there with DoCallBack).</summary>
        public AppDomain Domain { get { return AppDomain.CurrentDomain; } }

        public override object InitializeLifetimeService() { return null; }
    }
}
