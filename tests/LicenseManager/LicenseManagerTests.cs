/*
 * Checks the license manager against a new farm in each test: the lists and jobs its feature
 * creates, the trial period counted from a product's install date, the scheduler's transaction
 * ledger and how an edited entry is caught, the per-server statistics job, and the expiry mail.
 * RegisterProduct registers the test assembly as a product and backdates its install date. The
 * mail test runs a small SMTP conversation on a loopback listener in a background task, points the
 * saved settings at its port, runs the notification job and then awaits the captured text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Landetor.SPF.LicenseManager;
using Landetor.SPF.LicenseManager.TimerJobs;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Landetor.Tests.LicenseManager
{
    public class LicenseManagerTests
    {
        static SPListItem RegisterProduct(SPWeb web, int daysAgo)
        {
            // Registers version "1.0" of the test assembly and takes Items[0], so it relies on
            // this product being the first item in the products list.
            new SelvoBexProduct(typeof(LicenseManagerTests).Assembly).RegisterSelvoBexProduct("1.0");
            var product = web.Lists["SelvoBexProducts"].Items[0];
            product["InstallDateUTC"] = DateTime.UtcNow.AddDays(-daysAgo);
            product.Update();
            return product;
        }

        [Fact]
        public void FeatureCreatesTheListsAndInstallsTheJobs()
        {
            var web = Farm.New();

            foreach (var list in new[] { "SelvoBexTransactions", "SelvoBexProducts", "SelvoBexServers", "SelvoBexLog", "SelvoBexCheckInCheckOut" })
            {
                Assert.True(web.Lists[list].Hidden);
            }
            Assert.NotNull(Farm.Job<LandetorLicenseCheckSchedulerJobDefinition>());
            Assert.NotNull(Farm.Job<LandetorLicenseNotificationJobDefinition>());
        }

        [Fact]
        public void RegisteredProductIsInTrialUntilThirtyDaysHavePassed()
        {
            var web = Farm.New();
            var product = RegisterProduct(web, 10);
            var license = new SelvoBexLicense(typeof(LicenseManagerTests).Assembly);

            Assert.Equal(LicenseState.TrialLicense, license.GetLicenseState());
            // 10 days into the trial gives 30 - 10 = 20 days left. At 30 days the state is expired
            // and 0 days are left.
            Assert.Equal(20, license.TrialDaysRemaining());

            product["InstallDateUTC"] = DateTime.UtcNow.AddDays(-30);
            product.Update();
            Assert.Equal(LicenseState.TrialExpired, license.GetLicenseState());
            Assert.Equal(0, license.TrialDaysRemaining());
        }

        [Fact]
        public void SchedulerLogsConsumptionAndAnEditedLedgerIsViolated()
        {
            var web = Farm.New();
            var product = RegisterProduct(web, 0);

            Farm.Job<LandetorLicenseCheckSchedulerJobDefinition>().RunNow();
            // One scheduler run writes exactly one transaction for the registered product.
            var transaction = web.Lists["SelvoBexTransactions"].Items.Cast<SPListItem>().Single();

            // Changing the count after the ledger was written makes the license Violated, and the
            // product records that transaction's ID.
            transaction["CumulativeUnitCount"] = 1000;
            transaction.Update();

            Assert.Equal(LicenseState.Violated, new SelvoBexLicense(product.Title).GetLicenseState());
            Assert.Equal(transaction.ID, Convert.ToInt32(web.Lists["SelvoBexProducts"].Items[0]["TamperedTransactionID"]));
        }

        [Fact]
        public void ServerStatisticsJobUpdatesTheServersCpuCount()
        {
            var web = Farm.New();
            SPFarm.Local.Servers.Add(new SPServer("SP02", SPServerRole.Application));

            Farm.Job<LandetorLicenseCheckSchedulerJobDefinition>().RunNow();
            Func<SPListItem> sp02 = () => web.Lists["SelvoBexServers"].Items.Cast<SPListItem>().Single(s => s.Title == "SP02");
            // The scheduler lists the added server with 0 cores. Only the statistics job for SP02
            // fills in the real count, which is the ProcessorCount of the machine running the job.
            Assert.Equal(0, Convert.ToInt32(sp02()["LogicalCPUCoreCount"]));

            SPFarm.Local.JobDefinitions.OfType<LandetorServerStatisticsUpdateJobDefinition>().Single(j => j.Server.Name == "SP02").RunNow();
            Assert.Equal(Environment.ProcessorCount, Convert.ToInt32(sp02()["LogicalCPUCoreCount"]));
        }

        [Fact]
        public async Task NotificationJobMailsThatTheLicenseHasExpired()
        {
            var web = Farm.New();
            RegisterProduct(web, 31);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the settings.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var settings = SelvoBexSettings.Load();
            settings.SendExpiryNotifications = true;
            settings.SMTPServerName = "127.0.0.1";
            settings.SMTPServerPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            settings.NotificationFromAddress = "farm@example.com";
            settings.ExpiryNotificationRecipients = "admin@example.com";
            settings.Save();

            // The mail is received on another task while the job runs on this one.
            var mail = Task.Run(() => ReceiveMail(listener));
            Farm.Job<LandetorLicenseNotificationJobDefinition>().RunNow();

            var conversation = await mail;
            Assert.Contains("License for 'Landetor.Tests' has expired", conversation);
            Assert.Contains("RCPT TO:<admin@example.com>", conversation);
        }

        /// <summary>The SMTP server of the notification settings: takes one message and returns the conversation.</summary>
        static string ReceiveMail(TcpListener listener)
        {
            // Sends the 220 greeting, logs every line from the client and answers 250 to each.
            // After DATA it logs the body up to the lone "." line, and QUIT gets 221 and ends the
            // loop. The listener is stopped after this single client.
            using (var client = listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                var log = string.Empty;
                writer.WriteLine("220 localhost");
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    log += line + "\n";
                    if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    if (line == "DATA") { writer.WriteLine("354 go on"); while ((line = reader.ReadLine()) != ".") log += line + "\n"; }
                    writer.WriteLine("250 OK");
                }
                listener.Stop();
                return log;
            }
        }
    }
}
