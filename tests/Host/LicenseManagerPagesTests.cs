/*
 * Drives the License Manager's Central Administration pages on the shared host, using the product
 * "Landetor.Tests" that the host registers in trial. Tests that change state check it through the
 * pages or, for the transactions list, by running code in the host's application domain.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Landetor.Tests.Host
{
    /// <summary>The License Manager's Central Administration pages, opened through the host.</summary>
    public class LicenseManagerPagesTests
    {
        const string mstrLAYOUTS = "/_layouts/15/Landetor.SPF.LicenseManager/";

        static Browser OpenProduct()
        {
            // AppCode is the product name the host registered from this test assembly.
            return new Browser().Get(Host.CentralAdmin + mstrLAYOUTS + "SelvoBexItem.aspx?AppCode=Landetor.Tests");
        }

        [Fact]
        public void ProductListLinksToEachProductWithItsLicence()
        {
            var page = new Browser().Get(Host.CentralAdmin + mstrLAYOUTS + "SelvoBex.aspx");

            // Expects a 30-day trial ending 30 days from today, in the test process's short date
            // format.
            Assert.Matches("SelvoBexItem.aspx\\?AppCode=Landetor.Tests\">Landetor.Tests</a>.*>1.0<.*>Trial Active<.*>" + DateTime.Now.AddDays(30).ToShortDateString() + "<", page.Html);
        }

        [Fact]
        public void ProductPageShowsTheTrialDaysAndTheRequestButtonAnActivationRequest()
        {
            var page = OpenProduct();
            // Controls inside the panel post under prefixed names such as
            // ifsTrialRegistrationDetails$.
            Assert.Contains("value=\"30\" readonly=\"ReadOnly\" name=\"ifsTrialRegistrationDetails$txtTrialDaysRemaining\"", page.Html);

            page.Post("btnRequestLicense");

            // The request blob is expected to be at least 100 non-space characters long.
            Assert.Matches("id=\"ifsRequestLicense_txtLicenseRequestBlob\">\\s*\\S{100,}</textarea>", page.Html);
        }

        [Fact]
        public void UploadedMadeUpLicenceFileIsRefused()
        {
            // The first post reveals the upload panel, so its file input exists before the upload
            // is sent.
            var page = OpenProduct().Post("btnUploadLicense");

            page.Upload("btnInstallLicense", "filLicense", "made-up licence");

            Assert.Contains("alert('The License file is not valid or there was an error installing the license')", page.Html);
            // After the refused file, a fresh load of the product page must still show the full 30
            // trial days.
            Assert.Contains("value=\"30\" readonly=\"ReadOnly\"", OpenProduct().Html);
        }

        [Fact]
        public void EmptyUploadAsksForALicenceFile()
        {
            var page = OpenProduct().Post("btnUploadLicense");

            // No file part is sent, so the page should ask for a licence file.
            page.Post("btnInstallLicense");

            Assert.Contains("alert('Please select a License file (example.lic)')", page.Html);
        }

        [Fact]
        public void NotificationSettingsAreSavedShownAgainAndReturnToTheStartPage()
        {
            var url = Host.CentralAdmin + mstrLAYOUTS + "NotificationSettingsItem.aspx";
            // Setting __EVENTTARGET to the checkbox imitates its auto-postback, which enables the
            // notification fields.
            var page = new Browser().Get(url).Post(null, "__EVENTTARGET=chkEnableExpiryNotifications", "chkEnableExpiryNotifications=on");

            // An empty SMTP server and a non-numeric day count must leave the page without saving.
            page.Post("btnSave", "txtSMTPServer=", "txtDaysBeforeNotification=seven");
            Assert.EndsWith("/NotificationSettingsItem.aspx", page.Url);
            page.Post("btnSave", "txtSMTPServer=mail.example.test", "txtDaysBeforeNotification=7");

            Assert.EndsWith("/applications.aspx", page.Url);
            page.Get(url);
            Assert.Contains("value=\"mail.example.test\"", page.Html);
            Assert.Contains("value=\"7\"", page.Html);
            Assert.Contains("checked=\"checked\" onclick", page.Html);
        }

        [Fact]
        public void RunNowOnTheSchedulerJobWritesConsumptionTransactions()
        {
            var page = new Browser().Get(Host.CentralAdmin + "/_admin/ServiceJobDefinitions.aspx");
            var before = Transactions();

            // Takes the first control name that follows the scheduler job's title and posts it as
            // the clicked button.
            page.Post(Regex.Match(page.Html, "License Check Scheduler<.*?name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value);

            Assert.True(Transactions() > before);
        }

        static int Transactions()
        {
            // The farm lives in the host's application domain, so the count is taken there and
            // passed back through that domain's data slot.
            Host.Server.Domain.DoCallBack(CountTransactions);
            return (int)Host.Server.Domain.GetData("transactions");
        }

        static void CountTransactions()
        {
            AppDomain.CurrentDomain.SetData("transactions", SPAdministrationWebApplication.Local.Sites[0].OpenWeb().Lists["SelvoBexTransactions"].Items.Count);
        }
    }
}
