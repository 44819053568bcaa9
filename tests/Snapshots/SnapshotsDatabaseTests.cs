/*
 * Exercises the Snapshots configuration layer directly against SQL Server databases, without
 * pages: saving and testing the connection, saving, reading, listing and deleting every record
 * type, the processing job's scheduling and logging, deleting an instance, and creating and
 * dropping storage tables and indexes. Configured gives each test a new farm, site and
 * configuration database, with the connection saved to the site. SaveTemplate then saves the whole
 * chain from credential to index, each record taking the UID of the one before. Its data source
 * cannot be read here, and tests assert the resulting errors, which mention OleDb.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using Landetor.PS.Snapshots;
using Landetor.PS.Snapshots.Features.SnapshotsFarm;
using Landetor.PS.Snapshots.TimerJobs;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Landetor.Tests.Snapshots
{
    public class SnapshotsDatabaseTests
    {
        /// <summary>
        /// Set by Configured. The connection tests load the saved connection back from this site.
        /// </summary>
        SPSite site;

        /// <summary>A content site whose configuration database is saved as ConfigConnection.aspx saves it (a new database per test).</summary>
        ConfigConnectionItem Configured()
        {
            Farm.New();
            // Runs the farm feature's activation code directly, with empty properties, before the
            // site is created.
            new SnapshotsFarmEventReceiver().FeatureActivated(new SPFeatureReceiverProperties());
            site = SPFarm.Local.CreateSite("http://127.0.0.1/sites/pwa", "PWA");
            // A Guid in the name gives every test an empty configuration database, so the Single
            // and Empty checks below see only this test's records.
            var item = new ConfigConnectionItem { SQLServerName = SqlServer.Address, SQLDatabaseName = "Config" + Guid.NewGuid().ToString("N"), UserName = SqlServer.Login, Password = SqlServer.Password };
            // The first argument is true here and false for the storage database in SaveTemplate.
            DBManager.CreateOrAttachToDatabase(true, item.SQLServerName, item.SQLDatabaseName, item.WindowsIntegratedSecurity, item.UserName, item.Password);
            item.Save(site);
            return item;
        }

        /// <summary>A managed account, data source, storage database, schedule, template, dataset and index, saved as their pages save them.</summary>
        static SnapshotIndex SaveTemplate(ConfigConnectionItem item, ScheduleFrequencyUnit unit, DateTime nextRun)
        {
            var now = DateTime.Now;
            SnapshotManager.SaveSnapshotCredential(item, new UnSecuredCredential { UserName = SqlServer.Login, Password = SqlServer.Password, CreatedByUserName = "me", CreatedDateTime = now, ModifiedByUserName = "me", ModifiedDateTime = now });
            // The database is new, so the one credential just saved is the only one.
            var credential = SnapshotManager.ListSnapshotCredentials(item).Single();
            var source = new SnapshotDataSource { Name = "PWA", Description = "Project Server", DataSourceType = 0, SnapshotCredentialUID = credential.SnapshotCredentialUID, CredentialType = 0, DataSourceConnectionString = "Data Source=127.0.0.1;Initial Catalog=PWA", CreatedByUserName = "me", CreatedDateTime = now, ModifiedByUserName = "me", ModifiedDateTime = now };
            SnapshotManager.SaveSnapshotDataSource(item, source);
            var storage = new SnapshotStorage { Name = "Store", SQLServerName = item.SQLServerName, SQLDatabaseName = "Store" + Guid.NewGuid().ToString("N"), SQLVersion = 0, SnapshotCredentialUID = credential.SnapshotCredentialUID, CredentialType = 0, CreatedByUserName = "me", CreatedDateTime = now, ModifiedByUserName = "me", ModifiedDateTime = now };
            // The account is read back to get the user name and password for creating the storage
            // database. The Windows flag comes from comparing CredentialType with
            // SQLAuthenticationType.Windows.
            var account = SnapshotManager.GetSnapshotCredential(item, storage.SnapshotCredentialUID);
            // The storage database is created before its record is saved.
            DBManager.CreateOrAttachToDatabase(false, storage.SQLServerName, storage.SQLDatabaseName, storage.CredentialType == (int)SQLAuthenticationType.Windows, account.UserName, account.Password);
            SnapshotManager.SaveSnapshotStorage(item, storage);
            // The schedule is saved disabled. The job test enables it itself.
            var schedule = new SnapshotSchedule { Name = "Daily", Description = "Every day", NextRunDateTime = nextRun, FrequencyUnit = (int)unit, FrequencyValue = 1, Enabled = false, CreatedByUserName = "me", CreatedDateTime = now, ModifiedByUserName = "me", ModifiedDateTime = now };
            SnapshotManager.SaveSnapshotSchedule(item, schedule);
            // InstancesToScheduleIntoTheFuture is 3, which is the count the job test expects to
            // find queued.
            var template = new SnapshotTemplate { Name = "Projects", Description = "All projects", SnapshotStorageUID = storage.SnapshotStorageUID, SnapshotScheduleUID = schedule.SnapshotScheduleUID, NumberOfSnapshotsToKeep = 5, RemoveOldSnapshotsBeforeProcessing = true, InstancesToScheduleIntoTheFuture = 3, InstanceDeletionType = 0, Enabled = true, CreatedByUserName = "me", CreatedDateTime = now, ModifiedByUserName = "me", ModifiedDateTime = now };
            SnapshotManager.SaveSnapshotTemplate(item, template);
            // The target table name matches the table the index test creates by hand.
            var dataSet = new SnapshotDataSet { SnapshotTemplateUID = template.SnapshotTemplateUID, Name = "Projects", Description = "Projects", SnapshotDataSourceUID = source.SnapshotDataSourceUID, SourceQueryString = "SELECT ProjectUID, ProjectName FROM MSP_EpmProject", SourceQueryTimeoutMinutes = 3, TargetTableName = "ProjectSnapshot", EnableBlockInserts = true, CreatedByUserName = "me", CreatedDateTime = now, ModifiedByUserName = "me", ModifiedDateTime = now };
            SnapshotManager.SaveSnapshotDataSet(item, dataSet);
            var index = new SnapshotIndex { SnapshotDataSetUID = dataSet.SnapshotDataSetUID, Name = "Project Name", Type = 1, IsUnique = false, FieldNames = "ProjectName", ViolationUserMessage = "Duplicate project", CreatedByUserName = "me", CreatedDateTime = now, ModifiedByUserName = "me", ModifiedDateTime = now };
            SnapshotManager.SaveSnapshotIndex(item, index);
            // Tests follow the index's SnapshotDataSetUID back to the dataset and template.
            return index;
        }

        [Fact]
        public void SavedConnectionCreatesTheConfigurationDatabaseAndAWrongPasswordIsRefused()
        {
            var item = Configured();

            Assert.Equal(30, SnapshotManager.GetSnapshotConfigurationSetting(item).DaysToKeepLogEntries);
            // LoadAndTestConnection reads the connection saved on the site back out.
            Assert.Equal(item.SQLDatabaseName, SnapshotManager.LoadAndTestConnection(site).SQLDatabaseName);

            // A wrong password raises the SqlException from the server's login.
            Assert.Contains("Login failed", Assert.Throws<SqlException>(() => DBManager.CreateOrAttachToDatabase(true, item.SQLServerName, "Other", false, item.UserName, "wrong")).Message);
            item.Password = "wrong";
            item.Save(site);
            var page = new StringWriter();
            // A request for a page of the site, with its response written into a StringWriter,
            // captures what LoadAndTestConnection writes to the page.
            HttpContext.Current = new HttpContext(new HttpRequest("", site.Url + "/_layouts/15/Landetor.PS.Snapshots/ConfigStorageList.aspx", ""), new HttpResponse(page));
            try { SnapshotManager.LoadAndTestConnection(site); }
            finally { HttpContext.Current = null; }
            Assert.Contains("Could not connect to Configuration database!", page.ToString());
        }

        [Fact]
        public void ConfigurationItemsAreSavedListedReadAndDeleted()
        {
            var item = Configured();
            var index = SaveTemplate(item, ScheduleFrequencyUnit.Days, DateTime.Now);
            var dataSet = SnapshotManager.GetSnapshotDataSet(item, index.SnapshotDataSetUID);
            var template = SnapshotManager.ListSnapshotTemplates(item).Single();
            var storage = SnapshotManager.ListSnapshotStorage(item).Single();
            var source = SnapshotManager.ListSnapshotDataSource(item).Single();
            var credential = SnapshotManager.GetSnapshotCredential(item, source.SnapshotCredentialUID);

            Assert.Equal(SqlServer.Password, credential.Password);
            Assert.Equal("ProjectSnapshot", dataSet.TargetTableName);
            Assert.Equal("ProjectName", SnapshotManager.ListSnapshotIndexes(item, dataSet.SnapshotDataSetUID).Single().FieldNames);
            Assert.Equal("Duplicate project", SnapshotManager.GetSnapshotIndex(item, index.SnapshotDataSetIndexUID).ViolationUserMessage);
            Assert.Equal(3, SnapshotManager.GetSnapshotTemplate(item, template.SnapshotTemplateUID).InstancesToScheduleIntoTheFuture);
            Assert.Equal(dataSet.SnapshotDataSetUID, SnapshotManager.ListSnapshotTemplateDataSets(item, template.SnapshotTemplateUID).Single().SnapshotDataSetUID);
            Assert.Equal("Daily", SnapshotManager.GetSnapshotSchedule(item, template.SnapshotScheduleUID).Name);
            Assert.Equal(storage.SQLDatabaseName, SnapshotManager.GetSnapshotStorage(item, template.SnapshotStorageUID).SQLDatabaseName);
            Assert.Equal("Project Server", SnapshotManager.GetSnapshotDataSource(item, source.SnapshotDataSourceUID).Description);

            // The database refuses to delete a credential that is still in use.
            // GetSnapshotConfigurationErrorMessage turns that exception's message into the text
            // the pages show.
            var refused = Assert.Throws<SqlException>(() => SnapshotManager.DeleteSnapshotCredential(item, credential.SnapshotCredentialUID));
            Assert.StartsWith("The Credential is still used by at least one ", SnapshotManager.GetSnapshotConfigurationErrorMessage(item, refused.Message));

            // Records are deleted from index back to credential, the reverse of the order they
            // were saved in. No record is deleted while another still refers to it, so the
            // credential delete now succeeds.
            SnapshotManager.DeleteSnapshotIndex(item, index.SnapshotDataSetIndexUID);
            SnapshotManager.DeleteSnapshotDataSet(item, dataSet.SnapshotDataSetUID);
            SnapshotManager.DeleteSnapshotTemplate(item, template.SnapshotTemplateUID);
            SnapshotManager.DeleteSnapshotSchedule(item, template.SnapshotScheduleUID);
            SnapshotManager.DeleteSnapshotStorage(item, storage.SnapshotStorageUID);
            SnapshotManager.DeleteSnapshotDataSource(item, source.SnapshotDataSourceUID);
            SnapshotManager.DeleteSnapshotCredential(item, credential.SnapshotCredentialUID);
            Assert.Empty(SnapshotManager.ListSnapshotCredentials(item));
            Assert.Empty(SnapshotManager.ListSnapshotDataSource(item));
            Assert.Empty(SnapshotManager.ListSnapshotStorage(item));
            Assert.Empty(SnapshotManager.ListSnapshotSchedule(item));
            Assert.Empty(SnapshotManager.ListSnapshotTemplates(item));
        }

        [Fact]
        public void TheJobQueuesTheInstancesOfADueScheduleLeavesTheNextRunOfOneNotYetDueAndLogsTheDueOnesError()
        {
            var item = Configured();
            // A next run one hour ago makes this schedule due when the job runs.
            var dataSet = SnapshotManager.GetSnapshotDataSet(item, SaveTemplate(item, ScheduleFrequencyUnit.Days, DateTime.Now.AddHours(-1)).SnapshotDataSetUID);
            dataSet.Enabled = true;
            SnapshotManager.SaveSnapshotDataSet(item, dataSet);
            var due = SnapshotManager.ListSnapshotSchedule(item).Single();
            due.Enabled = true;
            SnapshotManager.SaveSnapshotSchedule(item, due);
            // A schedule a week ahead is enabled but not yet due.
            var notDue = new SnapshotSchedule { Name = "Weekly", Description = "Next week", NextRunDateTime = DateTime.Today.AddDays(7), FrequencyUnit = (int)ScheduleFrequencyUnit.Days, FrequencyValue = 1, Enabled = true, CreatedByUserName = "me", CreatedDateTime = DateTime.Now, ModifiedByUserName = "me", ModifiedDateTime = DateTime.Now };
            SnapshotManager.SaveSnapshotSchedule(item, notDue);

            // Execute with Guid.Empty makes one pass synchronously on this thread.
            Farm.Job<SnapshotProcessingJobDefinition>().Execute(Guid.Empty);

            Assert.Equal(DateTime.Today.AddDays(7), SnapshotManager.GetSnapshotSchedule(item, notDue.SnapshotScheduleUID).NextRunDateTime);
            // The due schedule moves on by one unit of its frequency, Days × 1. A run due at 09:00
            // today becomes 09:00 tomorrow.
            Assert.Equal(due.NextRunDateTime.AddDays(1), SnapshotManager.GetSnapshotSchedule(item, due.SnapshotScheduleUID).NextRunDateTime);
            // The 3 instances match the template's InstancesToScheduleIntoTheFuture.
            Assert.Equal(3, SnapshotManager.ListSnapshotInstanceLastX(item, 30, false).Count);
            // Reading the dataset's source fails, and the job logs that as an Error entry.
            Assert.Contains(SnapshotManager.ListSnapshotLogs(item), l => l.Severity == (int)LogEntrySeverity.Error && l.Details.Contains("OleDb is not implemented"));
        }

        [Fact]
        public void DeletingAnInstanceSkipsADataSetThatWasDisabled()
        {
            var item = Configured();
            SaveTemplate(item, ScheduleFrequencyUnit.Days, DateTime.Now);
            // The dataset saved by SaveTemplate was never enabled, so deleting the instance has no
            // dataset to remove yet still marks the instance Deleted.
            var instance = new SnapshotInstance { SnapshotTemplateUID = SnapshotManager.ListSnapshotTemplates(item).Single().SnapshotTemplateUID, Name = "Projects", ScheduledDateTime = DateTime.Now, Status = (int)ScheduleInstanceStatus.Completed, StatusDescription = "Completed", CreatedByUserName = "me", CreatedDateTime = DateTime.Now, ModifiedByUserName = "me", ModifiedDateTime = DateTime.Now };
            SnapshotManager.SaveSnapshotInstance(item, instance);

            SnapshotManager.DeleteSnapshotForInstance(item, instance.SnapshotInstanceUID);

            Assert.Equal((int)ScheduleInstanceStatus.Deleted, SnapshotManager.GetSnapshotInstance(item, instance.SnapshotInstanceUID).Status);
        }

        [Fact]
        public void DisablingTheIndexAndTheDataSetDropsThemFromTheStorageDatabase()
        {
            var item = Configured();
            var index = SaveTemplate(item, ScheduleFrequencyUnit.Days, DateTime.Now);
            var dataSet = SnapshotManager.GetSnapshotDataSet(item, index.SnapshotDataSetUID);
            var storage = SnapshotManager.ListSnapshotStorage(item).Single();
            dataSet.Enabled = true;
            SnapshotManager.SaveSnapshotDataSet(item, dataSet);
            // Creating the table reads the data source and fails with OleDb in the exception's
            // text, so the table is created below with plain SQL.
            Assert.Contains("OleDb", Assert.ThrowsAny<Exception>(() => SnapshotManager.CreateSnapshotTable(item, dataSet.SnapshotDataSetUID)).ToString());
            using (var connection = new SqlConnection(DBManager.CreateSqlConnectionString(storage.SQLServerName, storage.SQLDatabaseName, false, SqlServer.Login, SqlServer.Password)))
            {
                connection.Open();
                // The table has the ProjectName column that the saved index names.
                new SqlCommand("CREATE TABLE [dbo].[ProjectSnapshot]([RowUID] [uniqueidentifier] NOT NULL, [SnapshotInstanceUID] [uniqueidentifier] NOT NULL, [ProjectName] nvarchar(255) NOT NULL)", connection).ExecuteNonQuery();
            }
            // The index is enabled and saved before CreateSnapshotTableIndex builds it in the
            // storage database.
            index.Enabled = true;
            SnapshotManager.SaveSnapshotIndex(item, index);
            SnapshotManager.CreateSnapshotTableIndex(item, index.SnapshotDataSetIndexUID);
            Assert.True(SnapshotManager.CheckIfSnapshotTableIndexExists(item, index.SnapshotDataSetIndexUID));

            SnapshotManager.DeleteSnapshotTableIndex(item, index.SnapshotDataSetIndexUID);
            Assert.False(SnapshotManager.CheckIfSnapshotTableIndexExists(item, index.SnapshotDataSetIndexUID));

            SnapshotManager.DeleteSnapshotTable(item, dataSet.SnapshotDataSetUID);
            using (var connection = new SqlConnection(DBManager.CreateSqlConnectionString(storage.SQLServerName, storage.SQLDatabaseName, false, SqlServer.Login, SqlServer.Password)))
            {
                connection.Open();
                // A count of 0 in sys.objects shows the table has been dropped.
                Assert.Equal(0, new SqlCommand("SELECT COUNT(*) FROM sys.objects WHERE name = 'ProjectSnapshot'", connection).ExecuteScalar());
            }
        }
    }
}
