/*
 * Tests the Counter field on a new in-memory farm for each test. Site resets the farm, activates
 * the Counter's farm feature and creates a content site. The helpers add an Invoices list with a
 * Counter column and write its seed into the root web's property bag. Farm state is static and
 * shared, so the tests rely on the assembly's setting that runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Landetor.SPF.Fields.Counter;
using Landetor.SPF.Fields.Counter.Class.Utility;
using Landetor.SPF.Fields.Counter.Features.SelvoBexCounterFieldFarm;
using Landetor.SPF.LicenseManager;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Landetor.Tests.Counter
{
    public class CounterTests
    {
        /// <summary>A farm with the Counter's feature active and a content site.</summary>
        static SPSite Site()
        {
            // Farm.New activates the License Manager before the Counter's feature, which then
            // registers the Counter as a product; FarmFeatureRegistersTheProductInTrial checks
            // that registration.
            Farm.New();
            new SelvoBexCounterFieldFarmEventReceiver().FeatureActivated(new SPFeatureReceiverProperties());
            return SPFarm.Local.CreateSite("http://127.0.0.1/sites/counter", "Counter");
        }

        /// <summary>A list with a Counter column, added on the site's new column page (a request), then given its seed.</summary>
        static TAFieldCounter CounterColumn(SPWeb web, string name, string scope, string seed)
        {
            // Reuses the list if an earlier call on this farm made it, so two columns can share
            // one Invoices list.
            var list = web.Lists.TryGetList("Invoices") ?? web.Lists[web.Lists.Add("Invoices", "", SPListTemplateType.GenericList)];
            // Adds the field while a request for the new column page is current; the finally
            // clears it so later code sees no leftover context.
            HttpContext.Current = new HttpContext(new HttpRequest("", web.Site.Url + "/_layouts/15/FldNewEx.aspx", ""), new HttpResponse(TextWriter.Null));
            try { list.Fields.Add(list.Fields.CreateNewField("TAFieldCounter", name)); }
            finally { HttpContext.Current = null; }
            // Reads the field back from the list, so the seed settings are set on the stored field
            // and then saved by Update.
            var field = (TAFieldCounter)list.Fields[name];
            field.SeedScope = scope;
            field.SeedName = seed;
            field.Update();
            return field;
        }

        static TAFieldCounter InvoiceColumn(SPSite site)
        {
            var field = CounterColumn(site.RootWeb, "Invoice", "List", "INV");
            // A list seed's key is the list's prefix plus the seed name. The value reads as name,
            // scope, current value, prefix and width, so "0" and width 5 should give INV-00001.
            site.RootWeb.Properties[TAFieldCounterUtility.GetListScopeSeedPrefix(field.ParentList) + "INV"] = "INV,List,0,INV-,5";
            site.RootWeb.Properties.Update();
            return field;
        }

        static string AddItem(SPList list, string column)
        {
            var item = list.AddItem();
            item["Title"] = "an item";
            item.Update();
            // Reads the item back by ID, so the assertion sees the value stored on update.
            return (string)list.GetItemById(item.ID)[column];
        }

        [Fact]
        public void FarmFeatureRegistersTheProductInTrial()
        {
            Site();

            var product = SPAdministrationWebApplication.Local.Sites[0].OpenWeb().Lists["SelvoBexProducts"].Items.Cast<SPListItem>().Single();
            Assert.Equal("Landetor.SPF.Fields.Counter", product.Title);
            Assert.Equal("SelvoBex Counter Field", product["Description"]);
            Assert.Equal(LicenseState.TrialLicense, new LicenseHelper().GetLicenseState());
        }

        [Fact]
        public void WebAndSiteCollectionSeedsAreReadFromTheirWebs()
        {
            var site = Site();
            var web = CounterColumn(site.RootWeb, "WebNo", "Web", "W");
            var siteCollection = CounterColumn(site.RootWeb, "SiteNo", "SiteCollection", "S");
            // With width 0, 6 gives unpadded W-7; with width 3, 41 gives S-042, that is the
            // current value plus one, zero-padded.
            site.RootWeb.Properties["TAWebW"] = "W,Web,6,W-,0";
            site.RootWeb.Properties["TASiteCollectionS"] = "S,SiteCollection,41,S-,3";

            Assert.Equal("W-7", TAFieldCounterUtility.GetNextSeedValue(web));
            Assert.Equal("S-042", TAFieldCounterUtility.GetNextSeedValue(siteCollection));
        }

        [Fact]
        public void ServiceAnswersForTheList()
        {
            var site = Site();
            var field = InvoiceColumn(site);
            var list = field.ParentList;
            var service = new TACounterService();
            var counter = new CounterRequest { WebUrl = site.Url, ListGuid = list.ID.ToString(), FieldGuid = field.Id.ToString() };

            Assert.Equal("INV-00001", service.GetCounter(counter));
            Assert.Equal("True", service.GetReadOnly(counter));
            Assert.Equal("INV", service.GetSeedsForScope(new SeedNamesRequest { SiteUrl = site.Url, WebGuid = site.RootWeb.ID.ToString(), ListGuid = list.ID.ToString(), Scope = "List" }).Single().Name);
            var info = service.GetAllFieldInfo(new FieldInfoRequest { WebUrl = site.Url, ListGuid = list.ID.ToString() }).Single();
            Assert.Equal("Invoice", info.FieldInternalName);
            Assert.Equal("False", info.UserEditable);
        }

        [Fact]
        public void ExpiredTrialRefusesNumbering()
        {
            var site = Site();
            var field = InvoiceColumn(site);
            var product = SPAdministrationWebApplication.Local.Sites[0].OpenWeb().Lists["SelvoBexProducts"].Items[0];
            // Backdating the install date by 31 days puts the product past the 30-day trial the
            // license pages show.
            product["InstallDateUTC"] = DateTime.UtcNow.AddDays(-31);
            product.Update();

            // The column receives an error text in place of a number; the service answers with its
            // own, differently worded error.
            Assert.Equal("error,Trial period has expired!", AddItem(field.ParentList, "Invoice"));
            Assert.Equal("Error,Trial period has expired or an error occurred!", new TACounterService().GetCounter(
                new CounterRequest { WebUrl = site.Url, ListGuid = field.ParentList.ID.ToString(), FieldGuid = field.Id.ToString() }));
        }
    }
}
