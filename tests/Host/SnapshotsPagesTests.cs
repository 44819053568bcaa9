/*
 * Drives the Snapshots configuration pages of a running SharePoint host over HTTP to check the
 * list and edit pages, scheduling, instance logs and the product registration page in Central
 * Administration. Open builds each page URL from the site URL, which is read once inside the
 * host's application domain through InFarm. Connected saves the configuration connection before
 * opening a page, so no test depends on another having saved it. Click, Follow and Option pull the
 * next URL or a dropdown value out of the returned HTML. The Add helpers chain these to create
 * records through the same forms a user fills in, with unique names from Name, while a few tests
 * use SnapshotManager with mConfig to reach states the pages cannot set.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Landetor.PS.Snapshots;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Landetor.Tests.Host
{
    /// <summary>Project Server Snapshots' pages, opened through the host, on a SQL Server stand-in started for these tests.</summary>
    public class SnapshotsPagesTests
    {
        /// <summary>
        /// Open appends the page name right after this folder, so it has to start and end with a
        /// slash.
        /// </summary>
        const string mstrLAYOUTS = "/_layouts/15/Landetor.PS.Snapshots/";
        const string mstrLOGIN = SqlServer.Login, mstrPASSWORD = SqlServer.Password;
        static readonly string mstrSqlServer = SqlServer.Address;
        /// <summary>
        /// The SharePoint object model is only reachable inside the host's domain, so the URL of
        /// the first site of the first web application is read there once, when the class is first
        /// used.
        /// </summary>
        static readonly string mstrSite = InFarm.Run(InFarm.SiteUrl);
        /// <summary>The configuration database the pages connect to, for what the pages cannot enter or wait for.</summary>
        static readonly ConfigConnectionItem mConfig = new ConfigConnectionItem { SQLServerName = mstrSqlServer, SQLDatabaseName = "SnapshotsConfig", UserName = mstrLOGIN, Password = mstrPASSWORD };

        /// <summary>
        /// Each call starts from a new Browser. The tests go on using the Browser that Get or Post
        /// was called on, so it holds whatever page the last request landed on.
        /// </summary>
        static Browser Open(string page)
        {
            return new Browser().Get(mstrSite + mstrLAYOUTS + page);
        }

        /// <summary>Saves the configuration database connection, then opens the page.</summary>
        static Browser Connected(string page)
        {
            // Posting the whole connection form every time puts the connection back even after
            // ListPagesSendToTheConnectionPageUntilItIsSaved has removed it.
            Open("ConfigConnection.aspx").Post("btnSave", "txtSQLServerName=" + mstrSqlServer, "txtSQLDatabaseName=SnapshotsConfig", "ddlSQLAuthenticationType=0",
                "txtDatabaseUserName=" + mstrLOGIN, "txtDatabasePassword=" + mstrPASSWORD);
            return Open(page);
        }

        /// <summary>Opens the page a button's script goes to (Add New, Add Dataset, Add Index).</summary>
        static Browser Click(Browser page, string button)
        {
            // The pattern finds the control whose name ends in "$" plus the button and captures
            // the URL in its `location.href = &#39;...&#39;` script. HtmlDecode turns entities
            // such as &amp; back into plain characters so the query string reaches the server
            // intact. With no match, Groups[1].Value is an empty string.
            return page.Get(WebUtility.HtmlDecode(Regex.Match(page.Html, "\\$" + button + "\"[^>]*location.href = &#39;(.*?)&#39;").Groups[1].Value));
        }

        /// <summary>Runs the Snapshots timer job now, from Central Administration's job definitions.</summary>
        static void RunNow()
        {
            // The job definitions page in Central Administration lists every timer job with a
            // control that runs it.
            var jobs = new Browser().Get(Host.CentralAdmin + "/_admin/ServiceJobDefinitions.aspx");
            // Singleline lets `.*?` cross line breaks from the job's display title to the first
            // name attribute after it. That name is posted as the control that runs the job.
            jobs.Post(Regex.Match(jobs.Html, "Landetor Project Server Snapshots<.*?name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value);
        }

        static Browser Follow(Browser page, string text)
        {
            // The text is used as a regex fragment, so callers can pass patterns such as
            // "[^<]*_New". Literal text with regex characters would have to be escaped first. The
            // first link whose whole inner text matches is opened.
            return page.Get(WebUtility.HtmlDecode(Regex.Match(page.Html, "href=\"([^\"]*)\">" + text + "</a>").Groups[1].Value));
        }

        static string Option(Browser page, string text)
        {
            // Returns the value of the first option whose text matches. If there is none, the
            // result is an empty string, so the record the text names has to be added first.
            return Regex.Match(page.Html, "<option [^>]*value=\"([^\"]*)\">" + text + "</option>").Groups[1].Value;
        }

        static string Name(string kind)
        {
            // Adds the first 8 hex digits of a new Guid, so "user" becomes something like
            // "user3f2a9c1b". Records from other tests and earlier runs on the shared
            // configuration database do not collide, and the name is safe to use inside the
            // regexes above.
            return kind + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        static Browser AddManagedAccount(string userName, string password)
        {
            // Returns the Browser after the save. The tests check that it has gone back to the
            // credentials list.
            return Click(Connected("ConfigCredentialsList.aspx"), "btnAddNew").Post("btnSave", "txtUserName=" + userName, "txtPassword=" + password);
        }

        static Browser AddDataSource(string name, string userName)
        {
            var page = Click(Connected("ConfigDataSourceList.aspx"), "btnAddNew");
            // The credential dropdown is filled by the managed account's user name, so that
            // account must exist before this form is opened.
            return page.Post("btnSave", "txtName=" + name, "ddlSnapshotCredential=" + Option(page, userName), "txtDataSourceConnectionString=Data Source=127.0.0.1");
        }

        static Browser AddStorage(string name)
        {
            // This adds another account with the same login on every call. Option then takes the
            // first matching entry in the credentials dropdown.
            AddManagedAccount(mstrLOGIN, mstrPASSWORD);
            var page = Click(Connected("ConfigStorageList.aspx"), "btnAddNew");
            // The database is named after the storage record.
            // StorageDatabaseIsCreatedAndAddedToItsList checks that the record is listed
            // afterwards.
            return page.Post("btnSave", "txtName=" + name, "txtServerName=" + mstrSqlServer, "txtDatabaseName=" + name, "ddlCredentialType=0", "ddlCredentials=" + Option(page, mstrLOGIN));
        }

        static Browser AddSchedule(string name)
        {
            // Today's date is formatted with a fixed culture, so the text posted does not change
            // with the test machine's culture settings.
            return Click(Connected("ConfigScheduleList.aspx"), "btnAddNew").Post("btnSave", "txtName=" + name, "dtmNextRunDateTime=" + DateTime.Today.ToString("d", new System.Globalization.CultureInfo(1033)),
                "ddlFrequencyUnit=0", "txtFrequencyValue=1");
        }

        /// <summary>A template on a new storage database and schedule, with a dataset on a new data source; opens the template.</summary>
        static Browser AddTemplateWithDataSet(string template, string schedule)
        {
            // Every dependency gets a fresh name, so each Option lookup below finds exactly the
            // record created here.
            string storage = Name("Storage"), dataSource = Name("Source"), userName = Name("user");
            AddManagedAccount(userName, "x");
            AddDataSource(dataSource, userName);
            AddStorage(storage);
            AddSchedule(schedule);
            var page = Click(Connected("ConfigTemplatesList.aspx"), "btnAddNew");
            // The post lands on the template list, and Follow then finds the new template's link
            // on that same Browser.
            page.Post("btnSave", "txtName=" + template, "ddlSnapshotStorage=" + Option(page, storage), "ddlSnapshotSchedule=" + Option(page, schedule));
            page = Click(Follow(page, template), "btnAddDataSet");
            // The query names its columns. WildcardQueryIsRefused shows that `SELECT *` would be
            // refused. The target table name is unique for each call.
            return page.Post("btnSave", "txtName=Projects", "ddlDataSource=" + Option(page, dataSource), "txtSourceQueryString=SELECT ProjectUID, ProjectName FROM MSP_EpmProject",
                "txtTargetTableName=" + Name("Projects"));
        }

        [Fact]
        public void ListPagesSendToTheConnectionPageUntilItIsSaved()
        {
            // Removes the saved connection inside the host, so the list page has none to use.
            InFarm.Run(InFarm.ForgetConnection);
            var page = Open("ConfigScheduleList.aspx");
            Assert.Contains("Could not connect to Configuration database!", page.Html);

            // The link text matches the HTML as sent, with its quotes encoded as &#39;.
            Follow(page, "Click here to setup the &#39;Configuration Database&#39;").Post("btnSave", "txtSQLServerName=" + mstrSqlServer, "txtSQLDatabaseName=SnapshotsConfig",
                "ddlSQLAuthenticationType=0", "txtDatabaseUserName=" + mstrLOGIN, "txtDatabasePassword=" + mstrPASSWORD);

            // The same Browser has followed the save through to the site settings page.
            Assert.EndsWith("/_layouts/15/settings.aspx", page.Url);
            Assert.DoesNotContain("Could not connect", Open("ConfigScheduleList.aspx").Html);
        }

        [Fact]
        public void ManagedAccountIsAddedToItsList()
        {
            var userName = Name("user");

            var page = AddManagedAccount(userName, "Pa55word!");

            // After saving, the page returns to the credentials list, which now links the new
            // account.
            Assert.Contains("ConfigCredentialsList.aspx", page.Url);
            Assert.Contains(">" + userName + "</a>", page.Html);
        }

        [Fact]
        public void DataSourceIsAddedToItsList()
        {
            string userName = Name("user"), name = Name("Source");
            AddManagedAccount(userName, "x");

            var page = AddDataSource(name, userName);

            // Collapsing whitespace lets `.*` span the table cells. The row must show the name,
            // then the type SQL Server, then the account, in that order.
            Assert.Matches(">" + name + "</a>.*>SQL Server<.*>" + userName + "<", Regex.Replace(page.Html, "\\s+", " "));
        }

        [Fact]
        public void DeletingTheManagedAccountOfADataSourceShowsTheFriendlyMessage()
        {
            var userName = Name("user");
            AddManagedAccount(userName, "x");
            AddDataSource(Name("Source"), userName);

            // Posts with no button name and `__EVENTTARGET` set to btnDelete, which raises the
            // delete event of the account's page.
            var page = Follow(Open("ConfigCredentialsList.aspx"), userName).Post(null, "__EVENTTARGET=btnDelete");

            Assert.Contains("The Credential is still used by at least one DataSource.", page.Html);
            // The refused delete leaves the account in the list.
            Assert.Contains(">" + userName + "</a>", Open("ConfigCredentialsList.aspx").Html);
        }

        [Fact]
        public void StorageDatabaseIsCreatedAndAddedToItsList()
        {
            var name = Name("Storage");

            var page = AddStorage(name);

            Assert.Contains(">" + name + "</a>", page.Html);
        }

        [Fact]
        public void TemplateGetsADataSetWithAnIndex()
        {
            string template = Name("Template");

            var page = AddTemplateWithDataSet(template, Name("Schedule"));
            Assert.Contains(">Projects</a>", page.Html);
            // Opens the Projects dataset, uses its Add Index button and saves an index on
            // ProjectUID.
            page = Click(Follow(page, "Projects"), "btnAddIndex").Post("btnSave", "txtFieldNames=ProjectUID", "txtViolationErrormessage=One row a project");

            // The dataset page lists an index whose name ends in "_New" with the cells No, Source
            // Primary Key, No and ProjectUID, in that order.
            Assert.Matches("_New</a>.*>No<.*>Source Primary Key<.*>No<.*>ProjectUID<", Regex.Replace(page.Html, "\\s+", " "));
            // The dataset page's URL is kept so the test can come back to it after moving to the
            // index page.
            string dataSet = page.Url;
            page.Post("btnEnable");
            // The index link is found by its "_New" suffix alone, because its full name is not
            // known to the test.
            Follow(page.Get(dataSet), "[^<]*_New").Post("btnEnable");
            // After both the dataset and its index have been enabled, the cell right after the
            // index link still reads No.
            Assert.Matches("_New</a></td> <td><span[^>]*>No<", Regex.Replace(page.Get(dataSet).Html, "\\s+", " "));
            Assert.Contains(">" + template + "</a>", Open("ConfigTemplatesList.aspx").Html);
        }

        [Fact]
        public void WildcardQueryIsRefused()
        {
            // Empty Guids for both ids open the dataset form without an existing dataset or
            // template. The wildcard check still runs on save.
            var page = Connected("ConfigDataSetItem.aspx?SnapshotDataSetUID=" + Guid.Empty + "&SnapshotTemplateUID=" + Guid.Empty);

            page.Post("btnSave", "txtName=All", "txtSourceQueryString=SELECT * FROM MSP_EpmProject", "txtTargetTableName=All");

            Assert.Contains("The use of wildcards has been disabled for Snapshot query strings.", page.Html);
        }

        [Fact]
        public void EnablingTheScheduleFillsTheInstanceListAndRunNowMovesTheInstanceOn()
        {
            string template = Name("Template"), schedule = Name("Schedule");
            // The template is enabled before its schedule, so enabling the schedule has a template
            // to create instances for.
            AddTemplateWithDataSet(template, schedule).Post("btnEnable");

            Follow(Open("ConfigScheduleList.aspx"), schedule).Post("btnEnable");

            // Enabling the schedule alone lists the template's instance as Scheduled. RunNow then
            // moves it to Completed.
            Assert.Matches(">" + template + "<.*>Scheduled<", Regex.Replace(Open("ConfigInstanceList.aspx").Html, "\\s+", " "));
            RunNow();
            Assert.Matches(">" + template + "<.*>Completed<", Regex.Replace(Open("ConfigInstanceList.aspx").Html, "\\s+", " "));
        }

        [Fact]
        public void DataSetCannotBeDeletedWhileAnInstanceIsInProgress()
        {
            string template = Name("Template"), schedule = Name("Schedule");
            AddTemplateWithDataSet(template, schedule).Post("btnEnable");
            Follow(Open("ConfigScheduleList.aspx"), schedule).Post("btnEnable");
            // The instance's name starts with its template's name. Its status is written directly,
            // because no page puts an instance in progress.
            var instance = SnapshotManager.ListSnapshotInstance(mConfig).First(i => i.Name.StartsWith(template));
            instance.Status = (int)ScheduleInstanceStatus.InProgress;
            SnapshotManager.SaveSnapshotInstance(mConfig, instance);
            try
            {
                var page = Follow(Follow(Open("ConfigTemplatesList.aspx"), template), "Projects");

                // The dataset page still renders the delete button, but with the disabled
                // attribute.
                Assert.Matches("name=\"btnSection\\$btnDelete\"[^>]* disabled=", page.Html);
            }
            finally
            {
                // The status is put back even if the assertion fails, so the shared configuration
                // database does not keep this instance in progress.
                instance.Status = (int)ScheduleInstanceStatus.Scheduled;
                SnapshotManager.SaveSnapshotInstance(mConfig, instance);
            }
        }

        [Fact]
        public void InstanceNameOpensItsLogWithItsOwnEntriesOnly()
        {
            // A second template and schedule are run alongside the first to show that one
            // instance's log leaves out the other's entries.
            string template = Name("Template"), schedule = Name("Schedule"), other = Name("Template"), otherSchedule = Name("Schedule");
            AddTemplateWithDataSet(template, schedule).Post("btnEnable");
            // Only the first template's Projects dataset is enabled, so only its run tries to read
            // the source data.
            Follow(Follow(Open("ConfigTemplatesList.aspx"), template), "Projects").Post("btnEnable");
            AddTemplateWithDataSet(other, otherSchedule).Post("btnEnable");
            Follow(Open("ConfigScheduleList.aspx"), schedule).Post("btnEnable");
            Follow(Open("ConfigScheduleList.aspx"), otherSchedule).Post("btnEnable");
            RunNow();

            // An instance link reads "<template> : " followed by more text, so the rest is matched
            // with a pattern.
            var page = Follow(Open("ConfigInstanceList.aspx"), template + " : [^<]*");

            // The log shows Error entries for reading the Projects dataset, and the details
            // mention OleDb.
            Assert.Matches(">Error<.*>Error<.*>An error occurred reading dataset source data. DataSet Name = &#39;Projects&#39;<.*OleDb", Regex.Replace(page.Html, "\\s+", " "));
            Assert.Contains("Creating Snapshot for SnapshotInstance &#39;" + template, page.Html);
            Assert.DoesNotContain(other, page.Html);
        }

        [Fact]
        public void MarkupInATemplateNameShowsAsTextAndTheLogGoesBackOnlyToThisSite()
        {
            string template = Name("Template"), schedule = Name("Schedule");
            AddTemplateWithDataSet(template, schedule).Post("btnEnable");
            // The markup is written into the name directly through SnapshotManager.
            var snapshotTemplate = SnapshotManager.ListSnapshotTemplates(mConfig).Single(t => t.Name == template);
            snapshotTemplate.Name = "<b>" + template + "</b>";
            SnapshotManager.SaveSnapshotTemplate(mConfig, snapshotTemplate);
            Follow(Open("ConfigScheduleList.aspx"), schedule).Post("btnEnable");
            // The log page's URL is built from the UID of the first instance of this template.
            string log = "ConfigInstanceItem.aspx?SnapshotInstanceUID=" + SnapshotManager.ListSnapshotInstance(mConfig).First(i => i.SnapshotTemplateUID == snapshotTemplate.SnapshotTemplateUID).SnapshotInstanceUID;

            // The template list shows the markup encoded as text rather than as bold.
            Assert.Contains(">&lt;b&gt;" + template + "&lt;/b&gt;</a>", Open("ConfigTemplatesList.aspx").Html);
            // An absolute ReturnUrl to another host is not used. The page's script goes to this
            // site's settings page instead.
            var page = Open(log + "&ReturnUrl=http://example.com/");
            Assert.Contains(">&lt;b&gt;" + template + "&lt;/b&gt; : ", page.Html);
            Assert.Contains("location.href = &#39;" + mstrSite + "/_layouts/15/settings.aspx&#39;", page.Html);
            Assert.Contains("location.href = &#39;/it\\u0027s&#39;", Open(log + "&ReturnUrl=/it%27s").Html);
        }

        [Fact]
        public void ProductRegistrationShowsTheTrialDaysAndTheRequestButtonALicenceRequest()
        {
            var page = new Browser().Get(Host.CentralAdmin + "/_admin/Landetor.PS.Snapshots/ProductRegistration.aspx");
            // The trial days field is read only and shows 30.
            Assert.Contains("value=\"30\" readonly=\"ReadOnly\" name=\"ifsTrialRegistrationDetails$ctl00$txtTrialDaysRemaining\"", page.Html);

            page.Post("btnRequestLicense");

            // After the request, the text area holds a blob of at least 100 non-whitespace
            // characters.
            Assert.Matches("_txtLicenseRequestBlob\">\\s*\\S{100,}</textarea>", page.Html);
        }

        [Fact]
        public void MadeUpLicenceFileIsRefused()
        {
            // Posting the upload button shows the form with the licence file field.
            var page = new Browser().Get(Host.CentralAdmin + "/_admin/Landetor.PS.Snapshots/ProductRegistration.aspx").Post("btnUploadLicense");

            // The uploaded file is plain text, not a licence.
            page.Upload("btnInstallLicense", "filLicense", "made-up licence");

            Assert.Contains("alert('The License file is not valid or there was an error installing the license')", page.Html);
            // A fresh load of the page still shows 30 trial days, so the refused file changed
            // nothing.
            Assert.Contains("value=\"30\" readonly=\"ReadOnly\"", page.Get(Host.CentralAdmin + "/_admin/Landetor.PS.Snapshots/ProductRegistration.aspx").Html);
        }

        /// <summary>Code run in the host's application domain.</summary>
        static class InFarm
        {
            /// <summary>
            /// DoCallBack runs the delegate in the host's domain. The delegate passes its result
            /// back through the domain's "result" slot. A delegate that sets nothing, such as
            /// ForgetConnection, leaves any earlier value there, and its caller ignores it.
            /// </summary>
            public static string Run(CrossAppDomainDelegate code)
            {
                Host.Server.Domain.DoCallBack(code);
                return (string)Host.Server.Domain.GetData("result");
            }

            public static void SiteUrl()
            {
                AppDomain.CurrentDomain.SetData("result", SPWebService.ContentService.WebApplications[0].Sites[0].Url);
            }

            public static void ForgetConnection()
            {
                // Removing this root web property makes the pages report that they cannot connect
                // to the configuration database.
                SPWebService.ContentService.WebApplications[0].Sites[0].RootWeb.AllProperties.Remove("Landetor.PS.Snapshots.ConfigConnectionItem");
            }
        }
    }
}
